/*
 * Writes two script functions into the Text0 literal: one moves the top window to the signature
 * view of a document, the other back to its document list. Server, database, object code and link
 * come from request parameters. The object's link is looked up in s_objects on that server and
 * database to build the back address.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Allabex.Web.ArmRuk
{
    public partial class DocPrintTopFrame : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            // Convert.ToInt32 gives 0 for a missing Link and throws on non-numeric text.
            int Link = Convert.ToInt32(Request.Params["Link"]);
            string ObjCode = Request.Params["ObjCode"];
            string Serv = Request.Params["Serv"];
            string Database = Request.Params["Database"];

            // Doubling single quotes keeps ObjCode inside the SQL literal. A missing ObjCode
            // parameter makes Replace throw.
            string sql = string.Format("select link from s_objects where code='{0}'", ObjCode.Replace("'", "''"));
            string LinkDoc = SqlCommon.GetScalar(sql, SqlCommon.BaseConnectionString(new string[] { Serv, Database }));

            // Doubled braces emit literal braces for the function bodies. {5} adds the "pda."
            // prefix for PDA users, so both targets switch to the PDA page variants.
            Text0.Text = string.Format(
@"function viewsign(){{top.location='{0}{5}DocViewEDS.aspx?Serv={1}&Database={2}&ObjCode={3}&Link={4}';}}
                function goback(){{top.location='{0}{5}DocList.aspx?link={6}&base={1}.{2}';}}
                ",
                Base.Vars.BaseURL,
                HttpUtility.UrlEncode(Serv),
                HttpUtility.UrlEncode(Database),
                HttpUtility.UrlEncode(ObjCode),
                HttpUtility.UrlEncode(Link.ToString()),
                Base.Vars.User.IsPDA?"pda.":"",
                LinkDoc
            );
        }
    }
}
