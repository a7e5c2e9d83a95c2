namespace Allabex.Web.ArmRuk
{
    public partial class SumItemization
    {
        protected System.Web.UI.WebControls.PlaceHolder DOC;
    }
}
