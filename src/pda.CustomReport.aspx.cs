/*
 * Builds a custom report for the object given by the link and base query parameters. It reads the
 * date, a refresh flag and the screen size from cookies, confirms the link exists in object_var,
 * and runs m_exec_squery_var for that date. Optional control columns TYPE_D, TITLE_D, TYPE_IZM and
 * SIZE_D are read from the first row and then removed. The table type reuses or regenerates an
 * HTML file through GetTableReport and redirects to a frameset from CreateFramesHtml. Other types
 * bind the remaining non-zero columns to the chart. Page_Load sets connParam, nameFile, virtPath
 * and phisPath before GetTableReport reads them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.Common;
using Microsoft.ApplicationBlocks.Data;

using System.IO;
using Allabex.Core.Functions;
using Allabex.Core.Repmaker;
using Infragistics.WebUI.UltraWebTab;
using cc=Allabex.CellConvert;
using Infragistics.WebUI.UltraWebChart;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Resources.Appearance;

namespace Allabex.Web.ArmRuk
{
	public class pda_CustomReport : System.Web.UI.Page
	{

		/// <summary>
		/// These defaults apply when cookies are missing or not numeric. Cookie values are clamped
		/// to 200–2000 for width and 250–2000 for height.
		/// </summary>
		private int ScrWidth = 240;
		private int ScrHeight = 260;
		private string browser = "";
    
    private string virtPath;
    private string phisPath;
    private string nameFile;
    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    protected System.Web.UI.WebControls.Label lblTitle;
    protected Infragistics.WebUI.UltraWebChart.UltraChart UltraChart1;
    protected System.Web.UI.WebControls.PlaceHolder DOC;
    protected System.Web.UI.WebControls.HyperLink Back;
    /// <summary>
    /// Parts of the base parameter as split by SqlCommon.SplitBase. Both Page_Load and
    /// GetTableReport use them for connections.
    /// </summary>
    private string[] connParam;

		protected void Page_Load(object sender, System.EventArgs e)
		{
      Base.CheckConnection();
			bool refresh = false;
			DateTime rDate = DateTime.Now;
			int vLink = 0;
			string bs="";
			try
			{
        // A malformed date throws here, so rDate keeps DateTime.Now. A missing date does not
        // throw, because Convert.ToDateTime of a null string gives DateTime.MinValue.
        rDate = Convert.ToDateTime(Request.QueryString["date"]);
			}
			catch(Exception ex)
			{
				Logger.Error("Неправильно введена расчетная дата:" + Request.QueryString["date"], ex);
				Logger.Warn("Используем текущую");
			}
			// A missing link becomes 0. A non-numeric link throws, and nothing here catches it.
			vLink = Convert.ToInt32(Request.QueryString["link"]);
			bs = Request.QueryString["base"];
			refresh = Request.QueryString["refresh"] == "1";
			if (Request.Browser.Cookies == true)
			{
				if (Request.Cookies["ScrWidth"] != null)
				{
					Logger.Info("Ширина экрана:" + Request.Cookies["ScrWidth"].Value);
					try
					{
						// A value that cannot be parsed is ignored, and the previous value is then
						// clamped. For example, "abc" keeps 240, and "150" becomes 200.
						ScrWidth = Convert.ToInt32(Request.Cookies["ScrWidth"].Value);
					}
					catch
					{
					}
					if (ScrWidth<200)
					{
						ScrWidth = 200;
					}
					if (ScrWidth>2000)
					{
						ScrWidth = 2000;
					}
				}
				if (Request.Cookies["ScrHeight"] != null)
				{
					Logger.Info("Высота экрана:" + Request.Cookies["ScrHeight"].Value);
					try
					{
						ScrHeight = Convert.ToInt32(Request.Cookies["ScrHeight"].Value);
					}
					catch
					{
					}
					if (ScrHeight<250)
					{
						ScrHeight = 250;
					}
					if (ScrHeight>2000)
					{
						ScrHeight = 2000;
					}
				}
			}
			else
			{
				Logger.Warn("Запрещены куки. Невозможно определить размер.");
			}
			//проверка base
			string sqlCheckBase = String.Format("select name from object_var where link='{0}'", vLink.ToString());
			connParam = SqlCommon.SplitBase(bs);


			// Confirms that the link exists in the chosen base and uses the object's name as the
			// page title.
			DataSet dsCheck = SqlCommon.ExecuteDataSet(SqlCommon.BaseConnectionString(connParam), sqlCheckBase);
			if (dsCheck.Tables.Count == 0 || dsCheck.Tables[0].Rows.Count == 0)
			{
				Logger.Warn("Передан link, которого не существует.");
				throw new Exception("Неверные входные данные: link");
			}

            lblTitle.Text = dsCheck.Tables[0].Rows[0][0].ToString();
			Back.NavigateUrl = "pda.ReportsList.aspx?date=" + rDate.ToShortDateString();

            string Date=CustomDateTime.ConvertToYMD(rDate);
            // Date goes into the parameter string with doubled quotes, so the procedure receives
            // @dDate='<Date>'.
            string sql = String.Format("execute m_exec_squery_var {0},'','', '@dDate=''{1}'''", vLink.ToString(), Date);
            DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.BaseConnectionString(connParam), sql);

            // No rows: the page shows a "no data" text, hides the chart and stops.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                DOC.Controls.Add(new LiteralControl("Нет данных"));                
                UltraChart1.Visible = false;              
                return;
            }            
            string type_d = "";
            string title_d = "";
            string type_izm = "";
            int size_d = 50;
            // Each control value comes from the first row only, and its column is removed so it
            // reaches neither the chart nor the report. Any error, such as a non-numeric SIZE_D,
            // is swallowed. Values read before the error stay, but later settings such as Scale
            // and the title are skipped.
            try
            {
                if (ds.Tables[0].Columns.Contains("TYPE_D"))
                {
                    type_d = ds.Tables[0].Rows[0]["TYPE_D"].ToString().Trim();
                    ds.Tables[0].Columns.Remove("TYPE_D");
                }

                if (ds.Tables[0].Columns.Contains("TITLE_D"))
                {
                    title_d = ds.Tables[0].Rows[0]["TITLE_D"].ToString().Trim();
                    ds.Tables[0].Columns.Remove("TITLE_D");
                }

                if (ds.Tables[0].Columns.Contains("TYPE_IZM"))
                {
                    type_izm = ds.Tables[0].Rows[0]["TYPE_IZM"].ToString().Trim();
                    ds.Tables[0].Columns.Remove("TYPE_IZM");
                }


                if (ds.Tables[0].Columns.Contains("SIZE_D"))
                {
                    size_d = Convert.ToInt32(ds.Tables[0].Rows[0]["SIZE_D"].ToString().Trim());
                    ds.Tables[0].Columns.Remove("SIZE_D");
                }
                UltraChart1.Transform3D.Scale = size_d;

                if (!string.IsNullOrEmpty(title_d))                
                    UltraChart1.TitleTop.Text = title_d;                
            }
            catch (Exception) {}

            // An empty type means a table. The TABLE check ignores case, while chart type names
            // below are matched as given.
            if (type_d == "")
            {
                type_d = "TABLE";
            }    
			if (type_d.ToUpper() == "TABLE")
			{
                // The cached file is named per date inside a folder per link. The same link and
                // date reuse the file unless refresh=1.
                nameFile = "report" + Date;
                virtPath = PathProvider.MapVirtualRepGen(false, vLink.ToString());
                phisPath = PathProvider.MapPhisicalRepGen(false, vLink.ToString());
                
                string toURL;
                if (refresh == true)
                {
                    toURL = GetTableReport(ds, vLink);
                }
                else
                {
                    FileInfo fi=new FileInfo(phisPath + "\\" + nameFile + ".htm");
                    if (fi.Exists)
                    {
                        toURL = virtPath + "/" + nameFile + ".htm";
                    }
                    else
                    {
                        toURL = GetTableReport(ds, vLink);
                    }
                }
                if (toURL != null)
                {
                    // The toolbar date is the file's last write time, or today when the file is
                    // absent.
                    FileInfo fi=new FileInfo(phisPath + "\\" + nameFile + ".htm");

                    string date1 = DateTime.Now.ToShortDateString();
					if (fi.Exists)
					{
						DateTime dt2 = fi.LastWriteTime;
						date1 = dt2.ToShortDateString();
					}
					string frames = this.CreateFramesHtml(toURL, date1, vLink.ToString());
					// The redirect adds link, date and base to the query. The frameset script
					// reads them back for its refresh button.
					Response.Redirect(frames + "?link="+vLink.ToString()+"&date="+Date+"&base="+bs);
                }
                else
                {
                    // GetTableReport stores its error text in WBCache under "Message" before
                    // returning null.
                    throw new Exception("Ошибка формирования отчета.\n"+WBCache.Get("Message"));
				}
			}
			else
			{
                // Size is capped at 640×500 before the margins are subtracted. For example, width
                // 320 gives 290, width 1024 gives 610, and height 250 gives 210.
                UltraChart1.Width = ((ScrWidth > 640) ? 640 : ScrWidth) - 30;
                UltraChart1.Height = ((ScrHeight > 500) ? 500 : ScrHeight) - 40;
                UltraChart1.TitleLeft.Text = TypeIzm(type_izm);               
                switch (type_d)
                {
                    // KSLinear is a line chart without a legend. Any other name that matches a
                    // ChartType enum member exactly selects that type and hides the X labels. An
                    // unknown name keeps the chart's current type.
                    case "KSLinear":
                        UltraChart1.ChartType = ChartType.LineChart;
                        UltraChart1.Legend.Visible = false;
                        UltraChart1.ColumnChart.NullHandling = NullHandling.DontPlot;
                        UltraChart1.Axis.X.Extent = 50;
                        UltraChart1.Axis.Y.Extent = 20;
                        break;
                    default:
                        if (Enum.IsDefined(typeof (ChartType), type_d))
                        {
                            UltraChart1.ChartType = (ChartType) Enum.Parse(typeof (ChartType), type_d);
                            UltraChart1.Axis.X.Labels.Visible = false;
                        }
                        break;
                }

                // Columns are walked backwards so RemoveAt does not shift columns not yet visited.
                // A column is kept only if a non-zero number appears before any value that cannot
                // be converted. For example, [0, null] is dropped, [0, "abc"] is dropped, and [5,
                // "abc"] is kept.
                int i = ds.Tables[0].Columns.Count;
				while (--i>=0)
				{
					bool nullColumn = true;                
					for (int j = 0; j<ds.Tables[0].Rows.Count; j++)
					{
						object val = ds.Tables[0].Rows[j][i];
						try
						{
							if (val != null && val != DBNull.Value && Convert.ToDouble(val) != 0)
							{
								nullColumn = false;
								break;
							}
						}
						catch (Exception )
						{
							nullColumn = true;
							break;
						}
					}
                    if (nullColumn == true)
                    {
                        ds.Tables[0].Columns.RemoveAt(i);
                    }
				}
            UltraChart1.Data.DataSource = ds.Tables[0];
            UltraChart1.Data.DataBind();
			}              
		}
    /// <summary>
    /// Generates the HTML table report. Settings and the template name come from link_self. The
    /// template is loaded from the database, or from the file in ReportDir when the database
    /// returns no tables, and Repmaker then renders it. Returns the virtual URL of a single
    /// generated file. When there are several files it writes a list of links and ends the
    /// response. On error it returns null, with the message stored in WBCache.
    /// </summary>
    private string GetTableReport(DataSet ds, int link)
    {
      SqlConnection conn = SqlCommon.NewSqlConnection(connParam);
      string report_link = SqlCommon.GetScalar(string.Format("select link_self from object_var where link={0}", link),
                                          SqlCommon.BaseConnectionString(connParam));

      string sReportFileOut = null;//Имя файла
      Repmaker rep = new Repmaker();
      DataTable reportSettings = NewLib.getRepNastr(link.ToString(), conn);

      string reportName = NewLib.CalcTemplName(report_link, "0", sReportFileOut, reportSettings, conn);
      DataSet dsTemplate = new DataSet();
      try
      {
        Logger.Debug("Получение шаблона из базы");
        // A database failure is only logged, which leaves the empty DataSet so the file fallback
        // below runs.
        dsTemplate = SqlCommon.ExecuteDataSet(conn, string.Format("exec m_get_shabl_prop '{0}'", reportName));
      }
      catch (Exception e)
      {
        Logger.Warn("Ошибка при получении шаблона из базы " + e.Message);
      }
      if (dsTemplate.Tables.Count == 0)
      {
        try
        {
          Logger.Debug("Получение шаблона из файла " + (Base.Vars.ReportDir.Trim('\\') + "\\" + reportName));
          cc.CellConvert cvt = new cc.CellConvert();
          // The path is ReportDir with trailing backslashes trimmed, plus the template name. A
          // null result is logged with the converter's error count and text.
          dsTemplate = cvt.ConvertToDataSet(Base.Vars.ReportDir.TrimEnd('\\') + "\\" + reportName, true);
          if (dsTemplate == null)
          {
              Logger.Error(string.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}", cvt.ErrorsCount, cvt.Errors));
          }
        }
        catch(Exception e)
        {
          Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет", Base.Vars.ReportDir.Trim('\\') + "\\" + reportName),e);
          throw e;
        }
        // Иначе из файла
      }

      string newpath = PathProvider.MapVirtualRepGen(false, link.ToString());
      string repPath = PathProvider.MapPhisicalRepGen(false, link.ToString());

        Logger.Debug("Формат генерируемых отчётов - HTML.");
        rep.reportType = Repmaker.ReportType.HTML;
        rep.HTML_settings.DocumentTitle = lblTitle.Text;
        rep.HTML_settings.ScalableWidth = 100;
        if (browser.Contains("Opera/9"))
        {
          ScrWidth = ScrWidth*2;
        }
        // Report width follows the clamped cookie width from Page_Load.
        rep.HTML_settings.ScreenWidth = ScrWidth;
        Logger.Info("Ширина отчета:"+ScrWidth.ToString());
        // Passes nameFile as REPORT_NAME. Page_Load looks for nameFile + ".htm" under phisPath as
        // the cached report.
        reportSettings.Rows.Add(new object[] { "REPORT_NAME", nameFile });
        List<string> result_rep;
        try
        {
          result_rep = rep.ReportGenerate(dsTemplate, ds, reportSettings, repPath, newpath, reportName);
        }
        catch (Exception e)
        {
          Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.", repPath, newpath), e);
          Logger.Error("Протокол:" + rep.protocol);
          // On generator failure, the protocol is written to the response and stored under
          // "Message", which Page_Load includes in its exception.
          Response.Write(rep.protocol.ToString());
          WBCache.Set(rep.protocol.ToString(), "Message");
          return null;
        }
        // Several output files: the response is replaced by numbered links to each book.
        // Response.End stops the request, so Page_Load never reaches its redirect.
        if (result_rep.Count>1)
        {
          Response.Clear();
          Response.Write("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");
          int i = 0;
          foreach (string one_report in result_rep)
          {
            i++;
            string URL = one_report.Replace(repPath, newpath);
            URL = URL.Replace('\\', '/');
            Response.Write(string.Format("<tr><td><a href='{0}'>Книга {1}</a></td></tr>", URL, i));
          }
          Response.Write("</table>");
          Response.End();
        }
        else
        {

          string result = result_rep[0];
          // A result starting with "#" is treated as an error code and converted by
          // getErrorMessage, and the method then returns null.
          if (result.StartsWith("#") == true)
          {
            Response.Write(rep.getErrorMessage(result));
            WBCache.Set(rep.getErrorMessage(result), "Message");
          }
          else
          {
            sReportFileOut = result;
            // Maps the physical path to a virtual URL. For example, "C:\rep\5\report.htm" with
            // repPath "C:\rep\5" and newpath "/rep/5" gives "/rep/5/report.htm".
            string URL = sReportFileOut.Replace(repPath, newpath);
            URL = URL.Replace('\\', '/');
            return URL;
          }
        }
      return null;
    }
    /// <summary>
    /// Maps unit codes "1", "2" and "3" to ruble, thousand-ruble and million-ruble labels for the
    /// left axis title. Any other code gives an empty title.
    /// </summary>
    private string TypeIzm(string type)
    {
        string str = "";
        switch (type)
        {
            case "1":
                str = "руб.";
                break;
            case "2":
                str = "тыс.руб.";
                break;
            case "3":
                str = "млн.руб.";
                break;
        }
        return str;
    }

    /// <summary>
    /// Writes two files per link into TEMP/CustomReport: a toolbar page cr{link}_1.html and a
    /// frameset cr{link}_fs.html. It returns the frameset URL. Each call overwrites both files, so
    /// reports for the same link share them.
    /// </summary>
    private string CreateFramesHtml(string filename, string date1, string link)
		{
			
			// The refresh button reloads this page with refresh=1, using top.date, top.link and
			// top.base from the frameset's script.
			string htmlframe1 = "<html><body style=\"margin:0\"><span name='lblDate' id='lblDate'>Отчет сформирован " + date1 + "</span>\r\n<script>\r\n\r\nfunction refreshFrame()\r\n{\r\n    top.location = '" + Base.Vars.BaseURL + "pda.CustomReport.aspx?date='+top.date+'&link='+top.link+'&base='+top.base+'&refresh=1';\r\n}\r\n</script>\r\n<input type='button' onclick='refreshFrame()' value='Обновить'/></body></html>";
			FileInfo fi = new FileInfo(PathProvider.MapPhisical("TEMP/CustomReport/cr") +
				link + "_1.html");
			StreamWriter writer = new StreamWriter(fi.FullName, false, System.Text.Encoding.Default);
			writer.Write(htmlframe1);
			writer.Close();

			string framehref1 = Base.Vars.BaseURL + "TEMP/CustomReport/cr" + link + "_1.html";

			// queryParam splits the URL at '?' and '&' and returns the last value for the name, or
			// null. It needs a '?' in the URL, which the redirect in Page_Load always adds. The
			// frameset puts a 30-pixel toolbar row above the report frame that loads filename.
			string mainframe = "<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>\r\n<html xmlns:v='urn:schemas-microsoft-com:vml' xmlns:x='urn:schemas-microsoft-com:office:excel'>\r\n<head>\r\n<meta http-equiv='Content-Type' content='text/html; charset=windows-1251' />\r\n<meta name='viewport' content='width=240' />\r\n<title>Отчет</title>\r\n<script>\r\nvar date='11.22.33';\r\nvar link='2342342';\r\nvar base='sssss';\r\n\r\nfunction queryParam(name,querystring)\r\n{\r\n\tvar result=null;\r\n\tvar tmp1=querystring.split('?');\r\n\tvar tmp2=tmp1[1].split('&');\r\n\tfor(var i=0; i<tmp2.length; i++)\r\n\t{\r\n\t\tvar tmp3=tmp2[i].split('=');\r\n\t\tif(tmp3[0]==name)\r\n\t\t{\r\n\t\t\tresult=tmp3[1];\r\n\t\t}\r\n\t}\r\n\treturn result;\r\n}\r\n\r\ndate=queryParam('date',document.location.href);\r\nlink=queryParam('link',document.location.href);\r\nbase=queryParam('base',document.location.href);\r\n</script>\r\n</head>\r\n<frameset rows='30,*' border='0' width='0' frameborder='yes' framespacing='0' name='fset' id='fset'>\r\n<frame src='" + framehref1 + "' name='frToolbar' id='frToolbar' marginwidth='0' marginheight='0'/>\r\n<frame src='" + filename + "' name='frReport' id='frReport' marginwidth='0' marginheight='0'/>\r\n<noframes><p>This page uses frames, but your browser doesn't support them.</p></noframes>\r\n</frameset>\r\n</html>";
			fi = new FileInfo(PathProvider.MapPhisical("TEMP/CustomReport/cr") +
				link + "_fs.html");
			StreamWriter writer1 = new StreamWriter(fi.FullName, false, System.Text.Encoding.Default);
			writer1.Write(mainframe);
			writer1.Close();

			string framehrefmain = Base.Vars.BaseURL + "TEMP/CustomReport/cr" + link + "_fs.html";

			return framehrefmain;
		}

	}
}
