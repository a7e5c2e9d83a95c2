/*
 * Renders a one-series chart of a chosen daily figure over a period that ends on a given date.
 * Page_Load reads the date, chart kind and period from the query string, and the screen size from
 * cookies. It fills the shared fields curr, pM, pD and type, then calls BuildDiagram, which reads
 * those fields to fetch data and bind the chart. Afterwards it adds links for switching between
 * the column and line views and among six preset periods. Each link carries the date, period, type
 * and chart kind forward.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.UltraChart.Shared.Styles;
namespace Allabex.Web.ArmRuk
{        
    public class Diagram : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.PlaceHolder pers;
        protected Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
        protected System.Web.UI.WebControls.PlaceHolder ctypes;

        /// <summary>
        /// End date of the charted period. It defaults to now and is replaced by the "date" query
        /// value when that value parses.
        /// </summary>
        DateTime curr = DateTime.Now;
        /// <summary>
        /// Period length, as months (pM) plus days (pD) counted back from curr. Only one of them is
        /// non-zero after Page_Load parses "per".
        /// </summary>
        int pM, pD;
        /// <summary>
        /// Lower-cased key into types, taken from the "type" query value. BuildDiagram passes it to
        /// DiagramData.GetDocValue to choose which figure to plot.
        /// </summary>
        string type; 
        /// <summary>
        /// Maps each accepted type key to its display title. A key missing from this table stops
        /// the page before anything is charted.
        /// </summary>
        Hashtable types = new Hashtable();
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            types["s_f_in1"]  = "Остаток на начало дня";
            types["s_f_out"] =  "Остаток на конец дня";
            types["s_inctgt"] = "Сумма доходов за день (субсидии и субвенции)";
            types["s_incoth"] = "Сумма иных поступлений";
            types["s_exp"] = "Сумма выплат";
            types["s_incu"] = "Сумма неклассифицированных поступлений";
            types["s_ofr"] =  "Сумма ОФР";
            types["s_in"] =  "Остаток средств на начало дня";
            types["s_inc"] =  "Зачислено на счет";
            types["s_a_exp"] =  "Списано со счета";
            types["s_out"] =  "Остаток средств на конец дня";
            types["g_f_in1"] =  "Остаток на начало дня";
            types["g_m_in1"]  = "Остаток на начало дня денеж. ср-в";
            types["g_inc1"] =  "Поступления, всего.";
            types["g_s_inc1"]  = "Поступления, субсидии и субвенции";
            types["g_exp1"]   = "Выплаты, всего";
            types["g_s_exp1"]  = "Выплаты, субсидии и субвенции";
            types["g_s_lim1"]  = "Предельные объемы финансирования (субвенции)";
            types["g_o_lim1"]  = "Предельные объемы финансирования (другое)";
            types["g_f_out1"]  = "Остаток на конец дня";
            types["g_m_out1"]  = "Остаток на конец дня денеж. ср-в";

            curr = DateTime.Now;
            int width = 240, height = 260, t = 0;
            // One try covers the date, the cookies and "ct". An unparsable date therefore skips
            // both the cookie sizes and the chart kind, which leaves the defaults of 240x260 and
            // column chart.
            try
            {
                if (Request.QueryString["date"] != null)
                    curr = Convert.ToDateTime(Request.QueryString["date"]);
                // размер монитора клиента
                if (Request.Browser.Cookies)
                {
                    if (Request.Cookies["ScrWidth"] != null)
                    {
                        // Widths are clamped to 200..2000. For example, a cookie of 1500 stays
                        // 1500 and later gives a chart 1400 pixels wide.
                        width = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                        if (width < 200)
                            width = 200;
                        if (width > 2000)
                            width = 2000;
                    }
                    if (Request.Cookies["ScrHeight"] != null)
                    {
                        height = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                        if (height < 250)
                            height = 250;
                        if (height > 2000)
                            height = 2000;
                    }
                }
                // A missing "ct" converts to 0. Only 1 selects the line chart; any other value
                // gives columns.
                t = Convert.ToInt32(Request.QueryString["ct"]);

            }
            catch (Exception)
            {
            }
            if (t==1)
            {
                UltraChart1.ChartType = ChartType.LineChart;
            }
            else
            {
                UltraChart1.ChartType = ChartType.ColumnChart;
            }

            UltraChart1.Axis.Y.Labels.ItemFormat = AxisItemLabelFormat.DataValue;
            // In a .NET custom format, the two commas before the point divide by a million. For
            // example, 12,345,678 is shown as 12.35.
            UltraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:#,##0,,.00>";

            pD = 7;
            pM = 0;
            try
            {
                // A value such as "7D" has D at index 1 and yields pD=7. "3M" falls to the else
                // branch and yields pM=3. A missing "per" throws inside the try, so the defaults
                // of 7 days stay. A bare "D" sets pD to 0 before the month parse fails, so both
                // are 0 and the page returns at the range check.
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
            catch (Exception)
            {
            }

            // Periods are limited to 0..12 months or 0..100 days, and at least one must be
            // non-zero. Otherwise the page renders with no title, chart or links.
            if (pM < 0 || pM > 12 || pD < 0 || pD > 100 || (pD == 0 && pM == 0))
                return;

            type = Request.QueryString["type"].ToString().Trim().ToLower();
            if (!types.ContainsKey(type))
                return;

            lblTitle.Text = types[type] as string;

            // размер области диаграмы относительно размера монитора
            UltraChart1.Width = Unit.Pixel(width - 100);
            // The 340 pixels are taken off for the rest of the page. The minimum height of 250
            // would give -90, so Math.Max keeps the chart at 100.
            UltraChart1.Height = Unit.Pixel(Math.Max(height - 340, 100));   // на низком экране - не меньше 100 точек, как и ширина
            BuildDiagram();

            // элементы управления
            HyperLink l = new HyperLink();
            // The current chart kind is shown as plain text, and the other kind as a link with ct
            // flipped. The date and per values are copied from the query string as received.
            if (t == 0)
            {
                ctypes.Controls.Add(new LiteralControl ("<span class='per_curr'>Столбчатая диаграмма</span>"));
                l = new HyperLink();
                l.NavigateUrl= string.Format("Diagram.aspx?date={0}&per={1}&type={2}&ct={3}",
                                                    Request.QueryString["date"],
                                                    Request.QueryString["per"],
                                                    type,
                                                    1);
                l.CssClass = "per_link";
                l.Text = "График";
                ctypes.Controls.Add(l); 
            }
            else
            {
                l.NavigateUrl = string.Format("Diagram.aspx?date={0}&per={1}&type={2}&ct={3}",
                                                        Request.QueryString["date"],
                                                        Request.QueryString["per"],
                                                        type,
                                                        0);
                l.CssClass = "per_link";
                l.Text = "Столбчатая";
                ctypes.Controls.Add(l);
                ctypes.Controls.Add(new LiteralControl("<span class='per_curr'>График</span>"));
            }

            // Each pair is {months, days}. A month count of 0 means the days entry is used, so
            // {0,7} becomes "7D" and {3,0} becomes "3M".
            object[][] O =
            {
                  new object[]{0, 7}
                , new object[]{1, 0}
                , new object[]{2, 0}
                , new object[]{3, 0}
                , new object[]{6, 0}
                , new object[]{12,0}
            };

            string link;
            string expr;
            foreach (object[] o in O)
            {
                link = "";
                if ((int)o[0] == 0)
                    link = o[1].ToString() + "D";
                else
                    link = o[0].ToString() + "M";
                expr = string.Format("Diagram.aspx?date={0}&per={1}&type={2}&ct={3}",
                                                    Request.QueryString["date"],
                                                    link,
                                                    type,
                                                    t);
                // The preset equal to the period being shown is rendered as a highlighted span
                // instead of a link.
                if ( (int)o[0] == pM && (int)o[1] == pD)
                {
                    pers.Controls.Add(new LiteralControl("<span class='per_curr'>" + link + "</span>"));
                }
                else
                {
                    l = new HyperLink();
                    l.NavigateUrl = expr;
                    l.CssClass = "per_link";
                    l.Text = link;
                    pers.Controls.Add(l);  
                }

            }
        }

        /// <summary>
        /// Builds a one-row DataTable in which each source row becomes a column, so the chart draws
        /// one series with one point per date. The start date comes from subtracting months and
        /// then days from curr. For example, 15 March with pM=1 gives 15 February. When no data
        /// comes back the chart is left unbound.
        /// </summary>
        void BuildDiagram()
        {
            DateTime b = curr.AddMonths(-pM);
            b = b.AddDays(-pD);
            System.Data.DataSet ds = DiagramData.GetData(b, curr);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return;

            DataTable dt = new DataTable();
            object[] o = new object[ds.Tables[0].Rows.Count + 1];
            // The rows are sorted by date so that the columns run left to right in time. The
            // values are indexed through R, not through Rows, so that each value stays paired with
            // its date column.
            DataRow[] R = ds.Tables[0].Select("", "date asc");
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Column names are the short dates. DataTable rejects duplicate column names, so
                // two rows with the same date end the build with an exception.
                dt.Columns.Add(Convert.ToDateTime(R[i]["date"]).ToShortDateString(), Type.GetType("System.Int64"));
                o[i] = DiagramData.GetDocValue((int)R[i]["link"], type);
            }

            // The last column holds the title as the series label. It matches the extra slot
            // reserved in o.
            dt.Columns.Add("Label", Type.GetType("System.String"));
            o[ds.Tables[0].Rows.Count] = types[type] as string;
            dt.Rows.Add(o);
            UltraChart1.DataSource = dt;
            UltraChart1.DataBind();
        }
    }
}
