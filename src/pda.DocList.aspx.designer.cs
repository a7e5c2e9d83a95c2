namespace Allabex.Web.ArmRuk
{
    public partial class pda_DocList
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected System.Web.UI.WebControls.HiddenField Opener;

        protected System.Web.UI.WebControls.HiddenField varn;

        protected System.Web.UI.WebControls.HiddenField pagest;

        protected System.Web.UI.WebControls.PlaceHolder DOC;

        protected System.Web.UI.WebControls.PlaceHolder phPaging;
    }
}
