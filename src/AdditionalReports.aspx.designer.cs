namespace Allabex.Web.ArmRuk
{
    public partial class AdditionalReports
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;

        protected global::System.Web.UI.WebControls.PlaceHolder DOC;
    }
}
