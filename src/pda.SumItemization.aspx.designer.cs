namespace Allabex.Web.ArmRuk
{
    public partial class pda_SumItemization
    {
        protected global::System.Web.UI.WebControls.PlaceHolder DOC;

        protected global::System.Web.UI.WebControls.HyperLink hlBack;
    }
}
