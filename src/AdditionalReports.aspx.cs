/*
 * Builds an HTML table of report links from the rows of armReportsFromCP and adds it to the DOC
 * placeholder as one literal. Cells are laid out two per table row with a narrow spacer cell
 * between them. Each cell shows a shortened note and links to an address chosen by the row's Type
 * value. If the query returns no data set or no tables, nothing is added.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlTypes;

namespace Allabex.Web.ArmRuk
{
    public partial class AdditionalReports : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            string sql = string.Format(@"SELECT * FROM [armReportsFromCP]");

            DataSet ds = SqlCommon.ExecuteDataSet(sql);
            if (ds == null || ds.Tables.Count == 0)
            {
                return;
            }
            // True when the next cell starts a new table row. It flips after every cell, so cells
            // alternate between the left and right positions.
            bool first = true;

            string doc_table_body = @"<table id='t1' align='center' cellspacing='5' cellpadding='0' border='0' width='80%'>";


            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                if(first)
                    doc_table_body += "<tr>";
                else//Разделитель
                    doc_table_body += "<td width='10%'></td>";

                var img = "notePcc_2.png";
                string note = (string)dr["Note"];
                // Notes over 53 characters become their first 50 plus "...". For example, a
                // 60-character note shows as 53 characters, while a 53-character note stays whole.
                if (note.Length > 53) note = note.Substring(0, 50) + "...";
                string url = "http://allabex.ru";
                // Type 2 resolves Value to a report path and falls back to an alert link when the
                // path is empty. Type 3 treats Value as a web address. Any other type keeps the
                // default address.
                switch ((int)dr["Type"])
                {
                    case 2: url = MapManager.Instance.GetPathReport(dr["Value"].ToString(), -1);
						if (string.IsNullOrEmpty(url)) url = "javascript:window.alert(\"Файл не найден!\")";
						break;
                    case 3: url = dr["Value"].ToString();
                        if (url.IndexOf("http:") != 0 && url.IndexOf("https:") != 0) url = "http://" + url;
                        break;
                }

                // The {0} slot receives an empty string and does not occur in the template. The
                // address {1} is used for all three links in the cell.
                doc_table_body += String.Format("<td width='45%'><div class='buble'><div class='top'><img alt='' src='App_Themes/Desktop/round/0.gif'><div>&nbsp;</div></div><div class='body'><a href='{1}'><div><table><tr><td align='center'><a href='{1}'><img border='0' src='images/{3}' id='img0' /></a></td><td align='justify' style='font-size: 13px;'><a href='{1}'>{2}</a></td></tr></table></div></a></div><div class='bot'><img alt='' src='App_Themes/Desktop/round/0.gif'><div>&nbsp;</div></div></div></td>"
                    ,"", url, note, img);
                if (!first)
                    doc_table_body += "</tr>";
                first = !first;

            }
            if (first)
                doc_table_body += "<td width='45%'></td></tr>";

            doc_table_body += "</table>";

            // The whole markup goes in as one LiteralControl, so it renders exactly as built.
            DOC.Controls.Add(new LiteralControl(doc_table_body));
        }
    }
}
