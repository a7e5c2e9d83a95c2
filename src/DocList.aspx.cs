/*
 * Renders one HTML table per object named in the comma-separated "link" and "base" query
 * parameters, which are paired by position, and adds page-number links below them. For each pair
 * it reads the object's code and name from that base and lists its rows with the LIST procedure.
 * It keeps only the fields named in armDocFields on the default connection, in the order of their
 * "orders" value. Every table shows the same 20-row window, starting at the offset GetParam reads
 * for "pagest". Each cell links to DocPrint.aspx with the row's link, the base and the object
 * code.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace Allabex.Web.ArmRuk
{
    public partial class DocList : System.Web.UI.Page
    {
        /// <summary>
        /// Looks the name up in the query string first, then in the posted form by plain name.
        /// Last, it checks the UniqueID of any direct child of form1 whose ID matches, because a
        /// control inside a naming container posts under its UniqueID. Values are trimmed, an empty
        /// value falls through to the next source, and any exception returns def.
        /// </summary>
        private string GetParam(string param, string def)
        {
            try
            {
                if (!string.IsNullOrEmpty(Request.QueryString[param]))
                {
                    return Request.QueryString[param].Trim();
                }
                if (!string.IsNullOrEmpty(Request.Form[param]))
                {
                    return Request.Form[param].Trim();
                }

                foreach (Control c in form1.Controls)
                {
                    if (c.ID != null)
                    {
                        if ((c.ID.CompareTo(param) == 0) && (!string.IsNullOrEmpty(Request.Form[c.UniqueID])))
                        {
                            return Request.Form[c.UniqueID].Trim();
                        }
                    }
                }

                return def;
            }
            catch
            {
                return def;
            }
        }

        /// <summary>
        /// Doubles each apostrophe so the value stays inside the single-quoted SQL literal it is
        /// formatted into; null passes through as null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // The offset is parsed through Int64 and written back to the hidden field, so the next
            // postback carries it. A non-numeric value makes Convert throw out of Page_Load.
            pagest.Value = Convert.ToInt64(GetParam("pagest", "0")).ToString();
            int paging = Convert.ToInt32(pagest.Value);
            

            string link_ = Request.QueryString["link"];
            // links[l] is looked up in an_bases[l], so the base list needs at least as many
            // entries as the link list.
            string[] links = link_.Split(new char[]{','});

            string an_base = Request.QueryString["base"];
            string[] an_bases = an_base.Split(new char[] { ',' });
            for (int l = 0; l < links.Length; l++)
            {
                // Ищем код объекта в другом сервере
                string sql = string.Format("select code from s_objects where link='{0}'", SqlQuote(links[l]));
                string[] cb = SqlCommon.SplitBase(an_bases[l]);
                string code = SqlCommon.GetScalar(sql, SqlCommon.BaseConnectionString(cb));

                //Ищем имя объекта
                sql = string.Format("select name from s_objects where link='{0}'", SqlQuote(links[l]));
                string name = SqlCommon.GetScalar(sql, SqlCommon.BaseConnectionString(cb));

                //Обобщенный список объектов
                sql = string.Format("exec dbo.[LIST] @cObjCode='{0}'", SqlQuote(code));
                DataTable tb = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(cb), sql);

                // Ищем какие колонки отображать, их порядок и т.д.
                sql = string.Format("select * from armDocFields where docCode='{0}'", SqlQuote(code));
                // armDocFields is read through the default connection, not the object's base, so
                // the selected columns for a code are shared by every base.
                DataTable cols = SqlCommon.ExecuteDataTable(sql);

                // Ищем все колонки
                sql = string.Format("exec GET_OBJECT_FIELDS @cObj = '{0}'", SqlQuote(code));
                DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.BaseConnectionString(cb), sql);
                // Строим заголовок таблицы
                string table = string.Format("<br/><p align='center'><b>{0}</b></p><br><table id='rounded-corner' align='center' cellspacing=\"0\"><tr>",name);
                // start numbers the header cells as they are added: the first gets rounded-first
                // and the one at position cols.Rows.Count-1 gets rounded-last. With three selected
                // fields start runs 0, 1, then 2 becomes -1, giving first, plain, last. With one
                // field it is reset to -1 at once, so the only header is rounded-last.
                int start = 0;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    bool add = false;
                    foreach(DataRow seldr in cols.Rows)
                    {
                        if(seldr["Field"].ToString().Trim() == dr["obj_code"].ToString().Trim())
                        {
                            if(start==cols.Rows.Count-1)
                                start = -1;
                            switch(start)
                            {
                                case 0:
                                table += string.Format("<th class='rounded-first'>{0}</th>", dr["title"]);
                                break;
                                case -1:
                                table += string.Format("<th class='rounded-last'>{0}</th>", dr["title"]);
                                break;
                                default:
                                table += string.Format("<th>{0}</th>", dr["title"]);
                                break;
                            }
                            add = true;
                            start++;
                        }
                    }
                    // Unmatched fields are hidden only in this in-memory table, which the Select
                    // below filters on.
                    if (!add) dr["visible"] = 0;
                }
                table += "</tr>";
                // Data cells follow this order by "orders", while header cells follow the row
                // order of the GET_OBJECT_FIELDS result.
                DataRow[] rows = ds.Tables[0].Select("visible>0", "orders");

                int rowcount = tb.Rows.Count;
                int pasize = 20;

                // Draws at most pasize rows starting at the offset: with paging 40 and 45 rows,
                // indexes 40 to 44 are drawn and the loop stops at 45. Rows alternate between
                // class row1 and row0, starting with row1.
                for (int k = 0; k < pasize; k++)
                {
                    int index = paging + k;
                    if (index >= rowcount) break;
                    table += string.Format("<tr class=\"row{0}\">", (k % 2 == 1) ? 0 : 1);
                    foreach (DataRow dr in rows)
                    {
                        // field_data names the column of the LIST result that holds this field's
                        // value.
                        object val = tb.Rows[index][dr["field_data"].ToString()];
                        if (val != DBNull.Value)
                        {
                            // Dates are shown in short date form, and decimals in currency format
                            // aligned right. A null value still gets an empty linked cell, so
                            // every row keeps its column count.
                            if (val.GetType() == Type.GetType("System.DateTime"))
                            {
                                table += string.Format("<td><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0}</a></td>", Convert.ToDateTime(val).ToShortDateString(), tb.Rows[index]["link"],HttpUtility.UrlEncode(an_bases[l]),code);
                            }
                            else if (val.GetType() == Type.GetType("System.Decimal"))
                            {
                                table += string.Format("<td align='right'><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0:C}</a></td>", val, tb.Rows[index]["link"], HttpUtility.UrlEncode(an_bases[l]),code);
                            }
                            else
                            {
                                table += string.Format("<td><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0}</a></td>", val.ToString(), tb.Rows[index]["link"], HttpUtility.UrlEncode(an_bases[l]),code);
                            }
                        }
                        else
                        {
                            table += string.Format("<td><a href='DocPrint.aspx?link={0}&base={1}&docCode={2}'>&nbsp;</a></td>", tb.Rows[index]["link"], HttpUtility.UrlEncode(an_bases[l]),code);
                        }
                    }
                    table += "</tr>";
                }

                table += "</table>";
                DOC.Controls.Add(new LiteralControl(table));

                // Page links appear only when the rows exceed one page. Each start offset i gets
                // page number i/pasize, counted from zero; the current page is a red span and the
                // others call the client tostart function with their offset. With 45 rows the
                // pages are 0, 1 and 2, at offsets 0, 20 and 40. Every table appends its own
                // numbers to the single phPaging placeholder.
                if (rowcount > pasize)
                {
                    for (int i = 0; i < rowcount; i += pasize)
                    {
                        if (paging != i)
                        {
                            HyperLink hl = new HyperLink();
                            hl.Text = (i / pasize).ToString();
                            hl.NavigateUrl = "javascript:tostart(" + i.ToString() + ")";
                            phPaging.Controls.Add(hl);
                            phPaging.Controls.Add(new LiteralControl(" "));
                        }
                        else
                            phPaging.Controls.Add(new LiteralControl("<span style=\"color:red\">" + (i / pasize).ToString() + "</span> "));
                    }
                }

            }

        }
    }
}
