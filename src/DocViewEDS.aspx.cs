/*
 * Shows a document's title, a table of its signatures and the text that is to be signed, after
 * first storing a signature if one was posted back. The request gives the server, database,
 * document type and link; these same four values are passed to every DocData call and are used in
 * the back link. On load the page stores a non-empty posted signature before it reads anything,
 * then builds the title from GetDocInfo and the signature table from GetSignStatus, and writes the
 * JavaScript variable text0 from GetTextToSigning.
 */
namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Data.SqlClient;
    /// <summary>
    /// Мобильное приложение -> Просмотр документ с подписями и печатью
    /// </summary>
    public class DocViewEDS : System.Web.UI.Page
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
            // Convert.ToInt32 gives 0 when the Link parameter is absent and throws FormatException
            // when it is not a number.
            int link = Convert.ToInt32(Request.Params["Link"]);
            string type = Request.Params["ObjCode"];
            string serv = Request.Params["Serv"];
            string data = Request.Params["Database"];
            //логика подписи. Если подпись посылалась на сервер, то есть в запросе параметр  Sign значит пора подписать и сохранить его
            string sign = Request.Params[Sign.UniqueID];
            if (!String.IsNullOrEmpty(sign))
            {
                // This runs ahead of GetSignStatus below; moving it after that call would build
                // the table before the signature is stored.
                DocData.SetSignature(serv, data, type, link, sign);
            }
            // The format slots are not in order: {4} is the link, {1} and {2} are joined by a dot
            // into base, and {3} is docCode. For example, serv S1, data DB, type X and link 5 give
            // DocPrint.aspx?link=5&base=S1.DB&docCode=X after BaseURL, which is not encoded.
            hlBack.NavigateUrl = String.Format("{0}DocPrint.aspx?link={4}&base={1}.{2}&docCode={3}", Base.Vars.BaseURL, HttpUtility.UrlEncode(serv), HttpUtility.UrlEncode(data), HttpUtility.UrlEncode(type), HttpUtility.UrlEncode(link.ToString()));
            #region  Получения информации о документе

            DataSet ds = DocData.GetDocInfo(serv, data, type, link);

            // Expects the name in the first row of table 0, and NUMBER and DATE in the first row
            // of table 1; an empty table throws IndexOutOfRangeException and a DBNull date fails
            // the cast.
            DocTitle.Text = String.Format(
                              "Документ: {0} №{1} от {2}",
                              ds.Tables[0].Rows[0]["name"],
                              ds.Tables[1].Rows[0]["NUMBER"],
                              ((DateTime)ds.Tables[1].Rows[0]["DATE"]).ToShortDateString());
            #endregion
            #region Получение подписей документа

            string strTable = string.Empty;
            System.Data.DataTable dt = DocData.GetSignStatus(serv, data, type, link);
            // When the status table is null, the page renders neither the signature table nor
            // text0. The braces in the style rule are doubled because the string goes through
            // String.Format.
            if (dt != null)
            {
                // выводим таблицу с подписями

                strTable = String.Format(
                    @"
                    <style>
                        TABLE#signs TD{{vertical-align:top}}
                    </style>
                    <b>Подписи:</b>
                    <table class='simpletable' id='signs' cellspacing='0' cellpadding='2' border='0'><tr><th colspan='2'>{0}</th><th>{1}</th><th>{2}</th></tr>",
                    "Дата",
                    "Описание",
                    "Кем подписано");
                foreach (DataRow r in dt.Rows)
                {
                    // DBNull cells are blanked first, so the string casts on Check and
                    // CheckSignature below do not throw for missing values.
                    DBNullToStr(r);
                    // Check FAIL together with CheckSignature OK shows signstatus_UNKNOWN.gif;
                    // otherwise the Check value names the icon, so OK gives signstatus_OK.gif.
                    // Reason and signer are HTML-encoded.
                    strTable += String.Format(
                        "<tr><td><img alt='{0}' width='16' height='16' src='images/signstatus_{0}.gif'/></td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        (string)r["Check"] == "FAIL" && (string)r["CheckSignature"] == "OK" ? "UNKNOWN" : r["Check"],
                        r["date"],
                        HttpUtility.HtmlEncode(r["REASON"].ToString()),
                        HttpUtility.HtmlEncode(r["SubjectName"].ToString()));
                }
                strTable += "</table>";
                table_signs.Text = strTable;

                string text = DocData.GetTextToSigning(serv, data, type, link);
                // A null or empty text to sign is logged and then ends the request with an
                // exception instead of rendering the page.
                if (String.IsNullOrEmpty(text))
                {
                    string txt = "Получен пустой текст для подписывания. Сервер={0}, База={1}, Тип={2}, Линк={3}";
                    text = string.Format(txt, serv, data, type, link);
                    Logger.Error(text);
                    throw new Exception(text);
                }
                // JavaScriptStringEncode escapes quotes, backslashes and control characters, so
                // the text fits inside the single-quoted literal.
                Text0.Text = "var text0='" + HttpUtility.JavaScriptStringEncode(text) + "';";
            }
            #endregion
        }
        #region Функции обработки подписей

        /// <summary>
        /// Замена DBNull значений в строке
        /// </summary>
        /// <param name="dr"></param>
        public void DBNullToStr(DataRow dr)
        {
            // Changes the row in place, so the blanks stay in the table it belongs to; a row with
            // no DBNull is left unchanged.
            for (int i = 0; i < dr.ItemArray.Length; i++)
            {
                if (dr[i] is System.DBNull)
                {
                    dr[i] = "";
                }
            }
        }

        #endregion
    }
}
