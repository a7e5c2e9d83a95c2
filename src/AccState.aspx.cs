/*
 * Renders an account's balance-and-turnover book as an HTML table when the page loads. It reads
 * varn and a three-part parameter v from the query string and finds the account through the
 * Select_Dict_Account procedure. It then runs one batch that stores the account ids under a fresh
 * GUID in Sys_Control_Corr_Acc, calls AccStateShow for the data, deletes that row, and calls
 * AccStateShow again for the field descriptions. The caption result decides which columns appear,
 * how each is formatted and which get a total in a final row. Any exception inside the main block
 * is rethrown with a fixed prefix.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Allabex.Web.ArmRuk;
using Infragistics.WebUI.WebSchedule;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Состояние счета
    /// </summary>
    public class AccState : System.Web.UI.Page
    {
        /// <summary>
        /// Controls declared in the page markup: WebDateChooser1 holds the report date, tbAccount
        /// and AccName show the found account, and DOC receives the generated table.
        /// </summary>
        protected HtmlForm Form1;
        protected Label Label1;
        protected WebDateChooser WebDateChooser1;
        protected TextBox tbAccount;
        protected Label AccName;
        protected PlaceHolder DOC;

        /// <summary>
        /// Convert.ToInt64 of an absent varn parameter yields 0, so a missing varn is not an error
        /// by itself; the value is also written into the page header as a script variable at the
        /// end of Page_Load.
        /// </summary>
        private long varn;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Called outside the try block, so anything it throws is not rewrapped with the
            // parameter message below.
            Base.CheckConnection();
            //получаем код транзакции
            try
            {
                varn = Convert.ToInt64(Request.QueryString["varn"]);
                //дата отчета устанавливается сегодняшней
                WebDateChooser1.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
                //если в Trash есть данные о наименовании, то получаем его
                if (Base.Trash["dsAccStateList"] is DataSet)
                {
                    // varn is a long, so the filter is always of the form Link=<number>; with no
                    // matching row Label1 keeps its markup text.
                    DataRow[] dr = ((DataSet)Base.Trash["dsAccStateList"]).Tables[0].Select("Link=" + varn);
                    if (dr.Length > 0)
                    {
                        Label1.Text = dr[0]["Name"].ToString();
                    }
                }

                //Получаем входной параметр
                if (Request.QueryString["v"] != null)
                {
                    //сделаем разбор входного параметра
                    string[] vv = Request.QueryString["v"].Split(',');
                    // Any count other than three comma-separated parts throws the dictionary
                    // exception, which the catch then rewraps; vv[0] becomes the account link and
                    // vv[2] the correspondent.
                    if (vv.Length == 3)//по логике их должно быть 3
                    {
                        //расчленили параметр на составляющие
                        long acc = Convert.ToInt64(vv[0]);
                        long corr = Convert.ToInt64(vv[2]);
                        // The dictionary call looks up account acc among active accounts (a.state
                        // = 1) for correspondent corr, and passes varn to both ReferSelect joins;
                        // doubled single quotes are escapes inside the SQL string arguments.
                        string cmd = string.Format("EXECUTE [dbo].[Select_Dict_Account] @nMode = 0, @nLink = {0}, @cCode = Null, "
                            + "@cSearch = '', @cFields = 'key_fld = LTrim(Str(a.link)) + ''-'' + LTrim(Str(c.link))', "
                            + "@cFrom = 'INNER JOIN [dbo].[T_Corr_Dict] tcd ON (tcd.[corr] = c.[link])\r\n"
                            + "                        INNER JOIN [dbo].[T_Acc_Dict] tad ON (tad.[account] = a.[link])\r\n"
                            + "                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_ACCOUNT_TYPE'', Null) atp ON (atp.[record] = tad.[account_dict])\r\n"
                            + "                        INNER JOIN [dbo].[ReferSelect]({1}, ''DICTIONARY_CORR_TYPE'', Null) ctp ON (ctp.[record] = tcd.[corr_dict])\r\n"
                            + "                        ', @cWhere = ' a.state = 1 AND t.corr={2} ', @cInto = '', @GroupAccount = 0, @SumKindCode = Null", acc, varn, corr);

                        DataSet ds = SqlCommon.ExecuteDataSet(cmd);
                        //если получили данные
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            // Only the first returned row is used.
                            tbAccount.Text = ds.Tables[0].Rows[0]["CACCOUNT"].ToString();
                            // Each id column becomes its decimal text, or the bare word NULL when
                            // the column is DBNull, so it can be spliced unquoted into the INSERT
                            // below; e.g. BACCOUNT 17 gives 17 and DBNull gives a SQL null.
                            string acccachebase = 
                            ds.Tables[0].Rows[0]["BACCOUNT"] != DBNull.Value ? Convert.ToInt64(ds.Tables[0].Rows[0]["BACCOUNT"]).ToString():"NULL";
                            string acccache = 
                            ds.Tables[0].Rows[0]["ACCOUNT"] != DBNull.Value ? Convert.ToInt64(ds.Tables[0].Rows[0]["ACCOUNT"]).ToString():"NULL";
                            string corrcache = 
                            ds.Tables[0].Rows[0]["CORR"] != DBNull.Value ? Convert.ToInt64(ds.Tables[0].Rows[0]["CORR"]).ToString():"NULL";
                            
                            // Encoded because the Label renders its Text as raw markup.
                            AccName.Text = HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["CORR_SNAME"].ToString());

                            //выполняем хранимую процедуру для получения книги сальдо и оборотов
                            cmd = string.Format(@"
                        declare @RID uniqueidentifier set @RID=newid()
                        
                        INSERT [dbo].[Sys_Control_Corr_Acc](RID,account,baccount,corr)
                            select @RID,{1},{2},{3}

                        EXECUTE [dbo].[AccStateShow] @RID = @RID,
                            @nLink = {0}, @cEndDate = '{4}'

                        DELETE FROM [dbo].[Sys_Control_Corr_Acc] WHERE [rid] =
                            @RID

                        -- Поля
                        EXECUTE [dbo].[AccStateShow] @nLink = {0}
                    ", varn, acccache, acccachebase, corrcache, CustomDateTime.ConvertToYMD(WebDateChooser1.Text, CustomDateTime.DF.DMYP));
                        
                            // In the batch, {1} is ACCOUNT, {2} BACCOUNT and {3} CORR, matching
                            // the INSERT column order account, baccount, corr; the report date is
                            // converted from the chooser's DMYP text to YMD.
                            ds = SqlCommon.ExecuteDataSet(cmd);

                            // Both stay null unless the result-set count matches one of the two
                            // layouts below, in which case nothing is rendered.
                            DataTable dtData = null;//данные
                            DataTable dtCaption = null;//заголовки
                            // The number of result sets decides which table is which: exactly
                            // three puts data first and captions second, more than three puts
                            // captions at index 0 and data at 1.
                            if (ds != null && ds.Tables.Count == 3)
                            {
                                dtData = ds.Tables[0];
                                dtCaption = ds.Tables[1];
                            }
                            else if (ds != null && ds.Tables.Count > 3)
                            {
                                dtData = ds.Tables[1];
                                dtCaption = ds.Tables[0];
                            }

                            //строим html для таблицы Книги сальдо и оборотов
                            if (dtCaption != null && dtCaption.Rows.Count > 0)//если есть заголовки
                            {
                                // Built by string concatenation and added to DOC as one literal at
                                // the end.
                                string html = @"<table class=""dict"" cellspacing=""0"">";

                                // Header cells skip any caption row whose field_data equals
                                // "checked"; the data and total rows use the same test, so all
                                // three rows keep the same columns.
                                html += "<tr>";
                                //строим заголовки
                                foreach (DataRow dr in dtCaption.Rows)
                                    if ("checked".CompareTo(dr["field_data"]) != 0)
                                        html += "<th class=\"row0\">" + HttpUtility.HtmlEncode(dr["title"].ToString()) + "</th>";
                                html += "</tr>";

                                //подсумки
                                DataRow drSum = dtData.NewRow();
                                // drSum is a detached row of dtData used only as a column-keyed
                                // accumulator; every caption field, "checked" included, is zeroed,
                                // so each field_data must name a column of dtData or the indexer
                                // throws.
                                foreach (DataRow drC in dtCaption.Rows)
                                    drSum[drC["field_data"].ToString()] = 0;

                                // dataRows alternates 1, 0, 1, and so on, so rows get CSS classes
                                // row1 and row0 in turn.
                                int dataRows = 1;
                                //строим данные
                                foreach (DataRow dr in dtData.Rows)
                                {
                                    html += string.Format("<tr class=\"row{0}\">",dataRows);
                                    dataRows = 1 - dataRows;
                                    foreach (DataRow drC in dtCaption.Rows)
                                        if ("checked".CompareTo(drC["field_data"]) != 0)
                                        {
                                            string val = dr[drC["field_data"].ToString()].ToString();
                                            string mask = drC["input_mask"].ToString();
                                            if (!string.IsNullOrEmpty(mask))
                                            {
                                                double dval = val == "" ? 0 : Convert.ToDouble(val);
                                                drSum[drC["field_data"].ToString()] =
                                                    dval + Convert.ToDouble(drSum[drC["field_data"].ToString()]);
                                                val = val == "" ? "" : dval.ToString("#,0.00");
                                                html += string.Format(
                                                    "<td style=\"text-align:right\">{0}</td>",
                                                    string.IsNullOrEmpty(val) ? "&nbsp;" : val);
                                            }
                                            else
                                                html += string.Format(
                                                    "<td>{0}</td>",
                                                    string.IsNullOrEmpty(val) ? "&nbsp;" : HttpUtility.HtmlEncode(val));
                                        }
                                    html += "</tr>";
                                }

                                // In the totals row, masked columns show their sum as #,0.00 and
                                // other columns an empty cell; e.g. values 10 and 2.5 in one
                                // masked column total 12.5, shown as 12.50.
                                html += "<tr class=\"row_sum\">";
                                //строим подсумки
                                foreach (DataRow dr in dtCaption.Rows)
                                    if ("checked".CompareTo(dr["field_data"]) != 0)
                                    {
                                        string val = dr["input_mask"].ToString();
                                        if (!string.IsNullOrEmpty(val))
                                        {
                                            double sum = Convert.ToDouble(drSum[dr["field_data"].ToString()]);
                                            string sval = sum.ToString("#,0.00");
                                            html += string.Format(
                                                "<td style=\"text-align:right\">{0}</td>",
                                                string.IsNullOrEmpty(sval) ? "&nbsp;" : sval);
                                        }
                                        else
                                            html += "<td>&nbsp;</td>";
                                    }
                                html += "</tr>";

                                html += "</table>";
                                // Inserted without further encoding; text cells were HtmlEncoded
                                // above and numeric cells come from the number formatter.
                                DOC.Controls.Add(new LiteralControl(html));
                            }
                        }
                    }
                    else
                        throw new Exception("Словарь вернул некорректное значение");

                }
            }
            catch (Exception x)
            {
                // Every exception from the try block, including the explicit dictionary one,
                // surfaces as a new Exception whose message is the fixed text, a line break, then
                // the original message.
                throw new Exception("Некорректные входные параметры." + "\r\n" + x.Message);
            }
            //это нужно для ознакомления
            Header.Controls.Add(new LiteralControl("<script>var varn=" + varn + ";</script>"));
        }
    }
}
