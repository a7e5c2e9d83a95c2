/*
 * Lists documents for each comma-separated link/base pair, 20 rows per page. The object's code and
 * name come from s_objects on that base, and dbo.[LIST] returns its documents. armDocFields says
 * which fields to show, and GET_OBJECT_FIELDS gives each field's title, order and data column.
 * Every cell links to DocPrint.aspx with the document link, base and code. The start row is
 * carried in the pagest hidden field, and the paging links pass a page's start index to a tostart
 * script.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using Allabex.Web.ArmRuk.Blocks;

namespace Allabex.Web.ArmRuk
{
    public partial class pda_DocList : System.Web.UI.Page
    {
        /// <summary>
        /// Looks in the query string first, then in the posted form by name, then under the
        /// UniqueID of a form1 control whose ID equals param. Each value is trimmed, and an
        /// exception returns def.
        /// </summary>
        private string GetParam(string param, string def)
        {
            try
            {
                if (!string.IsNullOrEmpty(Request.QueryString[param]))
                    return Request.QueryString[param].Trim();
                if (!string.IsNullOrEmpty(Request.Form[param]))
                    return Request.Form[param].Trim();
                foreach (Control c in form1.Controls)
                {
                    if (c.ID != null && c.ID.CompareTo(param) == 0 && !string.IsNullOrEmpty(Request.Form[c.UniqueID]))
                        return Request.Form[c.UniqueID].Trim();
                }
                return def;
            }
            catch
            {
                return def;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // Passing the start row through Int64 normalises its text, so 040 becomes 40.
            pagest.Value = Convert.ToInt64(GetParam("pagest", "0")).ToString();
            int pst = Convert.ToInt32(pagest.Value);
            string[] links = Request.QueryString["link"].Split(new char[] { ',' });
            string[] bases = Request.QueryString["base"].Split(new char[] { ',' });


            for (int i = 0; i < links.Length; i++)
            {
                string sql = string.Format(@"select code from s_objects where link='{0}'", links[i].Replace("'", "''"));
                string[] b = SqlCommon.SplitBase(bases[i]);
                string code = SqlCommon.GetScalar(sql, SqlCommon.BaseConnectionString(b));
                sql = string.Format(@"select name from s_objects where link='{0}'", links[i].Replace("'", "''"));
                string name = SqlCommon.GetScalar(sql, SqlCommon.BaseConnectionString(b));
                // One command object is reused for three statements, so the @code parameter, added
                // once, serves all of them.
                SqlCommand cmd = new SqlCommand(@"exec dbo.[LIST] @cObjCode=@code");
                cmd.Parameters.AddWithValue("@code", code);
                DataTable dt = SqlCommon.ExecuteDataSet(SqlCommon.BaseConnectionString(b), cmd).Tables[0];
                cmd.CommandText = "select * from armDocFields where docCode=@code";
                // This query is run without the base's connection string, unlike the LIST and
                // GET_OBJECT_FIELDS calls.
                DataTable dtMustFields = SqlCommon.ExecuteDataSet(cmd).Tables[0];

                // получаем настройки видимости столбцов
                cmd.CommandText = @"exec GET_OBJECT_FIELDS @cObj = @code";
                DataSet dtVisibleData = SqlCommon.ExecuteDataSet(SqlCommon.BaseConnectionString(b), cmd);

                string ol = string.Format("<br/><p align='center'><b>{0}</b></p><br><table id='rounded-corner' align='center' cellspacing=\"0\"><tr>", name);

                // Формируем шапку таблицы
                int j = 0;
                // Every armDocFields entry matching a field adds a header cell. j counts the
                // cells: the first gets rounded-first, and the one emitted when j reaches the
                // entry count minus one gets rounded-last, after which j restarts at 0. With three
                // entries the headers are first, plain, last.
                foreach (DataRow dr in dtVisibleData.Tables[0].Rows)
                {
                    bool Exist = false;
                    foreach (DataRow mustRow in dtMustFields.Rows)
                    {
                        if (mustRow["Field"].ToString().Trim() == dr["obj_code"].ToString().Trim())
                        {
                            if (j == dtMustFields.Rows.Count - 1) { j = -1; }

                            switch (j)
                            {
                                case 0:
                                    ol += string.Format(@"<th class='rounded-first'>{0}</th>", dr["title"]);
                                    break;
                                case -1:
                                    ol += string.Format(@"<th class='rounded-last'>{0}</th>", dr["title"]);
                                    break;
                                default:
                                    ol += string.Format(@"<th>{0}</th>", dr["title"]);
                                    break;
                            }

                            Exist = true;
                            j++;
                        }
                    }

                    // Если данного столбца нет в списке столбцов для показа, то указываем, что не показывать.
                    if (!Exist)
                    {
                        // Fields without an armDocFields entry are marked invisible, so the Select
                        // below leaves them out of the body.
                        dr["visible"] = 0;
                    }
                }
                ol += "</tr>";

                // Формируем отчёт
                DataRow[] rows = dtVisibleData.Tables[0].Select("visible>0", "orders");

                int cCount = dt.Rows.Count;
                int pstInc = 20;
                // Shows up to 20 rows starting at pst and stops at the end of the data, so a start
                // past the count gives an empty body.
                for (int k = 0; k < pstInc; k++)
                {
                    int sti = pst + k;
                    if (sti >= cCount) break;
                    // (k & 1) ^ 1 is 1 for even k and 0 for odd k, so rows alternate row1 and
                    // row0.
                    ol += string.Format("<tr class=\"row{0}\">", ((k & 1) ^ 1).ToString());
                    // горизонтальные столбцы
                    foreach (DataRow row in rows)
                    {
                        // field_data names the column of the LIST result that holds this field.
                        object o = dt.Rows[sti][row["field_data"].ToString()];
                        if (o != DBNull.Value)
                        {
                            // Dates use the short form and decimals use current-culture currency;
                            // other values use ToString. A NULL still gets a link around a
                            // non-breaking space, so every cell can be clicked.
                            if (o.GetType() == System.Type.GetType("System.DateTime"))
                                ol += string.Format("<td><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0}</a></td>", Convert.ToDateTime(o).ToShortDateString(), dt.Rows[sti]["link"], System.Web.HttpUtility.UrlEncode(bases[i]), code);
                            else if (o.GetType() == System.Type.GetType("System.Decimal"))
                                ol += string.Format(CultureInfo.CurrentCulture, "<td align='right'><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0:C}</a></td>", o, dt.Rows[sti]["link"], System.Web.HttpUtility.UrlEncode(bases[i]), code);
                            else
                                ol += string.Format("<td><a href='DocPrint.aspx?link={1}&base={2}&docCode={3}'>{0}</a></td>", o.ToString(), dt.Rows[sti]["link"], System.Web.HttpUtility.UrlEncode(bases[i]), code);
                        }
                        else
                        {
                            ol += string.Format("<td><a href='DocPrint.aspx?link={0}&base={1}&docCode={2}'>&nbsp;</a></td>", dt.Rows[sti]["link"], System.Web.HttpUtility.UrlEncode(bases[i]), code);
                        }
                    }
                    ol += "</tr>";
                }
                ol += "</table>";

                DOC.Controls.Add(new LiteralControl(ol));

                // Paging appears only above 20 documents. Each page shows its zero-based number:
                // 45 documents give pages 0, 1 and 2 starting at rows 0, 20 and 40. The current
                // page is shown in red without a link.
                if (cCount > pstInc)
                    for (int pageStart = 0; pageStart < cCount; pageStart += pstInc)
                    {
                        if (pst != pageStart)
                        {
                            HyperLink h = new HyperLink();
                            h.Text = (pageStart / pstInc).ToString();
                            h.NavigateUrl = "javascript:tostart(" + pageStart.ToString() + ")";
                            phPaging.Controls.Add(h);
                            phPaging.Controls.Add(new LiteralControl(@" "));
                        }
                        else phPaging.Controls.Add(new LiteralControl(@"<span style=""color:red"">" + (pageStart / pstInc).ToString() + @"</span> "));
                    }
            }
        }
    }
}
