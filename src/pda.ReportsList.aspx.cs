/*
 * Shows the reports and document views attached to one or more parent nodes as clickable icons,
 * with each parent in its own database. The date from the query string becomes the user's current
 * date. It is also stored through g_adm_change_property and carried into every link. For each
 * link/base pair, two queries run against that base and their rows are merged into one table. That
 * table is rendered as floated tiles that open pda.CustomReport.aspx (type 0) or pda.DocList.aspx
 * (type 1).
 */
namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    /// <summary>
    /// Мобильное приложение -> Список доступных отчетов
    /// </summary>
    public class pda_ReportsList : System.Web.UI.Page
    {
        protected HtmlForm Form1;
        protected PlaceHolder DOC;
        protected HyperLink hlBack;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            DateTime curr = DateTime.Now;
            try
            {
                // If the date fails to parse, curr keeps DateTime.Now; if a later step fails, curr
                // already holds the parsed date and only the saving is skipped.
                curr = Convert.ToDateTime(Request.QueryString["date"]);
                UserSqlDates u = UserSqlDates.Instance;
                u.Current = CustomDateTime.ConvertToYMD(Request.QueryString["date"], CustomDateTime.DF.DMYP);
                // The property is saved for the database user id of the current login.
                SqlCommon.ExecuteNonQuery(string.Format("g_adm_change_property 'NASTR_RASH_DATE','DATE_VALUE','{0}',{1}", u.Current, SqlCommon.GetScalar("select user_id(suser_sname())")));
            }
            catch (Exception ex)
            {
                Logger.Error("Неправильно введена расчетная дата:" + Request.QueryString["date"], ex);
                Logger.Warn("Используем текущую");
            }
            // link and base are parallel comma lists, so bases[i] is the database of links[i] and
            // needs at least as many entries.
            string[] links = Request.QueryString["link"].ToString().Split(',');
            string[] bases = Request.QueryString["base"].ToString().Split(',');
            string query;
            for (int i = 0; i < links.Length; i++)
            {
                int parentLink = Convert.ToInt32(links[i]);
                // Doubling single quotes keeps the base name a valid SQL string literal in both
                // queries.
                string baseName = bases[i].Replace("'", "''");
                // Type 0 rows are SQUERY_USER_VARIANT objects reached through the gate children of
                // the parent.
                query = string.Format(@"
                select ovv.link, ovv.name,'{1}' as base, 0 as type
                from object_var ovv,
	                (select object_var as link from gate where link in(select child_id from t_gate where parent_id={0})) ov
                where ovv.link=ov.link and ovv.object=dbo.obj_id('SQUERY_USER_VARIANT')
            ", parentLink, baseName);
                string[] connParam = SqlCommon.SplitBase(bases[i]);
                DataTable t1 = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(connParam), query);
                // Type 1 rows are s_objects reached through gate children whose node_type is
                // NODE_DOC_ARM.
                query = string.Format(@"select link,name,'{1}' as base, 1 as type from s_objects where link in(select object from gate where link in(select child_id from t_gate where parent_id={0}) and node_type='NODE_DOC_ARM')", parentLink, baseName);
                DataTable t2 = SqlCommon.ExecuteDataTable(SqlCommon.BaseConnectionString(connParam), query);
                foreach (DataRow r in t2.Rows)
                {
                    // Both queries select link, name, base and type in the same order, so rows are
                    // copied by position.
                    t1.Rows.Add(r.ItemArray);
                }
                if (t1 != null)
                {
                    DOC.Controls.Add(new LiteralControl("<div>"));
                    foreach (DataRow r in t1.Rows)
                    {
                        // The default icon is notePcc_2; a name containing доход gets notePcc_1,
                        // and диаграм gets notePcc_21, which wins when both appear.
                        string img = "notePcc_2.png", name = (string)r["name"], link;
                        if (name.ToLower().Contains("доход")) img = "notePcc_1.png";
                        if (name.ToLower().Contains("диаграм")) img = "notePcc_21.png";
                        // Names over 53 characters are cut to 50 plus three dots, so a tile never
                        // shows more than 53.
                        if (name.Length > 53) name = name.Substring(0, 50) + "...";
                        link = "pda.CustomReport.aspx";
                        if (Convert.ToInt32(r["type"]) == 1) link = "pda.DocList.aspx";
                        // Each tile is a 100 by 120 block floated left that carries the date, the
                        // row's link and the URL-encoded base.
                        DOC.Controls.Add(new LiteralControl(String.Format("<span style='{3}'><a href='{6}?date={0}&link={1}&base={5}' style='display:block;text-align:center;width:100px;height:120px;text-decoration:none'><img src='images/{4}'><br />{2}</a></span>", curr.ToShortDateString(), r["link"], HttpUtility.HtmlEncode(name), "float:left", img, HttpUtility.UrlEncode((string)r["base"]), link)));
                    }
                    DOC.Controls.Add(new LiteralControl("</div>"));
                }
            }
        }
    }
}
