/*
 * Shows a three-tab breakdown of a summary report for one region chosen on the map. Page_Load
 * reads corr, start, end, name and mode from the query string. It finds the region's color and
 * connection through the cached Maps object and may swap the region id for its id in a summary
 * database. It then runs VJ_REPORT_SVOD_VALUE and splits the rows by razdel 1–3 into three
 * 56-column tables. Each table is bound to its own grid in the matching tab of uwta, and
 * uwg_InitializeRow reformats the value cells as rows are bound.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Drawing;
using Infragistics.WebUI.UltraWebGrid;
using Allabex.Web.ArmRuk;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Summary description for FormMapDetails.
    /// </summary>
    public class FormMapDetails : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Label lbText;
        protected Infragistics.WebUI.UltraWebTab.UltraWebTab uwta;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Runs first so that a lost connection redirects to login before any query is built.
            Base.CheckConnection();

            // No caching, so each visit reruns the query for its own query-string values.
            this.Page.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            string corr = System.Web.HttpContext.Current.Request.QueryString["corr"];
            string end = System.Web.HttpContext.Current.Request.QueryString["end"];
            string start = System.Web.HttpContext.Current.Request.QueryString["start"];
            byte[] iStart = System.Text.UTF8Encoding.UTF8.GetBytes(System.Web.HttpContext.Current.Request.QueryString["name"]);
            byte[] iResult = System.Text.Encoding.Convert(System.Text.UTF8Encoding.UTF8, System.Text.Encoding.GetEncoding(1251), iStart);
            string name = System.Text.UTF8Encoding.UTF8.GetString(iResult);
            string mode = System.Web.HttpContext.Current.Request.QueryString["mode"];

            // Rearranges characters 6–7, 4–5 and 0–3, turning a yyyymmdd value into ddmmyyyy for
            // the caption; start and end must have at least 8 characters.
            string dtBegin = start.Substring(6, 2) + start.Substring(4, 2) + start.Substring(0, 4);
            string dtEnd = end.Substring(6, 2) + end.Substring(4, 2) + end.Substring(0, 4);
            // Encoded because name and dates come from the query string.
            lbText.Text = System.Web.HttpUtility.HtmlEncode(string.Format("{0} [{1}-{2}]", name, dtBegin, dtEnd));

            DataTable dt1 = new DataTable();
            DataTable dt2 = new DataTable();
            DataTable dt3 = new DataTable();

            // Создание шаблонов таблиц
            for (int i = 0; i < 56; i++)
            {
                // Columns are named C0 to C55 and typed as string. Result rows are later copied by
                // position, so the i-th result column lands in Ci.
                dt1.Columns.Add("C" + i.ToString());
            }

            // C1 to C3 hold the row name, row code and income code. C8 to C55 form three blocks of
            // 16 budget-level columns, one block per tab: C8–C23, C24–C39 and C40–C55.
            dt1.Columns["C1"].Caption = "Наименование показателя";
            dt1.Columns["C2"].Caption = "Код строки";
            dt1.Columns["C3"].Caption = "Код дохода по КД";
            dt1.Columns["C8"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C9"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
            dt1.Columns["C10"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C11"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C12"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C13"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C14"].Caption = "Местные бюджеты";
            dt1.Columns["C15"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C16"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C17"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
            dt1.Columns["C18"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C19"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C20"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C21"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C22"].Caption = "Местные бюджеты";
            dt1.Columns["C23"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C24"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C25"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
            dt1.Columns["C26"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C27"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C28"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C29"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C30"].Caption = "Местные бюджеты";
            dt1.Columns["C31"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C32"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C33"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
            dt1.Columns["C34"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C35"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C36"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C37"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C38"].Caption = "Местные бюджеты";
            dt1.Columns["C39"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C40"].Caption = "Консолидированный бюджет субъекта Российской Федерации и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C41"].Caption = "Консолидированный бюджет субъекта Российской Федерации";
            dt1.Columns["C42"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C43"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C44"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C45"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C46"].Caption = "Местные бюджеты";
            dt1.Columns["C47"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C48"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО) и бюджеты территориальных государственных внебюджетных фондов";
            dt1.Columns["C49"].Caption = "Консолидированный бюджет субъекта Российской Федерации (ЗАТО)";
            dt1.Columns["C50"].Caption = "Бюджет субъекта Российской Федерации";
            dt1.Columns["C51"].Caption = "Бюджеты городских округов, бюджетов внутригородских муниципальных образований городов федерального значения Москвы и Санкт-Петербурга";
            dt1.Columns["C52"].Caption = "Бюджеты муниципальных районов";
            dt1.Columns["C53"].Caption = "Бюджеты городских и сельских поселений";
            dt1.Columns["C54"].Caption = "Местные бюджеты";
            dt1.Columns["C55"].Caption = "Бюджеты территориальных государственных внебюджетных фондов";

            // Clone copies the columns and their captions without rows, so all three tables share
            // one layout.
            dt2 = dt1.Clone();
            dt3 = dt1.Clone();

            // Запрос с сервера
            int corrId;
            // A missing or non-numeric corr leaves corrId at 0, so only an integer reaches the SQL
            // text.
            int.TryParse(corr, out corrId);
            // Quotes are doubled because these values are placed inside quoted SQL literals below.
            string safeStart = start.Replace("'", "''");
            string safeEnd = end.Replace("'", "''");
            // The "Map" cache entry supplies ConnectionString, which selects the database for the
            // region's color read from armColorCorr.
            Maps maps = WBCache.Get("Map") as Maps;
            string color = SqlCommon.GetScalar(string.Format
            (@"select color from armColorCorr where corr={0}",corrId));
            string conn = maps.ConnectionString(Convert.ToInt32(color), false);
            string corrIn = corrId.ToString();

            // Finds the REFERENCE_BASE value paired with this color in s_corr_app. If it is set,
            // the region's LINK_UP is read from S_CORR_APP in that database; otherwise it is read
            // locally, returned through an sp_executesql output parameter. A non-empty result
            // replaces corrIn.
            string svodCorr = SqlCommon.GetScalar(string.Format
            ("declare @cBase varchar(254), @nCorr int select @cBase = (select value from s_corr_app where link_up = sca.link_up and object = dbo.obj_id('REFERENCE_BASE') and orders=sca.orders) FROM s_corr_app sca where sca.value = '{0}' and sca.object = dbo.obj_id('DICTIONARY_COLOR_IMNS') declare @cCmd nvarchar(4000) if isnull(@cBase, '') <> '' select @cCmd = N'SELECT @nCorr = LINK_UP FROM ' + @cBase + '.dbo.S_CORR_APP WHERE VALUE = ''' + '{0}' + '''  AND OBJECT = dbo.obj_id(''DICTIONARY_COLOR_IMNS'') ' else select @cCmd = N'SELECT @nCorr = LINK_UP FROM S_CORR_APP WHERE VALUE = ''' + '{0}' + '''  AND OBJECT = dbo.obj_id(''DICTIONARY_COLOR_IMNS'') ' exec sp_executesql @cCmd, N'@nCorr int OUTPUT', @nCorr OUTPUT select @nCorr", color),conn);
            if(svodCorr != null && svodCorr != "")
                corrIn = svodCorr;

            string str;
            if (mode!= null && mode.Trim() == "1")
            {
                // {0} is the region id, and {1} and {2} are the quoted start and end values in
                // their original yyyymmdd form.
                str = string.Format("exec VJ_REPORT_SVOD_VALUE @linkRep=0, @corr_In={0}, @dDateBegin='{1}', @dDateEnd='{2}', @codeDoc='DOCUMENTS_72N317', @codeDocStr='DOCUMENTS_72N317', @sumNumStr='16|16|16', @fields='r.name, r.code, r.cbkexp, r.razdel, r.bar, r.gr, r.orders', @from='', @where='', @order='', @group='name, code, cbkexp, razdel, bar, gr, orders'", corrIn, safeStart, safeEnd);
            }
            else
            {
                str = string.Format("exec VJ_REPORT_SVOD_VALUE @linkRep=0, @corr_In={0}, @dDateBegin='{1}', @dDateEnd='{2}', @codeDoc='DOCUMENTS_72N317', @codeDocStr='DOCUMENTS_72N317', @sumNumStr='16|16|16', @fields='r.name, r.code, r.cbkexp, r.razdel, r.bar, r.gr, r.orders', @from='', @where='', @order='', @group='name, code, cbkexp, razdel, bar, gr, orders'", corrIn, safeStart, safeEnd);
            }
            
            // Runs on the region's connection, not the default one.
            DataSet dsTR = SqlCommon.ExecuteDataSet(conn, str);

            // Ручная разбивка данных по разделам
            if (dsTR != null && dsTR.Tables != null && dsTR.Tables[0] != null)
            {
                // Each section's rows are sorted by orders, which fixes the row order on its tab.
                DataRow[] rows1 = dsTR.Tables[0].Select("razdel=1", "orders");
                DataRow[] rows2 = dsTR.Tables[0].Select("razdel=2", "orders");
                DataRow[] rows3 = dsTR.Tables[0].Select("razdel=3", "orders");

                foreach (DataRow row in rows1)
                {
                    // ItemArray copies by position, filling the string columns C0, C1 and so on in
                    // result-column order.
                    dt1.Rows.Add(row.ItemArray);
                }
                foreach (DataRow row in rows2)
                {
                    dt2.Rows.Add(row.ItemArray);
                }
                foreach (DataRow row in rows3)
                {
                    dt3.Rows.Add(row.ItemArray);
                }
                
                // Создание таблиц на форме

                uwta.ImageDirectory = "images/ig/";
                uwta.JavaScriptFileName = "ks_scripts/ig_webtab.js";
                uwta.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";

                DataTable[] dts = { dt1, dt2, dt3 };
                // j indexes the table, the grid and the tab together: grid j shows dts[j] in tab
                // j.
                for (int j = 0; j < 3; j++)
                {
                    Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg;
                    // The ids uwg0 to uwg2 keep the three grids distinct on the page.
                    uwg = new Infragistics.WebUI.UltraWebGrid.UltraWebGrid("uwg" + j.ToString());

                    #region Свойства грида

                    // The preset is loaded first, so the settings after it override the preset's
                    // values.
                    uwg.LoadPreset(System.Web.HttpContext.Current.Server.MapPath("presets/default.xml"), true);
                    uwg.Browser = Infragistics.WebUI.UltraWebGrid.BrowserLevel.Xml;

                    uwg.DisplayLayout.AllowColumnMovingDefault = Infragistics.WebUI.UltraWebGrid.AllowColumnMoving.OnServer;
                    uwg.DisplayLayout.AllowColSizingDefault = Infragistics.WebUI.UltraWebGrid.AllowSizing.Free;
                    uwg.DisplayLayout.TableLayout = Infragistics.WebUI.UltraWebGrid.TableLayout.Fixed;

                    uwg.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
                    uwg.DisplayLayout.AllowDeleteDefault = Infragistics.WebUI.UltraWebGrid.AllowDelete.No;
                    uwg.DisplayLayout.AllowAddNewDefault = Infragistics.WebUI.UltraWebGrid.AllowAddNew.No;

                    uwg.DisplayLayout.GroupByBox.Hidden = true;

                    uwg.DisplayLayout.ColWidthDefault = 100;

                    uwg.DisplayLayout.HeaderStyleDefault.BackColor = System.Drawing.Color.FromArgb(0xDDDDDD);
                    uwg.DisplayLayout.HeaderStyleDefault.Font.Size = System.Web.UI.WebControls.FontUnit.Point(7);
                    uwg.DisplayLayout.HeaderStyleDefault.ForeColor = System.Drawing.Color.Black;
                    uwg.DisplayLayout.HeaderStyleDefault.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;
                    uwg.DisplayLayout.HeaderStyleDefault.Wrap = true;
                    uwg.DisplayLayout.HeaderStyleDefault.Height = 100;

                    uwg.DisplayLayout.RowSelectorsDefault = RowSelectors.No;
                    uwg.DisplayLayout.LoadOnDemand = Infragistics.WebUI.UltraWebGrid.LoadOnDemand.Xml;

                    // Page size and rows range both equal the row count, so all of a section's
                    // rows appear on one page.
                    uwg.DisplayLayout.Pager.PageSize = dts[j].Rows.Count;
                    uwg.DisplayLayout.RowsRange = dts[j].Rows.Count;

                    uwg.BorderWidth = System.Web.UI.WebControls.Unit.Pixel(1);
                    uwg.BorderColor = Color.FromArgb(0x777777);
                    uwg.BorderStyle = System.Web.UI.WebControls.BorderStyle.Solid;

                    // Handlers are attached before DataBind so that InitializeRow runs for each
                    // bound row.
                    uwg.InitializeRow += new Infragistics.WebUI.UltraWebGrid.InitializeRowEventHandler(uwg_InitializeRow);
                    uwg.InitializeDataSource += new Infragistics.WebUI.UltraWebGrid.InitializeDataSourceEventHandler(uwg_InitializeDataSource);
                    #endregion

                    uwg.DataSource = dts[j];
                    uwg.DataBind();

                    #region Создание столбцов

                    // All 56 columns are hidden, and then only this tab's block is shown. Example:
                    // for j = 1 the block starts at 8 + 16 = 24 and ends at C39.
                    for (int i = 0; i < 56; i++)
                    {
                        uwg.Columns[i].Hidden = true;
                    }
                    for (int i = 0; i < 16; i++)
                    {
                        uwg.Columns[8 + 16 * j + i].Hidden = false;
                        uwg.Columns[8 + 16 * j + i].Width = 100;
                        uwg.Columns[8 + 16 * j + i].CellStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;

                    }
                    // The name, row code and income code columns show on every tab; C0 and C4 to
                    // C7 stay hidden.
                    uwg.Columns[1].Hidden = false;
                    uwg.Columns[1].Width = 200;
                    uwg.Columns[2].Hidden = false;
                    uwg.Columns[2].Width = 50;
                    uwg.Columns[2].CellStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                    uwg.Columns[3].Hidden = false;
                    uwg.Columns[3].Width = 150;
                    #endregion

                    // uwta must already have tabs 0 to 2 for this to place each grid.
                    uwta.Tabs.GetTab(j).ContentPane.Controls.Add(uwg);
                }
            }
        }
        /// <summary>
        /// Empty body, so the attached InitializeDataSource event changes nothing.
        /// </summary>
        private void uwg_InitializeDataSource(object sender, Infragistics.WebUI.UltraWebGrid.UltraGridEventArgs e)
        {
        }
        /// <summary>
        /// For columns 8 to 55, drops the last two characters of any trimmed value longer than two
        /// characters. For example, "12,3400" becomes "12,34". A value that ends up as "0", such as
        /// "000" after trimming, is shown as "0,00".
        /// </summary>
        private void uwg_InitializeRow(object sender, Infragistics.WebUI.UltraWebGrid.RowEventArgs e)
        {
            Infragistics.WebUI.UltraWebGrid.UltraWebGrid uwg = (Infragistics.WebUI.UltraWebGrid.UltraWebGrid)sender;
            Infragistics.WebUI.UltraWebGrid.UltraGridRow row = e.Row;
            for (int i = 8; i < 56; i++)
            {
                string str = row.Cells[i].Value.ToString().Trim();
                if (str.Length > 2)
                {
                    str = str.Substring(0, str.Length - 2);
                    row.Cells[i].Value = str;
                }
                if (str == "0" || str == null)
                {
                    str = "0,00";
                    row.Cells[i].Value = str;
                }

            }
        }

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
    }
}
