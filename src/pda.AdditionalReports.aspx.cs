/*
 * Lists every row of armReportsFromCP as a floating 100 by 120 pixel tile, with an icon and a
 * shortened note, all wrapped in one div. A row's Type decides the link: 2 resolves a report path
 * through MapManager, 3 uses Value as a web address, and any other type keeps the default address
 * set in the loop. With a null or empty result the page renders nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;


namespace Allabex.Web.ArmRuk
{
    public class pda_AdditionalReports : System.Web.UI.Page
    {
        protected HtmlForm Form1;
        protected PlaceHolder DOC;
        protected HyperLink hlBack;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            string query = string.Format("SELECT * FROM [armReportsFromCP]");
            DataSet ds = SqlCommon.ExecuteDataSet(query);

            if (ds == null || ds.Tables.Count == 0)
                return;

            DOC.Controls.Add(new LiteralControl(@"<div>"));

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string img = @"notePcc_2.png";
                string note = (string)dr["Note"];
                // Notes over 53 characters are cut to 50 plus an ellipsis, so 60 characters become
                // 53. Note must be a string, because DBNull fails the cast.
                if (note.Length > 53)
                {
                    note = note.Substring(0, 50) + "...";
                }

                string path = "http://allabex.ru";
                switch ((int)dr["Type"])
                {
                    case 2: // report

                        path = MapManager.Instance.GetPathReport(dr["Value"].ToString(),-1);
                        // An unresolved report turns into a script link that shows a
                        // file-not-found alert.
                        if (string.IsNullOrEmpty(path))
                        {
                            path = "javascript:window.alert(\"Файл не найден!\")";
                        }
                        break;
                    case 3: // link
                        path = dr["Value"].ToString();
                        if (path.IndexOf("http:") != 0)
                            path = "http://" + path;
                        break;
                }

                string html = string.Format(@"<span style='{3}'><a href='{1}' style='display:block;text-align:center;width:100px;height:120px;text-decoration:none'><img src='images/{4}'><br />{2}</a></span>",
                    "",
                    path,
                    note,
                    @"float:left",
                    img);

                DOC.Controls.Add(new LiteralControl(html));
            }

            DOC.Controls.Add(new LiteralControl("</div>"));
        }
    }
}
