/*
 * Shows the documents behind one summary figure. Query string values (date, account,
 * correspondent, part, row and the sum cmp to compare against) go into a stored procedure call,
 * and the first result table is rendered as an HTML table under a title from getTitle. getTitle
 * also sets hideColumns, which the header and data loops consult through array_search, so the
 * title has to be computed before the header is built. Rows flagged exec 0 are left out and the
 * shown sums are totalled; a total that differs from cmp is marked in red.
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
    public partial class SumItemization : System.Web.UI.Page
    {
        /// <summary>
        /// Header names left out of the table. It stays null until getTitle sets it, and null means
        /// every column is shown because array_search then returns -1; part 3 rows 1 and 4 leave it
        /// null.
        /// </summary>
        private string[] hideColumns = null;

        /// <summary>
        /// Default used when cookies are off or no ScrWidth cookie is sent; a cookie value is
        /// clamped to 200..2000.
        /// </summary>
        private int ScrWidth = 240;

        /// <summary>
        /// Default used when no ScrHeight cookie is sent; a cookie value is clamped to 250..2000.
        /// </summary>
        private int ScrHeight = 260;

        /// <summary>
        /// Linear search for the first entry whose culture-sensitive CompareTo with needle is 0;
        /// gives -1 when none matches or haystack is null. For example, "Дата" is not in any hide
        /// list, so the date column is always shown.
        /// </summary>
        private int array_search(string needle, string[] haystack)
        {
            int index = -1;

            if (haystack == null)
                return index;

            for (int i = 0; i < haystack.Length; i++)
            {
                if (needle.CompareTo(haystack[i]) == 0)
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Получает заголовок.
        /// </summary>
        /// <param name="part">Часть</param>
        /// <param name="row">Строка</param>
        /// <returns>Строка с заголовком</returns>
        private string getTitle(int part, int row)
        {
            // An unknown part or row gives an empty title; for an unknown part, hideColumns is
            // left as it was.
            string title = "";

            // Part 1 hides the number, both accounts and the receiver. The wording of rows 1 to 4
            // depends on whether ControlPanelType is 0 or any other value.
            switch (part)
            {
                case 1:
                    hideColumns = new string[] { "Номер", "Счет отправителя", "Получатель", "Счет получателя" };
                    switch (row)
                    {
                        case 1:
                            if (Base.Vars.ControlPanelType == 0)
                                title = "Сумма доходов за день (субсидии и субвенции).";
                            else
                                title = "Поступления, всего.";
                            break;
                        case 2:
                            if (Base.Vars.ControlPanelType == 0)
                                title = "Сумма иных поступлений.";
                            else
                                title = "Поступления, субсидии и субвенции";
                            break;
                        case 3:
                            if (Base.Vars.ControlPanelType == 0)
                                title = "Сумма выплат.";
                            else
                                title = "Выплаты, всего";
                            break;
                        case 4:
                            if (Base.Vars.ControlPanelType == 0)
                                title = "Сумма неклассифицированных поступлений.";
                            else
                                title = "Выплаты, субсидии и субвенции";
                            break;
                    }
                    break;
                case 2:
                    hideColumns = new string[] { "Номер", "Счет отправителя", "Отправитель" };
                    // The first else belongs to the inner if, so only row 1 depends on
                    // ControlPanelType; any other row, valid or not, gets the "other" limits
                    // title.
                    if (row == 1)
                        if (Base.Vars.ControlPanelType == 0)
                            title = "Сумма ОФР.";
                        else
                            title = "Предельные объемы финансирования (субвенции)";
                    else
                        title = "Предельные объемы финансирования (другое)";
                    break;
                case 3:
                    // Opening and closing balances (rows 1 and 4) hide nothing. Credited (row 2)
                    // and debited (row 3) hide different sets, and debits keep the receiver name.
                    switch (row)
                    {
                        case 1:
                            title = "Остаток средств на начало дня.";
                            break;
                        case 2:
                            hideColumns = new string[] { "Номер", "Счет отправителя", "Получатель", "Счет получателя" };
                            title = "Зачислено на счет.";
                            break;
                        case 3:
                            hideColumns = new string[] { "Номер", "Счет отправителя", "Счет получателя" };
                            title = "Списано со счета.";
                            break;
                        case 4:
                            title = "Остаток средств на конец дня.";
                            break;
                    }
                    break;
            }

            return title;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // Cookie sizes are clamped, so a width cookie of 150 becomes 200 and a height of 3000
            // becomes 2000.
            if (Request.Browser.Cookies)
            {
                if (Request.Cookies["ScrWidth"] != null && !string.IsNullOrEmpty(Request.Cookies["ScrWidth"].Value)) {
                    ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                    if (ScrWidth < 200)
                    {
                        ScrWidth = 200;
                    }
                    if (ScrWidth > 2000)
                    {
                        ScrWidth = 2000;
                    }
                }

                if (Request.Cookies["ScrHeight"] != null && !string.IsNullOrEmpty(Request.Cookies["ScrHeight"].Value)) {
                    ScrHeight = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
                    if (ScrHeight < 250)
                    {
                        ScrHeight = 250;
                    }
                    if (ScrHeight > 2000)
                    {
                        ScrHeight = 2000;
                    }
                }
            }

            DateTime date = DateTime.Now;
            int baccount = 0, bcorr = 0,
                part = 0, row = 0;
            decimal summ = 0;
            // Convert gives 0 for a missing numeric parameter instead of throwing, so only
            // malformed values reach the catch, which shows just the exception message and stops
            // the page.
            try
            {
                date = Convert.ToDateTime(Request.QueryString["date"]);
                baccount = Convert.ToInt32(Request.QueryString["baccount"]);
                bcorr = Convert.ToInt32(Request.QueryString["bcorr"]);
                part = Convert.ToInt32(Request.QueryString["part"]);
                row = Convert.ToInt32(Request.QueryString["row"]);
                summ = Convert.ToDecimal(Request.QueryString["cmp"]);
            }
            catch (Exception ex)
            {
                Label lb = new Label();
                lb.Text = ex.Message;
                DOC.Controls.Add(lb);
                return;
            }

            string sql;
            // ControlPanelType 0 and any other value call different procedures with the same
            // parameters; the date is sent as YMD text and @nLink is fixed at 0.
            if (Base.Vars.ControlPanelType == 0)
                sql = string.Format(@"EXECUTE D0512884_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0"
                    , CustomDateTime.ConvertToYMD(date), baccount, bcorr, part, row);
            else
                sql = string.Format(@"EXECUTE D0531775_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0"
                    , CustomDateTime.ConvertToYMD(date), baccount, bcorr, part, row);
            DataSet ds = SqlCommon.ExecuteDataSet(sql);

            // Only a null data set or one with no tables counts as no data; an empty first table
            // still gets a title and a header row.
            if (ds == null || ds.Tables.Count == 0)
            {
                Label lb = new Label();
                lb.Text = "Нет данных для вывода";
                DOC.Controls.Add(lb);
                return;
            }

            // --- вывод названия ---
            Label lbTitle = new Label();
            // getTitle has to run here, before the header loop, because it fills hideColumns.
            lbTitle.Text = "<h3>" + getTitle(part, row) + "</h3><br />";
            DOC.Controls.Add(lbTitle);

            System.Web.UI.WebControls.Table t = new System.Web.UI.WebControls.Table();
            t.CellPadding = 2;
            t.CellSpacing = 0;
            t.CssClass = "simpletable";

            TableRow trh = new TableRow();
            string[] header = new string[] { 
                "Номер", 
                "Дата", 
                "Сумма",
                "Отправитель", 
                "Счет отправителя", 
                "Получатель", 
                "Счет получателя"
            };
            // One index selects both the header name and the value in the per-row array, because
            // both lists keep the same column order.
            int col = 2;// номер столбца в котором будет находиться сумма

            trh.BackColor = Color.FromArgb(204, 255, 255);
            for (int i = 0; i < header.Length; i++)
            {
                if (array_search(header[i], hideColumns) == -1)
                {
                    TableHeaderCell th = new TableHeaderCell();
                    th.Text = header[i];
                    trh.Cells.Add(th);
                }
            }
            t.Rows.Add(trh);

            bool odd = true;
            string corrColumn = "";

            // Не может быть больше одного поля поэтому проверяем сразу вообще любое
            if (ds.Tables[0].Columns.Contains("corr1_n_ex"))
                corrColumn = "corr1_n_ex";
            else
                corrColumn = "corr_sname";

            decimal sum_exec = 0;

            foreach (DataRow row_ in ds.Tables[0].Rows)
            {
                // Documents with exec 0 are skipped, so they are neither shown nor added to
                // sum_exec.
                if (row_["exec"].ToString() == "0")
				      continue; // Это док. непрошедший контроль    
                TableRow t_r = new TableRow();

                // Values in header order. DATE keeps the first 10 characters of its text form, and
                // a NULL date becomes an empty string.
                object[] l = new object[] { row_["NUMBER"]
                    , (row_["DATE"] == DBNull.Value ? "" : row_["DATE"].ToString().Substring(0, 10))
                    , row_["SUM_CALC"]
                    , row_[corrColumn]
                    , row_["CACCOUNT"]
                    , row_["CORR3_SNAME"]
                    , row_["CACCOUNT3"] };
                // The running total covers shown rows only, and the cast expects SUM_CALC to be a
                // decimal.
                sum_exec += (decimal)row_["SUM_CALC"];

                // The hide check drops a header and its value together, keeping each cell under
                // its header.
                for (int n = 0; n < l.Length; n++)
                    if (array_search(header[n], hideColumns) == -1)
                    {
                        TableCell td = new TableCell();
                        td.Text = HttpUtility.HtmlEncode(l[n].ToString());

                        if (n == col)
                        {
                            // The sum is parsed back from the encoded text and formatted with
                            // grouping and two decimals, so 1234567.5 becomes 1,234,567.50 with
                            // current-culture separators.
                            double d = Convert.ToDouble(td.Text);
                            string formatedD = d.ToString("#,0.00");
                            td.Text = string.IsNullOrEmpty(formatedD) ? "&nbsp;" : formatedD;
                            td.HorizontalAlign = HorizontalAlign.Right;
                        }
                        // Раскрасить сумму, если не совпадает с полученной в результате расшифровки
                        if (n == col && ds.Tables[0].Rows.Count == 1 && summ != sum_exec)
                        {
                            td.ForeColor = System.Drawing.Color.Red;
                        }
                        t_r.Cells.Add(td);
                    }

                // Rows alternate between the row0 and row1 classes, starting with row0.
                if (odd)
                    t_r.CssClass = "row0";
                else
                    t_r.CssClass = "row1";

                t.Rows.Add(t_r);
                odd = !odd;
            }

            // Rows.Count includes rows skipped for exec 0, so the total row appears whenever the
            // result has more than one row. The total is wrapped in red when it differs from cmp.
            if (ds.Tables[0].Rows.Count > 1)
            {
                TableRow tr = new TableRow();
                tr.BackColor = Color.FromArgb(255, 255, 193);
                string formatedD = Convert.ToDouble(sum_exec).ToString("#,0.00");
                formatedD = string.IsNullOrEmpty(formatedD) ? "&nbsp;" : formatedD;
                formatedD = (summ == sum_exec) ? formatedD : "<font color='red'>" + formatedD + "</font>";

                // Only the sum slot has text; the empty slots pass the same hide check, so the
                // total lines up under the Сумма column.
                object[] l = new object[] { ""
                    , ""
                    , formatedD
                    , ""
                    , ""
                    , ""
                    , "" };
                for (int i = 0; i < l.Length; i++)
                    if (array_search(header[i], hideColumns) == -1)
                    {
                        TableCell td = new TableCell();
                        td.Text = (string)l[i];

                        if (i == col)
                        {
                            td.HorizontalAlign = HorizontalAlign.Right;
                        }

                        tr.Cells.Add(td);
                    }

                t.Rows.Add(tr);
            }

            DOC.Controls.Add(t);
        }
    }
}
