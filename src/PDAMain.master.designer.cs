namespace Allabex.Web.ArmRuk
{
    public partial class PDAMain
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder Viewport;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder Content;
    }
}
