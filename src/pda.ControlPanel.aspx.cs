/*
 * Renders the PDA control panel. On first load the date comes from the date parameter or the
 * stored user date, and on postback from the date box. The chosen YMD date is saved to
 * UserSqlDates, and the rows from ControlPanelData are written out as HTML table rows. Each row
 * links to a diagram page and, when it has itemization, to pda.SumItemization.aspx with the
 * account, correspondent, part, row and value that page compares against.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Allabex.Web.ArmRuk.Blocks;

namespace Allabex.Web.ArmRuk
{
    public partial class pda_ControlPanel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // Caching is turned off so the browser requests the panel again for each date.
            this.Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            string calcDate = "";
            if (this.Page.IsPostBack)
            {
                try
                {
                    // An empty conversion result and a thrown error are treated alike: both are
                    // logged and the user is sent to Message.aspx.
                    string dt = CustomDateTime.ConvertToYMD(tbDate1.Text, CustomDateTime.DF.DMYP);
                    if (dt != "")
                        calcDate = dt;
                    else
                    {
                        Logger.Error("Неправильно введена расчетная дата:" + tbDate1.Text);
                        Response.Redirect("Message.aspx");
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error("Неправильно введена расчетная дата:" + tbDate1.Text, exc);
                    Response.Redirect("Message.aspx");
                }
            }
            else
            {
                if (Request["date"] != null)
                    calcDate = CustomDateTime.ConvertToYMD(Request["date"], CustomDateTime.DF.DMYP);
                else
                    calcDate = UserSqlDates.Instance.Current;

                KSNews.Visible = true;
            }

            tbDate1.Text = CustomDateTime.ConvertToDMYP(calcDate, CustomDateTime.DF.YMD);
            string per = "7D";
            // The chosen date becomes the stored current date, so a later first load without a
            // date parameter reuses it.
            UserSqlDates.Instance.Current = calcDate;

            System.Data.DataTable dataTable = ControlPanelData.GetControlPanelTable();
            if (dataTable == null)
            {
                ControlPanelTableRows.Text = "<tr><td>Нет данных</td></tr>";
                return;
            }

            string strToDate = CustomDateTime.ConvertToDMYP(calcDate, CustomDateTime.DF.YMD);
            if (strToDate == "")
            {
                DateTime dtToDate = DateTime.Now;
                strToDate = dtToDate.ToShortDateString();
            }
            if (dataTable.Rows.Count > 0)
            {

                // The label shows the date of the first data row, and that date, not calcDate,
                // goes into every link below.
                LabelToDate.Text = Convert.ToDateTime(dataTable.Rows[0]["date"]).ToShortDateString();
            }

            string html = "";
            int color = 1;
            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                // Placeholders: 0 row class, 1 label date, 2 period fixed at 7D, 3 indicator code,
                // 4 short name, 5 colour name from Sign, 6 value in millions, 7 itemization link
                // or empty.
                html += string.Format(@"<tr class=""row{0}"">
                <td><a href=""pda.Diagram.aspx?date={1}&amp;per={2}&amp;type={3}"">{4}</a>:</td>
                <td align=""right"" style=""color:{5};font-weight:bold;font-style:normal;"">{6}</span></td>
                <td>{7}</td></tr>",
                    color, LabelToDate.Text, per, row["Code"], row["ShortName"], ColorSign((int)row["Sign"]).ToKnownColor(),
                    StrFormatToMln(row["Value"]),
                    ((bool)row["Itemization"])
                    ? string.Format(@"<a href=""pda.SumItemization.aspx?date={0}&amp;baccount={1}&amp;bcorr={2}&amp;part={3}&amp;row={4}&amp;cmp={5}"">" +
                    @"<img src=""App_Themes/PDA/arrow.gif"" alt=""..."" /></a>",
                    LabelToDate.Text, row["baccount"], row["bcorr"], row["Part"], row["Row"], row["Value"])
                    : ""
                    );

                // color switches between 1 and 0, so rows alternate row1 and row0.
                color = 1 - color;

            }
            ControlPanelTableRows.Text = html;
        }

        /// <summary>
        /// Sign 1 maps to green, -1 to red, and any other value to black.
        /// </summary>
        private System.Drawing.Color ColorSign(int i)
        {
            switch (i)
            {
                case 1:
                    return System.Drawing.Color.Green;
                case -1:
                    return System.Drawing.Color.Red;
                default:
                    return System.Drawing.Color.Black;
            }
        }

        private string StrFormatToMln(object o)
        {
            // Two commas before the decimal point scale the value down by a million, so 1234567890
            // is shown as 1,234.57 with current-culture separators.
            return string.Format("{0:#,##0,,.00}", Convert.ToDecimal(o));
        }

        protected void btRecalculate_Click(object sender, EventArgs e)
        {

        }
    }
}
