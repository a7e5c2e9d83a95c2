namespace Allabex.Web.ArmRuk
{
    public partial class ReportsList
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected System.Web.UI.WebControls.PlaceHolder DOC;
    }
}
