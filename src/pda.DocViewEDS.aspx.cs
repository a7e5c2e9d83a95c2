/*
 * Shows one document's title, its digital signatures and the text to sign, with the document given
 * by the Serv, Database, ObjCode and Link parameters. A posted signature is saved first. The page
 * then reads the document info and signature status, renders the status rows as an HTML table, and
 * writes the text to sign into the page as the JavaScript variable text0 for client code.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;


namespace Allabex.Web.ArmRuk
{
    public class pda_DocViewEDS : System.Web.UI.Page
    {
        protected HtmlForm Form1;
        protected HiddenField Sign;
        protected Label DocTitle;
        protected Literal table_signs;
        protected PlaceHolder DOC;
        protected HyperLink hlBack;
        protected Literal Text0;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            // Request.Params looks in the query string, posted form, cookies and server variables.
            int Link = Convert.ToInt32(Request.Params["Link"]);
            string ObjCode = Request.Params["ObjCode"];
            string Serv = Request.Params["Serv"];
            string Database = Request.Params["Database"];

            // The hidden field's posted value is read directly by its UniqueID from the request.
            string NewSign = Request.Params[Sign.UniqueID];
            if (!string.IsNullOrEmpty(NewSign))
                DocData.SetSignature(Serv, Database, ObjCode, Link, NewSign);

            hlBack.NavigateUrl = string.Format("{0}DocPrint.aspx?link={4}&base={1}.{2}&docCode={3}", Base.Vars.BaseURL, HttpUtility.UrlEncode(Serv), HttpUtility.UrlEncode(Database), HttpUtility.UrlEncode(ObjCode), HttpUtility.UrlEncode(Link.ToString()));

            DataSet DocInfo = DocData.GetDocInfo(Serv, Database, ObjCode, Link);
            // Tables[0] must supply the document type name and Tables[1] its NUMBER and DATE, each
            // in the first row.
            DocTitle.Text = string.Format("Документ: {0} №{1} от {2}", DocInfo.Tables[0].Rows[0]["name"],
                DocInfo.Tables[1].Rows[0]["NUMBER"], ((DateTime)DocInfo.Tables[1].Rows[0]["DATE"]).ToShortDateString());

            DataTable SignStatus = DocData.GetSignStatus(Serv, Database, ObjCode, Link);
            // With no status table the page shows neither the signature list nor text0.
            if (SignStatus != null)
            {
                string strTable = string.Format(@"
                    <style>
                        TABLE#signs TD{{vertical-align:top}}
                    </style>
                    <b>Подписи:</b>
                    <table class='simpletable' id='signs' cellspacing='0' cellpadding='2' border='0'><tr><th colspan='2'>{0}</th><th>{1}</th><th>{2}</th></tr>", "Дата", "Описание", "Кем подписано");
                foreach (DataRow dr in SignStatus.Rows)
                {
                    // Turns NULLs into empty strings so the string casts below do not fail.
                    DBNullToStr(dr);
                    strTable += string.Format("<tr><td><img alt='{0}' width='16' height='16' src='images/signstatus_{0}.gif'/></td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        (string)dr["Check"] == "FAIL" && (string)dr["CheckSignature"] == "OK" ? "UNKNOWN" : dr["Check"],
                        dr["date"],
                        HttpUtility.HtmlEncode(dr["REASON"].ToString()),
                        HttpUtility.HtmlEncode(dr["SubjectName"].ToString()));
                }
                strTable += "</table>";
                table_signs.Text = strTable;

                string textToSigning = DocData.GetTextToSigning(Serv, Database, ObjCode, Link);
                if (string.IsNullOrEmpty(textToSigning))
                {
                    string err = string.Format("Получен пустой текст для подписывания. Сервер={0}, База={1}, Тип={2}, Линк={3}", Serv, Database, ObjCode, Link);
                    Logger.Error(err);
                    // Empty text to sign stops the page with an exception after logging it.
                    throw new Exception(err);
                }
                // JavaScriptStringEncode escapes quotes and line breaks so the text stays one
                // valid single-quoted literal.
                Text0.Text = "var text0='" + HttpUtility.JavaScriptStringEncode(textToSigning) + "';";
            }
        }

        /// <summary>
        /// Replaces every DBNull in the row with an empty string, changing the row in place inside
        /// its table.
        /// </summary>
        public void DBNullToStr(System.Data.DataRow dr)
        {
            for (int i = 0; i < dr.ItemArray.Length; i++)
            {
                if (dr[i] is System.DBNull)
                {
                    dr[i] = "";
                }
            }
        }
    }
}
