namespace Allabex.Web.ArmRuk
{
    public partial class FormMaps
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.ImageButton imDate;
        protected global::System.Web.UI.WebControls.Label lbDate;
        protected global::System.Web.UI.WebControls.ImageButton btPlanD;
        protected global::System.Web.UI.WebControls.ImageButton btPlanR;
        protected global::System.Web.UI.WebControls.ImageButton btInpayments;
        protected global::System.Web.UI.WebControls.ImageButton btMonitoring;
        protected global::System.Web.UI.WebControls.ImageButton btSettings;
        protected global::System.Web.UI.WebControls.ImageButton btExit;
        protected global::System.Web.UI.WebControls.Label NameMap;
        protected global::System.Web.UI.WebControls.Image MapImg;
        protected global::System.Web.UI.WebControls.Label KoordXY;
        protected global::System.Web.UI.WebControls.Button Button2;
    }
}
