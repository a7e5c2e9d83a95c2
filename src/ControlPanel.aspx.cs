/*
 * Renders the control-panel page. It first resolves the working date from a postback, the date
 * query parameter or the user's stored date, and saves that date back. It then fills the weather
 * block and region label and builds a table of indicator rows as raw HTML. Each row links to
 * Diagram.aspx for a fixed 7D period, colours its value by sign, shows the value in millions and,
 * when flagged, adds an arrow link to SumItemization.aspx. The date chooser's change handler
 * writes the same stored date that Page_Load reads.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;

using Infragistics.WebUI.WebSchedule;

namespace Allabex.Web.ArmRuk
{
    public class ControlPanel : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Label Label1;
        protected Literal BlockRight;
        protected WebDateChooser WebDateChooser2;
        protected Label LabelToDate;
        protected Literal ControlPanelTableRows;
        protected Allabex.Web.ArmRuk.Blocks.AllabexNews KSNews;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // An empty chooser displays today's date instead of a blank.
            WebDateChooser2.NullDateLabel = DateTime.Now.ToShortDateString();
            KSNews.Visible = true;

            string dt = "";
            // Date source priority: the posted chooser text on postback, then the date query
            // value, then the stored user date. The first two are parsed from DMYP into YMD.
            if (this.Page.IsPostBack)
            {
                dt = CustomDateTime.ConvertToYMD(WebDateChooser2.Text, CustomDateTime.DF.DMYP);
            }
            else if (Request["date"] != null)
            {
                dt = CustomDateTime.ConvertToYMD(Request["date"], CustomDateTime.DF.DMYP);
            }
            else
            {
                dt = UserSqlDates.Instance.Current;
            }

            WebDateChooser2.Value = CustomDateTime.ConvertToDMYP(dt, CustomDateTime.DF.YMD);
            string per = "7D";
            // Writing the resolved date back keeps it as the user's current date for later
            // requests that reach the third branch above.
            UserSqlDates.Instance.Current = dt;

            BlockRight.Text = Base.Vars.WeatherHTML;
            Label1.Text = Base.Vars.region;

            DataTable data = ControlPanelData.GetControlPanelTable();
            string date = CustomDateTime.ConvertToDMYP(dt, CustomDateTime.DF.YMD);
            if (date == "")
            {
                DateTime today = DateTime.Now;
                date = today.ToShortDateString();
            }
            // With no table the page shows a single no-data row and stops; the weather and region
            // are already filled by then.
            if (data == null)
            {
                ControlPanelTableRows.Text = "<tr><td>Нет данных</td></tr>";
                return;
            }
            // The label date, and so every link below, comes from the first row's date column, not
            // from dt. With zero rows the label keeps its markup value.
            if (data.Rows.Count > 0)
                LabelToDate.Text = Convert.ToDateTime(data.Rows[0]["date"]).ToShortDateString();
            
            string html = "";
            int rowCounter = 1;
            foreach (DataRow drData in data.Rows)
            {
                // The casts require Sign to be an int and Itemization a bool; a DBNull in either
                // throws.
                html += string.Format(@"
			    <tr class=""row{0}"">
				<td><a href=""Diagram.aspx?date={1}&amp;per={2}&amp;type={3}"">{4}</a>:</td>
				<td class=""space""></td>
                <td style=""color:{5}"">{6}</td>
                <td>{7}</td>
				</tr>
",
                rowCounter,
                LabelToDate.Text,
                per,
                drData["Code"],
                drData["ShortName"],
                ColorSign((int)drData["Sign"]).ToKnownColor(),
                StrFormatToMln(drData["Value"]),
                (bool)drData["Itemization"] ? String.Format(
@"<a href=""SumItemization.aspx?date={0}&amp;baccount={1}&amp;bcorr={2}&amp;part={3}&amp;row={4}&amp;cmp={5}""><img src=""App_Themes/PDA/arrow.gif"" alt=""..."" /></a>",
                LabelToDate.Text,
                drData["baccount"],
                drData["bcorr"],
                drData["Part"],
                drData["Row"],
                drData["Value"])  : ""
                );
                // Toggles between 1 and 0, so the rows get classes row1, row0, row1 and so on.
                rowCounter = 1 - rowCounter;
            }
            ControlPanelTableRows.Text = html;
        }

        //Раскраска знака отклонения
        private Color ColorSign(int i)
        {
            // Maps -1 to dark red and 1 to dark green; 0 and any other value give black. The
            // caller uses ToKnownColor, whose enum name, such as DarkRed, becomes the CSS colour.
            switch (i)
            {
                case -1:
                    return Color.DarkRed;
                case 0:
                    return Color.Black;
                case 1:
                    return Color.DarkGreen;
                default:
                    return Color.Black;
            }
        }

        //Форматирование в миллионы 
        private string StrFormatToMln(object o)
        {
            // Each comma just before the decimal point divides by 1000, so two divide by a
            // million: 12345678 becomes 12.35, with the current culture's separators.
            // Convert.ToDecimal throws on values it cannot convert.
            return String.Format("{0:#,##0,,.00}", Convert.ToDecimal(o)); 
        }

        protected void WebDateChooser2_ValueChanged(object sender, WebDateChooser.WebDateChooserEventArgs e)
        {
            // Stores the chooser text in YMD form as the user's current date, the value Page_Load
            // falls back to when there is no postback or date parameter.
            UserSqlDates.Instance.Current = CustomDateTime.ConvertToYMD(WebDateChooser2.Text, CustomDateTime.DF.DMYP);
        }
    }
}
