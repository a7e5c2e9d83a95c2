namespace Allabex.Web.ArmRuk
{
    public partial class DocPrintTopFrame
    {
        protected global::System.Web.UI.WebControls.Literal Text0;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
