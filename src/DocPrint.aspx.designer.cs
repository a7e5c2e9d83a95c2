namespace Allabex.Web.ArmRuk
{
    public partial class DocPrint
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
