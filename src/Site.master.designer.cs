namespace Allabex.Web.ArmRuk
{
    public partial class Site
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::Allabex.Web.ArmRuk.Blocks.ControlPanelMenu ControlPanelMenu1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder Content;
    }
}
