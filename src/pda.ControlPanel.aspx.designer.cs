namespace Allabex.Web.ArmRuk
{
    public partial class pda_ControlPanel
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected System.Web.UI.WebControls.TextBox tbDate1;

        protected System.Web.UI.WebControls.Button btRecalculate;

        protected System.Web.UI.WebControls.Label LabelToDate;

        protected System.Web.UI.WebControls.Literal ControlPanelTableRows;

        protected Allabex.Web.ArmRuk.Blocks.AllabexNews KSNews;
    }
}
