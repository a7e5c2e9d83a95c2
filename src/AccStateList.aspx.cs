/*
 * Builds the account-state menu page. It runs the DOCUMENTS_ACCSTATE list procedure and keeps the
 * DataSet in Base.Trash. Each result row becomes a bubble link to AccState.aspx, placed two to a
 * table row, and the finished HTML goes into the DOC placeholder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Allabex.Web.ArmRuk
{
	public class AccStateList : System.Web.UI.Page
	{
		protected PlaceHolder DOC;
		protected HyperLink hlBack;

		protected void Page_Load(object sender, EventArgs e)
		{
            Base.CheckConnection();

            string query = "exec dbo.LIST @cObjCode='DOCUMENTS_ACCSTATE',@RID=null";
            DataSet ds = SqlCommon.ExecuteDataSet(query);
            // When the query returns no DataSet or no tables, nothing is added to DOC and the page
            // shows no table.
            if (ds == null || ds.Tables.Count == 0) return;
            Base.Trash["dsAccStateList"] = ds;

            string text = "<table id='t1' align='center' cellspacing='5' cellpadding='0' border='0' width='80%'>";

            // f is true when the next cell opens a new row. For rows A, B and C the output is
            // <tr>A spacer B</tr><tr>C, and the padding after the loop closes the last row.
            bool f = true;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (f)
                    text += "<tr>";
                else
                    text += "<td width='10%'></td>";

                // For PDA users {2} becomes "pda.", so links point to pda.AccState.aspx. {0} is
                // the row's link value, passed as varn, and {1} is the name shown.
                text += String.Format("<td width='45%'>" +
                        "<div class='buble'>" +
                        "<div class='top'><img alt='' src='App_Themes/Desktop/round/0.gif'><div>&nbsp;</div></div>" +
                        "<div class='body'><a href='{2}AccState.aspx?varn={0}'>" +
                        "<div>" +
                        "<table>" +
                        "<tr>" +
                            "<td align='center'><a href='{2}AccState.aspx?varn={0}'>" +
                            "<img border='0' src='images/acc_state.png' id='img0' /></a></td>" +
                            "<td align='justify' style='font-size: 13px;'><a href='{2}AccState.aspx?varn={0}'>{1}</a></td>" +
                        "</tr>" +
                        "</table>" +
                        "</div></a></div>" +
                        "<div class='bot'><img alt='' src='App_Themes/Desktop/round/0.gif'><div>&nbsp;</div></div>" +
                        "</div></td>", row["link"], row["name"], Base.Vars.User.IsPDA ? "pda." : "");
                
                if (!f) text += "</tr>";
                f = !f;          
            }

            // After an odd number of rows f is false, so the open row gets a spacer and an empty
            // cell to keep the two-column layout.
            if (!f)
                text += "<td width='10%'></td><td width='45%'></td></tr>";

            text += "</table>";

            DOC.Controls.Add(new LiteralControl(text));
		}
    }
}
