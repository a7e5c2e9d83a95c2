/*
 * Builds a page of report tiles. It reads a calculation date and comma-separated lists of node
 * links and bases from the query string, and stores the date as the user's current date. For each
 * link/base pair it queries that base for saved query variants and document-list objects under the
 * node. The combined rows are laid out two per table row, and each tile links to CustomReport.aspx
 * or DocList.aspx with the date, the item link and its base.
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

namespace Allabex.Web.ArmRuk
{
    public partial class ReportsList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            // If the date parameter fails to convert, date stays at the current time; the catch
            // below only logs, so the tiles are still built.
            DateTime date = DateTime.Now;
            try
            {
                date = Convert.ToDateTime(Request.QueryString["date"]);
                var s = UserSqlDates.Instance;
                // The date is also stored as a YMD string in UserSqlDates.Instance.Current, which
                // pda.ControlPanel reads as its default date.
                s.Current = CustomDateTime.ConvertToYMD(Request.QueryString["date"], CustomDateTime.DF.DMYP);

                // Saves the YMD date into the NASTR_RASH_DATE property for the database user id
                // from user_id(suser_sname()); a failure here goes to the same catch and is only
                // logged.
                string sql = string.Format("g_adm_change_property 'NASTR_RASH_DATE','DATE_VALUE','{0}',{1}"
                    , s.Current, SqlCommon.GetScalar("select user_id(suser_sname())"));
                SqlCommon.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                Logger.Error("Неправильно введена расчетная дата:" + Request.QueryString["date"], ex);
                Logger.Warn("Используем текущую");
            }

            // links and bases are parallel lists: entry i of bases is read with the index of entry
            // i of links.
            string[] links = Request.QueryString["link"].ToString().Split(new char[] { ',' });
            string[] bases = Request.QueryString["base"].ToString().Split(new char[] { ',' });

            for (int i = 0; i < links.Length; i++)
            {
                long parentId;
                // A link that does not parse leaves parentId at 0, so the queries look for
                // children of node 0.
                long.TryParse(links[i], out parentId);
                // Single quotes are doubled so the base text can sit inside the SQL string literal
                // that is returned as the base column.
                string baseLiteral = bases[i].Replace("'", "''");

                // First query: saved query variants, typed 0, reached through the gate entries of
                // the node's t_gate children.
                string sql = string.Format(@"
                select ovv.link, ovv.name,'{1}' as base, 0 as type
                from object_var ovv,
	                (select object_var as link from gate where link in(select child_id from t_gate where parent_id={0})) ov
                where ovv.link=ov.link and ovv.object=dbo.obj_id('SQUERY_USER_VARIANT')
            ", parentId, baseLiteral);


                // Both queries run on the connection string built from the split base entry.
                string[] b = SqlCommon.SplitBase(bases[i]);

                DataTable dt = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(b)
                    , sql);

                // Second query: NODE_DOC_ARM document objects, typed 1, under the same node; their
                // rows are appended to dt after the variants.
                sql = string.Format("select link,name,'{1}' as base, 1 as type from s_objects where link in(select object from gate where link in(select child_id from t_gate where parent_id={0}) and node_type='NODE_DOC_ARM')", parentId, baseLiteral);
                DataTable dt2 = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(b), sql);
                foreach (DataRow r in dt2.Rows)
                {
                    // ItemArray copies values by position, which matches because both queries
                    // select link, name, base and type in the same order.
                    dt.Rows.Add(r.ItemArray);
                }


                if (dt != null)
                {
                    // f is true when the next tile opens a new row; otherwise the tile goes after
                    // a 10% spacer and closes the row.
                    bool f = true;
                    string ol = "";
                    ol = "<table id='t1' align='center' cellspacing='5' cellpadding='0' border='0' width='80%'>";
                    foreach (DataRow row in dt.Rows)
                    {
                        if (f)
                            ol += "<tr>";
                        else
                            ol += "<td width='10%'></td>";
                        {
                            string imgName = "notePcc_2.png";
                            string rep_name = (string)row["name"];
                            // The diagram check runs last, so a name containing both words gets
                            // notePcc_21.png.
                            if (rep_name.ToLower().Contains("доход"))
                                imgName = "notePcc_1.png";
                            if (rep_name.ToLower().Contains("диаграм"))
                                imgName = "notePcc_21.png";
                            // Names longer than 53 characters are cut to 50 plus an ellipsis, so a
                            // 60-character name becomes 53; names of 51 to 53 characters stay
                            // whole.
                            if (rep_name.Length > 53)
                                rep_name = rep_name.Substring(0, 50) + "...";
                            string aspx = "CustomReport.aspx";
                            // Rows typed 1 come from the s_objects query and open DocList.aspx;
                            // rows typed 0 open CustomReport.aspx.
                            if (Convert.ToInt32(row["type"]) == 1)
                                aspx = "DocList.aspx";
                            // Placeholders: 0 short date, 1 item link, 2 HTML-encoded name, 3
                            // icon, 4 URL-encoded base, 5 target page. The same link is placed on
                            // the tile, the icon and the name.
                            ol += string.Format
                            ("<td width='45%'><div class='buble'><div class='top'><img alt='' src='App_Themes/Desktop/round/0.gif'><div>&nbsp;</div></div>"+
                                "<div class='body'><a href='{5}?date={0}&link={1}&base={4}'>"+
								"<div><table><tr><td align='center'>" +
                                "<a href='{5}?date={0}&link={1}&base={4}'>" +
								"<img border='0' src='images/{3}' id='img0' /></a></td>" +
                                "<td align='justify' style='font-size: 13px;'>"+
								"<a href='{5}?date={0}&link={1}&base={4}'>{2}</a></td></tr></table></div></a></div>"+
								"<div class='bot'><img alt='' src='App_Themes/Desktop/round/0.gif'>" +
								"<div>&nbsp;</div></div></div></td>"
                            , date.ToShortDateString(), row["link"], System.Web.HttpUtility.HtmlEncode(rep_name), imgName, System.Web.HttpUtility.UrlEncode((string)row["base"]), aspx);
                        }
                        if (!f)
                            ol += "</tr>";
                        f = !f;
                    }
                    if (f)
                        ol += "<td width='45%'></td></tr>";
                    ol += "</table>";
                    // Each link/base pair adds its own table to DOC, so several links give stacked
                    // tables.
                    DOC.Controls.Add(new LiteralControl(ol));
                }
            }
        }
    }
}
