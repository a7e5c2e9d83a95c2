/*
 * PDA page listing the documents behind one control panel sum. It reads the screen size cookies,
 * then date, account, correspondent, part, row and a comparison amount from the query string. It
 * runs one of two selection procedures chosen by panel type, and renders a table whose visible
 * columns depend on part. Documents with exec 0 are skipped and the rest are summed. The amount
 * turns red when it differs from cmp.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Drawing;

namespace Allabex.Web.ArmRuk
{
    public partial class pda_SumItemization : System.Web.UI.Page
    {
        int ScrWidth = 240;
        int ScrHeight = 260;
        /// <summary>
        /// Set by getTitle. When it is null, which happens for any part other than 1 or 2, every
        /// column is shown.
        /// </summary>
        private string[] hideColumns;

        /// <summary>
        /// Returns the index of the first entry that CompareTo reports equal to needle. Returns -1
        /// when nothing matches or haystack is null.
        /// </summary>
        private int array_search(string needle, string[] haystack)
        {
            int result=-1;
            if (haystack == null)
                return result;
            for (int i = 0; i < haystack.Length; i++)
            {
                if (needle.CompareTo(haystack[i]) == 0)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Besides returning the title, this sets hideColumns. Part 1 hides number, sender account,
        /// recipient and recipient account; part 2 hides number, sender account and sender.
        /// </summary>
        private string getTitle(int part, int row)
        {
            string result = ControlPanelRowsManager.GetNameByPartAndRow(part, row);
            switch (part)
            {
                case 1:
                    hideColumns = new string[4] { "Номер", "Счет отправителя", "Получатель", "Счет получателя" }; break;
                case 2:
                    hideColumns = new string[3] { "Номер", "Счет отправителя", "Отправитель" }; break;
            }

            return result;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            if (Request.Browser.Cookies)
            {
                if (Request.Cookies["ScrWidth"] != null && !String.IsNullOrEmpty(Request.Cookies["ScrWidth"].Value))
                {
                    ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);

                    // Keeps the width within 200–2000; for example, a cookie of 120 gives 200 and
                    // one of 3000 gives 2000. Non-numeric cookie text makes Convert.ToInt32 throw.
                    if (ScrWidth < 200) ScrWidth = 200;
                    if (ScrWidth > 2000) ScrWidth = 2000;
                }
                if (Request.Cookies["ScrHeight"] != null && !String.IsNullOrEmpty(Request.Cookies["ScrHeight"].Value))
                {
                    ScrHeight = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);

                    if (ScrHeight < 250) ScrHeight = 250;
                    if (ScrHeight > 2000) ScrHeight = 2000;
                }
            }
            hlBack.NavigateUrl = "pda.ControlPanel.aspx";

            DateTime date = System.DateTime.Now;
            int baccount = 0; 
            int bcorr = 0;
            int part = 0; 
            int row = 0;
            decimal comp = 0;

            try
            {
                // Missing parameters convert to DateTime.MinValue or 0 without error. Only
                // malformed text throws, which shows the message and stops the page.
                date = Convert.ToDateTime(Request.QueryString["date"]);
                baccount = Convert.ToInt32(Request.QueryString["baccount"]);
                bcorr = Convert.ToInt32(Request.QueryString["bcorr"]);
                part = Convert.ToInt32(Request.QueryString["part"]);
                row = Convert.ToInt32(Request.QueryString["row"]);
                comp = Convert.ToDecimal(Request.QueryString["cmp"]);
            }
            catch (Exception ex)
            {
                Label l = new Label();
                l.Text = ex.Message;
                DOC.Controls.Add(l);
                return;
            }

            String sql = string.Empty;

            // Panel type 0 uses D0512884_SELECT_DOCS and any other value uses
            // D0531775_SELECT_DOCS. Both get the same parameters, with the date as a ConvertToYMD
            // string.
            if (Base.Vars.ControlPanelType == 0)
            {
                sql= string.Format(@"EXECUTE D0512884_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
               CustomDateTime.ConvertToYMD(date), baccount, bcorr, part, row);
            }
            else
            {
                sql = string.Format(@"EXECUTE D0531775_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
               CustomDateTime.ConvertToYMD(date), baccount, bcorr, part, row);
            }
            DataSet ds = SqlCommon.ExecuteDataSet(sql);

            if (ds == null || ds.Tables.Count == 0)
            {
                Label l = new Label();
                l.Text = "Нет данных для вывода";
                DOC.Controls.Add(l);
                return;
            }

            Label labTitle = new Label();
            // getTitle has to run before the header loop so that hideColumns is already set when
            // columns are filtered.
            labTitle.Text = "<h3>" + getTitle(part, row) + "</h3><br />";
            DOC.Controls.Add(labTitle);

            Table tblInfo = new Table();
            tblInfo.CellPadding = 2;
            tblInfo.CellSpacing = 0;
            tblInfo.CssClass = "simpletable";
            TableRow tr0 = new TableRow();
            // vals, rowVals and totalVals must stay in the same order. Hiding is checked by the
            // header name at each index, and index 2 is the amount column.
            object[] vals = new object[] { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя" };
            int PayCrdColumn = 2;
            tr0.BackColor = Color.FromArgb(204, 255, 255);
            for (int j = 0; j < vals.Length; j++)
            {
                if (array_search((String)vals[j], hideColumns) != -1)
                   continue;

                TableHeaderCell th = new TableHeaderCell();
                th.Text = (String)vals[j];
                tr0.Cells.Add(th);
            }
            tblInfo.Rows.Add(tr0);

            String corrColumn;
            // Uses corr1_n_ex for the sender column when the result has it, otherwise corr_sname.
            if (ds.Tables[0].Columns.Contains("corr1_n_ex"))
            {
                corrColumn = "corr1_n_ex";
            }
            else
            {
                corrColumn = "corr_sname";
            }

            bool odd = true;
            decimal SumTotal = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Исключим документ из состава отчета
                if (dr["exec"].ToString() == "0")
                    continue;

                TableRow tr = new TableRow();
                // A null DATE shows as "", otherwise the first 10 characters of its text. SUM_CALC
                // is cast to decimal, so a null amount throws.
                object[] rowVals = new object[] { dr["NUMBER"], dr["DATE"] == DBNull.Value ? "" : dr["DATE"].ToString().Substring(0,10), dr["SUM_CALC"], dr[corrColumn], dr["CACCOUNT"], dr["CORR3_SNAME"], dr["CACCOUNT3"] };
                // The total counts only documents that were not skipped.
                SumTotal += (decimal)dr["SUM_CALC"];
                for (int j = 0; j < rowVals.Length; j++)
                {
                    if (array_search((String)vals[j], hideColumns) != -1)
                        continue;

                    TableCell td = new TableCell();
                    td.Text = HttpUtility.HtmlEncode(rowVals[j].ToString());
                    if (j == PayCrdColumn)
                    {
                        // The encoded amount text is parsed again and shown with two decimals and
                        // group separators, for example 1234.5 as "1,234.50" with the current
                        // culture's separators.
                        double amount = Convert.ToDouble(td.Text);
                        string formatted = amount.ToString("#,0.00");
                        td.Text = formatted == "" ? "&nbsp;" : formatted;
                        td.HorizontalAlign = HorizontalAlign.Right;
                    }
                    // The amount turns red only when the result has exactly one row and cmp
                    // differs from it. For example, an amount of 100 with cmp 90 is red, and with
                    // cmp 100 it is not.
                    if (j == PayCrdColumn && ds.Tables[0].Rows.Count == 1 && comp != SumTotal)
                    {
                        td.ForeColor = Color.Red;
                    }
                    tr.Cells.Add(td);
                }
                // Rows alternate between row0 and row1 for striping.
                if (odd)
                {
                    tr.CssClass = "row0";
                }
                else
                {
                    tr.CssClass = "row1";
                }
                tblInfo.Rows.Add(tr);
                odd = !odd;
            }

            // The total row appears whenever the result has more than one row, skipped ones
            // included. For example, with three rows, one of them exec 0, it totals the other two.
            if (ds.Tables[0].Rows.Count > 1)
            {
                TableRow tr = new TableRow();
                tr.BackColor = Color.FromArgb(255, 255, 193);
                double amount = Convert.ToDouble(SumTotal);
                string formatted = amount.ToString("#,0.00");
                formatted = formatted == "" ? "&nbsp;" : formatted;
                // The total is red when it differs from cmp. Its text is inserted into the cell
                // without encoding, so the font markup renders.
                formatted = comp == SumTotal ? formatted : "<font color='red'>" + formatted + "</font>";
                object[] totalVals = new object[] { "", "", formatted, "", "", "", "" };
                for (int j = 0; j < totalVals.Length; j++)
                {
                    if (array_search((String)vals[j], hideColumns) != -1)
                        continue;

                    TableCell td = new TableCell();
                    td.Text = (String)totalVals[j];
                    if (j == PayCrdColumn)
                    {
                        td.HorizontalAlign = HorizontalAlign.Right;
                    }
                    tr.Cells.Add(td);
                }
                tblInfo.Rows.Add(tr);
            }
            DOC.Controls.Add(tblInfo);
        }
    }
}
