/*
 * Renders one indicator's values over a chosen period as a chart sized for a small screen.
 * Page_Load reads the end date, the screen-size cookies, the chart type (ct) and the period (per),
 * and checks them. It stores curr, pM, pD and type in fields before calling BuildDiagram, which
 * reads those fields to fetch the data and bind the chart. Afterwards it adds links that reload
 * this page with the other chart type or with one of six fixed periods, keeping the other
 * parameters.
 */
namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using Infragistics.UltraChart.Shared.Styles;
    /// <summary>
    /// Мобильное приложение -> Диаграммы
    /// </summary>
    public class pda_Diagram : System.Web.UI.Page
    {
        protected Label lblTitle;
        protected PlaceHolder pers;
        protected Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
        protected PlaceHolder ctypes;
        protected HyperLink hlBack;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";

            curr = DateTime.Now;
            // Default chart area is 240 by 260 and ct 0 means a column chart.
            int width = 240, height = 260, ct = 0;
            // One try covers every step, so an exception on the date skips the cookie and ct
            // reading and leaves their defaults.
            try
            {
                if (Request.QueryString["date"] != null)
                    curr = Convert.ToDateTime(Request.QueryString["date"]);
                if (Request.Browser.Cookies)
                {
                    if (Request.Cookies["ScrWidth"] != null)
                    {
                        width = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                        // Cookie sizes are clamped to 200..2000 wide and 250..2000 high.
                        if (width < 200) width = 200;
                        if (width > 2000) width = 2000;
                    }
                    if (Request.Cookies["ScrHeight"] != null)
                    {
                        height = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                        if (height < 250) height = 250;
                        if (height > 2000) height = 2000;
                    }
                }
                ct = Convert.ToInt32(Request.QueryString["ct"]);
            }
            catch (System.Exception ) { }
            switch (ct)
            {
                case 1:
                    UltraChart1.ChartType = ChartType.CandleChart;
                    break;
                default:
                    UltraChart1.ChartType = ChartType.ColumnChart;
                    break;
            }
            UltraChart1.Axis.Y.Labels.ItemFormat = AxisItemLabelFormat.Custom;
            // The two commas before the decimal point divide by 1,000,000, so 12,345,678 is
            // labelled as 12.35 in millions.
            UltraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:#,##0,,.00>";
            pD = 7;
            pM = 0;
            try
            {
                // Example: per=7D has D at index 1, so pD=7 and pM=0; per=3M gives pD=0 and pM=3;
                // a missing per throws here and keeps the 7-day default.
                if (Request.QueryString["per"].LastIndexOf('D') > 0)
                {
                    pD = Convert.ToInt32(Request.QueryString["per"].Replace("D", ""));
                    pM = 0;
                }
                else
                {
                    pD = 0;
                    pM = Convert.ToInt32(Request.QueryString["per"].Replace("M", ""));
                }
            }
            catch { }
            // Periods beyond 12 months or 100 days, or a zero-length period, render the page
            // without a chart or links.
            if (pM < 0 || pM > 12 || pD < 0 || pD > 100 || (pD == 0 && pM == 0)) return;
            type = Request.QueryString["type"].ToString().Trim().ToLower();
            lblTitle.Text = ControlPanelRowsManager.GetNameByCode(type);
            // An unknown type code yields an empty title and the page stops here.
            if (String.IsNullOrEmpty(lblTitle.Text)) return;
            // Width and height are capped at 640 and 500, then reduced by 30 and 40; for example a
            // 320-wide cookie gives a 290-wide chart.
            UltraChart1.Width = (width > 640 ? 640 : width) - 30;
            UltraChart1.Height = (height > 500 ? 500 : height) - 40;
            BuildDiagram();
            HyperLink hLink = new HyperLink();
            // The current chart type is shown as plain text, and the other type as a link with ct
            // swapped, keeping date and per.
            if (ct == 0)
            {
                ctypes.Controls.Add(new LiteralControl("<span class='per_curr'>Столбчатая диаграмма</span>"));
                hLink = new HyperLink();
                hLink.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], Request.QueryString["per"], type, 1);
                hLink.CssClass = "per_link";
                hLink.Text = "График";
                ctypes.Controls.Add(hLink);
            }
            else
            {
                hLink.NavigateUrl = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], Request.QueryString["per"], type, 0);
                hLink.CssClass = "per_link";
                hLink.Text = "Столбчатая";
                ctypes.Controls.Add(hLink);
                ctypes.Controls.Add(new LiteralControl("<span class='per_curr'>График</span>"));
            }
            // Each pair is {months, days}: 7 days, then 1, 2, 3, 6 and 12 months.
            foreach(object[] o in new object[][]{
                new object[]{0,7},
                new object[]{1,0},
                new object[]{2,0},
                new object[]{3,0},
                new object[]{6,0},
                new object[]{12,0}
            })
            {
                string per = "";
                if ((int)o[0] == 0) per = o[1].ToString() + "D";
                else per = o[0].ToString() + "M";
                string href = String.Format("pda.Diagram.aspx?date={0}&per={1}&type={2}&ct={3}", Request.QueryString["date"], per, type, ct);
                // The pair equal to the current pM and pD is shown as plain text instead of a
                // link.
                if ((int)o[0] == pM && (int)o[1] == pD)
                    pers.Controls.Add(new LiteralControl("<span class='per_curr'>" + per + "</span>"));
                else
                {
                    hLink = new HyperLink();
                    hLink.NavigateUrl = href;
                    hLink.CssClass = "per_link";
                    hLink.Text = per;
                    pers.Controls.Add(hLink);
                }
            }
       }
        /// <summary>
        /// Filled by Page_Load and read only by BuildDiagram.
        /// </summary>
        private DateTime curr;
        private int pM, pD;
        private string type;
        private void BuildDiagram()
        {
            // Example: curr 15 March with pM=1 and pD=0 gives begin 15 February; with pD=7 and
            // pM=0 it gives 8 March.
            DateTime begin = curr.AddMonths(-pM);
            begin = begin.AddDays(-pD);
            DataSet ds = DiagramData.GetData(begin, curr);
            // With no data the chart is left unbound.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
            DataTable dt = new DataTable();
            // One cell per data row plus one for the Label column.
            object[] o = new object[ds.Tables[0].Rows.Count + 1];
            // Sorting by date makes the columns, and so the chart's categories, run
            // chronologically.
            DataRow[] drs = ds.Tables[0].Select("", "date asc");
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Each data row becomes an Int64 column named by its short date, so the rows must
                // fall on distinct days because a DataTable rejects repeated column names.
                dt.Columns.Add(Convert.ToDateTime(drs[i]["date"]).ToShortDateString(), Type.GetType("System.Int64"));
                o[i] = DiagramData.GetDocValue((int)drs[i]["link"], type);
            }
            // The single row ends with the indicator name in a string column.
            dt.Columns.Add("Label", Type.GetType("System.String"));
            o[ds.Tables[0].Rows.Count] = ControlPanelRowsManager.GetNameByCode(type);
            dt.Rows.Add(o);
            UltraChart1.DataSource = dt;
            UltraChart1.DataBind();
        }
    }
}
