/*
 * Builds an HTML view of one document and sends the browser to a frameset that wraps it. Page_Load
 * takes the screen width from a cookie, loads the document's data from the base named in the query
 * string, and has GetTableReport fill a report template through Repmaker. CreateFramesHtml then
 * writes a frameset file with a toolbar frame and the report, and the browser is redirected to it.
 * connParam, ScrWidth and nameFile are set in Page_Load before GetTableReport reads them. A
 * failure reaches Page_Load as a null address, with its message left in WBCache under "Message".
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

using Allabex.CellConvert;
using Allabex.Core.Repmaker;

using System.IO;
using System.Collections.Generic;

namespace Allabex.Web.ArmRuk
{
    public partial class DocPrint : System.Web.UI.Page
    {
        /// <summary>
        /// Server and database parts of the "base" parameter, reused for each connection the page
        /// opens.
        /// </summary>
        private string[] connParam;
        /// <summary>
        /// Report width in pixels, used when the cookie is missing or unreadable.
        /// </summary>
        private int ScrWidth = 240;
        private string virtPath, phisPath, nameFile;
        private string anotherServer = "", anotherBase = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();

            if (Request.Browser.Cookies)
            {
                if (Request.Cookies["ScrWidth"] != null)
                {
                    Logger.Info("Ширина экрана:" + Request.Cookies["ScrWidth"].Value);
                    try
                    {
                        // A value that fails to parse keeps the default of 240. Out-of-range
                        // values are clamped below, so 150 becomes 200 and 3000 becomes 2000.
                        ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
                    }
                    catch
                    {   //неожиданное значение; оставим умолчальное
                    }
                    if (ScrWidth < 200)
                    {
                        ScrWidth = 200;
                    }
                    if (ScrWidth > 2000)
                    {
                        ScrWidth = 2000;
                    }
                }
            }
            else
            {
                Logger.Warn("Запрещены куки. Невозможно определить размер.");
            }

            // A non-numeric link throws here; ToString below turns it back into plain digits for
            // file names and paths.
            int link = Convert.ToInt32(Request.QueryString["link"]);
            string docCode = Request.QueryString["docCode"];
            if (docCode.IndexOfAny(new char[] { '/', '\\' }) >= 0)   // код - часть имен файлов отчета в TEMP\Report
                throw new Exception("Неверные входные данные: docCode");
            string anotherBases = Request.QueryString["base"];
            connParam = SqlCommon.SplitBase(anotherBases);
            anotherServer = connParam[0];
            anotherBase = connParam[1];
            DataSet dsInfoDocForDKP=null;
            // This connection lives only for the data fetch; GetTableReport opens its own from the
            // same connParam.
            using (System.Data.SqlClient.SqlConnection conndb = SqlCommon.NewSqlConnection(connParam))
            {
                dsInfoDocForDKP = NewLib.getDocData(docCode, link.ToString(), null, null, conndb);
            }
            // For example, docCode "A1" and link 57 give the report name "A157".
            nameFile = docCode+link.ToString();
            
            virtPath = PathProvider.MapVirtualRepGen(false, link.ToString());
            phisPath = PathProvider.MapPhisicalRepGen(false, link.ToString());
            
            string reportUrl = GetTableReport(dsInfoDocForDKP, docCode);
            if (reportUrl != null)
            {
                string finalname = CreateFramesHtml(reportUrl, docCode, link.ToString());
				// The appended query string is what the frameset's script parses back into
				// docCode, link and base.
				Response.Redirect(finalname+"?link="+link.ToString()+"&docCode="+docCode+"&base="+HttpUtility.UrlEncode(anotherBases));
            }
            else
                throw (new Exception("Ошибка формирования отчета.\n"+WBCache.Get("Message")));
        }

        /// <summary>
        /// Returns the virtual address of the single generated HTML report, or null after writing
        /// an error to the response. When the report splits into several files, the response is
        /// ended instead.
        /// </summary>
        private string GetTableReport(DataSet ds, string docCode)
        {
            string res;
            using (System.Data.SqlClient.SqlConnection conn = SqlCommon.NewSqlConnection(connParam))
            {
                res = null;

                Repmaker Rm = new Repmaker();
                DataTable dt = NewLib.getRepNastr(docCode, conn);
                Rm.HTML_settings.ScalableWidth = 100;
                Rm.HTML_settings.ScreenWidth = ScrWidth;
                Logger.Info("Ширина отчета:" + ScrWidth.ToString());
                
                // Appends a REPORT_NAME setting whose value is nameFile; the row expects the
                // settings table from getRepNastr to have three columns.
                object[] param = new object[] { "REPORT_NAME", nameFile, null };
                dt.Rows.Add(param);
                
                // res is still null at this point.
                string templateName = NewLib.CalcTemplName(docCode, null, res, dt, conn);

                DataSet repdataset = new DataSet();
                try
                {
                    Logger.Debug("Получение шаблона из базы");
                    // A failed database lookup only logs a warning and leaves the DataSet empty,
                    // which sends the code to the file fallback below.
                    repdataset = SqlCommon.ExecuteDataSet(conn, string.Format("exec m_get_shabl_prop '{0}'", templateName));
                }
                catch (Exception e)
                {
                    Logger.Warn("Ошибка при получении шаблона из базы " + e.Message);
                }

                if (repdataset.Tables.Count == 0)
                {
                    try
                    {
                        Logger.Debug("Получение шаблона из файла " + Base.Vars.ReportDir.Trim(new char[] { '\\' }) + "\\" + templateName);
                        Allabex.CellConvert.CellConvert cc = new Allabex.CellConvert.CellConvert();

                        // The fallback reads the template from the report directory. A null result
                        // is only logged, while conversion exceptions are logged and rethrown to
                        // Page_Load.
                        repdataset = cc.ConvertToDataSet(Base.Vars.ReportDir.TrimEnd(new char[] { '\\' }) + "\\" + templateName, true);
                        if (repdataset == null)
                        {
                            Logger.Error(string.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}", cc.ErrorsCount, cc.Errors));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет", Base.Vars.ReportDir.Trim(new char[] { '\\' }) + "\\" + templateName), ex);
                        throw ex;
                    }
                }

                // These locals take the generic report paths, without a link, and hide the fields
                // of the same names.
                string virtPath = PathProvider.MapVirtualRepGen(false, null);
                string phisPath = PathProvider.MapPhisicalRepGen(false, null);
                Logger.Debug("Формат генерируемых отчётов - HTML.");
                Rm.reportType = Repmaker.ReportType.HTML;
                Rm.HTML_settings.DocumentTitle = "Просмотр и подписывание документа";

                List<string> reportnames;
                try
                {
                    // Repmaker returns the names of the files it wrote under phisPath.
                    reportnames = Rm.ReportGenerate(repdataset, ds, dt, phisPath, virtPath, templateName);
            }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.",phisPath,virtPath), ex );
                    Logger.Error("Протокол:"+Rm.protocol.ToString());
                    // The generator's protocol is written to the response and cached under
                    // "Message", and Page_Load puts it into the exception it throws for the null
                    // result.
                    Response.Write (Rm.protocol.ToString());
                    WBCache.Set(Rm.protocol.ToString(), "Message");
                    return null;
                }

                // Several files mean the report was split into books. The page is replaced by a
                // list of links to them, and Response.End stops the request by aborting the
                // thread, so nothing after it runs.
                if (reportnames.Count > 1)
                {
                    Response.Clear();
                    Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
                    int i = 0;
                    foreach (string rn in reportnames)
                    {
                        i++;
                        // Physical paths become URLs by swapping the prefix and the slashes. With
                        // phisPath "D:\web\rep\" and virtPath "/app/rep/", "D:\web\rep\x\1.htm"
                        // becomes "/app/rep/x/1.htm".
                        string vrn = rn.Replace(phisPath, virtPath).Replace('\\', '/');
                        Response.Write(string.Format("<tr><td><a href='{0}'>Книга {1}</a></td></tr>", vrn, i));
                    }
                    Response.Write("</table>");
                    Response.End();
                    res = null;
                }
                else
                {
                    // Expects at least one name back. A name that starts with "#" is an error
                    // code, which getErrorMessage turns into text, and res stays null.
                    string rn = reportnames[0];
                    if (rn.StartsWith("#"))
                    {
                        Response.Write(Rm.getErrorMessage(rn));
                        WBCache.Set(Rm.getErrorMessage(rn), "Message");
                    }
                    else
                    {
                        string vrn = rn.Replace(phisPath, virtPath).Replace('\\', '/');
                        return vrn;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Writes a two-frame page to TEMP/Report, named after docCode and link, and returns its
        /// URL under BaseURL. The top frame is a 40-pixel toolbar from DocPrintTopFrame.aspx and
        /// the report fills the rest. Each request for the same document overwrites the same file.
        /// </summary>
        private string CreateFramesHtml (string filename, string docCode, string link)
        {
            string toolbarAddr = Base.Vars.BaseURL+"DocPrintTopFrame.aspx?Serv={0}&Database={1}&ObjCode={2}&Link={3}";
            // Each value is URL-encoded on its own, so an ampersand or equals sign in a name stays
            // inside its own parameter.
            toolbarAddr = String.Format(toolbarAddr, HttpUtility.UrlEncode(anotherServer), HttpUtility.UrlEncode(anotherBase), HttpUtility.UrlEncode(docCode), HttpUtility.UrlEncode(link));
            // On load, the script replaces its initial docCode, link and base values by calling
            // queryParam on the page's own URL, so they come from the query string that
            // Page_Load's redirect appends. queryParam returns the raw, still URL-encoded value of
            // the last matching name.
            string FS = 
"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>\r\n"+
"<html xmlns:v='urn:schemas-microsoft-com:vml' xmlns:x='urn:schemas-microsoft-com:office:excel'>\r\n"+
"<head>\r\n"+
"<meta http-equiv='Content-Type' content='text/html; charset=windows-1251' />\r\n"+
"<meta name='viewport' content='width=240' />\r\n"+
"<title>Просмотр и подписывание документа</title>\r\n"+
"<script>\r\n"+
"var docCode='11.22.33';\r\n"+
"var link='2342342';\r\n"+
"var base='sssss';\r\n\r\n"+

"function queryParam(name,querystring)\r\n"+
"{\r\n"+
"\tvar result=null;\r\n"+
"\tvar tmp1=querystring.split('?');\r\n"+
"\tvar tmp2=tmp1[1].split('&');\r\n"+
"\tfor(var i=0; i<tmp2.length; i++)\r\n"+
"\t{\r\n"+
"\t\tvar tmp3=tmp2[i].split('=');\r\n"+
"\t\tif(tmp3[0]==name)\r\n"+
"\t\t{\r\n"+
"\t\t\tresult=tmp3[1];\r\n"+
"\t\t}\r\n"+
"\t}\r\n"+
"\treturn result;\r\n"+
"}\r\n\r\n"+

"docCode=queryParam('docCode',document.location.href);\r\n"+
"link=queryParam('link',document.location.href);\r\n"+
"base=queryParam('base',document.location.href);\r\n"+
"</script>\r\n"+
"</head>\r\n"+
"<frameset rows='40,*' border='0' width='0' frameborder='no' framespacing='0' name='fset' id='fset'>\r\n"+
"<frame src='"+toolbarAddr+"' name='frToolbar' id='frToolbar' marginwidth='0' marginheight='0'/>\r\n"+
"<frame src='"+filename+"' name='frReport' id='frReport' marginwidth='0' marginheight='0'/>\r\n"+
"<noframes><p>This page uses frames, but your browser doesn't support them.</p></noframes>\r\n"+
"</frameset>\r\n"+
"</html>";
            
            FileInfo finame = new FileInfo(PathProvider.MapPhisical("TEMP/Report/")+docCode+link+"_fs.html");
            // Encoding.Default is the server's ANSI code page, while the page declares
            // windows-1251, so non-Latin text shows correctly only where the two match.
            System.IO.StreamWriter file = new System.IO.StreamWriter(finame.FullName, false, System.Text.Encoding.Default);
            file.Write(FS);
            file.Close();
            string fname = Base.Vars.BaseURL + "TEMP/Report/" + docCode + link + "_fs.html";
            return fname;
        }
    }
}
