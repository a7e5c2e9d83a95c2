/*
 * Serves a clickable region map and answers AjaxPro calls from its client script. Page_Load sets
 * up the buttons, the map image and the period, copies the user's period into the shared
 * MapManager, and registers this class so its AjaxMethod members can be called from the browser.
 * Those methods turn a pixel into a color and look it up in MapManager's color-to-correspondent
 * table. Hover text is cached per color in WBCache under "Info" and "TimeIn" keys, and
 * SetNewPeriod clears the timestamps so the text is rebuilt.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxPro;

namespace Allabex.Web.ArmRuk
{
    public partial class FormMaps : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {

            Base.CheckConnection();
                       
            // The map and its labels depend on the current period, so responses are not cached.
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            
            AjaxPro.Utility.RegisterTypeForAjax(typeof(FormMaps));
            
            ClientScript.RegisterHiddenField("hfCoord", "-1;-1");
            // The Inpayments button is shown only when an object named stat exists in the
            // database; a null or "0" answer hides it.
            string chk = SqlCommon.GetScalar("if(object_id('stat')is null)select 0 else select 1");
            if ((chk == null) || (chk.Trim() == "0"))
            {
                btInpayments.Visible = false;
            }

            UserSqlDates d = UserSqlDates.Instance;
            Label1.Text = "";
            // The context menu is replaced by showmenuNew only in browsers that expose both
            // document.all and window.print.
            Label2.Text = "<script language=\"JavaScript1.2\"> if (document.all && window.print) { document.oncontextmenu = showmenuNew; }</script> ";
            // Each handler ends with return false, so clicking the image or the buttons does not
            // post the form back.
            MapImg.Attributes["onclick"] = "MapsClick(); return false;";
            MapImg.Attributes["onmousemove"] = "MapsMouseMove(); return false;";
            MapImg.Attributes["onmouseout"] = "MapsMouseOut(); return false;";

            btSettings.Attributes["onclick"] = "MakeSettings_Map(); return false;";
            btExit.Attributes["onclick"] = "document.location='ControlPanel.aspx'; return false;";

            btPlanD.Attributes["onclick"] = "OpenFormPlanChart(0); return false;";
            btPlanR.Attributes["onclick"] = "OpenFormPlanChart(1); return false;";
            btInpayments.Attributes["onclick"] = "OpenFormInpayments(-1); return false;";
            btMonitoring.Attributes["onclick"] = "OpenFormMonitoring(); return false;";

            NameMap.Text = Base.Vars.region;
            // The configured map path is a Windows-style relative path. Stripping the leading
            // backslashes and turning the rest into forward slashes makes it a relative URL.
            MapImg.ImageUrl = Base.Vars.clientMapPath.TrimStart(new char[] { '\\' }).Replace('\\', '/');
            KoordXY.Text = "X:0  Y:0";

            lbDate.Text = string.Format("{0} [{1} - {2}]",
                        CustomDateTime.ConvertToDMYP(d.Current, CustomDateTime.DF.YMD),
                        CustomDateTime.ConvertToDMYP(d.Begin, CustomDateTime.DF.YMD),
                        CustomDateTime.ConvertToDMYP(d.End, CustomDateTime.DF.YMD)
              );
            // MapManager.Instance is shared, so these dates apply to whatever it computes next,
            // including the Ajax calls below.
            MapManager.Instance.startDate = d.Begin;
            MapManager.Instance.endDate = d.End;

            // The period is also exposed as hidden fields for the client script.
            ClientScript.RegisterHiddenField("usdBegin", d.Begin);
            ClientScript.RegisterHiddenField("usdEnd", d.End);
        }

        /// <summary>
        /// Returns hover text for the pixel under the pointer. The timestamp is seconds since
        /// midnight, and results are reused for 120 seconds: text cached at 36000 is returned
        /// unchanged at 36100 and rebuilt at 36130.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string GetRaionInfo(int X, int Y)
        {
            int color = MapManager.Instance.GetPixel(X, Y);
            int nowSec = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
            object timeIn = WBCache.Get("TimeIn" + color);
            int prevTime = (timeIn == null) ? 0 : (int)timeIn;
            object infoCached = WBCache.Get("Info" + color);
            // A nonzero timestamp with no cached text marks a color already found to have no
            // entry. Such a color answers "NoInfo" without checking the table again until
            // SetNewPeriod resets its timestamp to 0.
            if (infoCached == null && prevTime!=0)
            {
                return "NoInfo";
            }
            System.Collections.Hashtable colorToCorr = MapManager.Instance.GetColorToCorr;
            // A color absent from the table is stamped with the current time, so from then on the
            // check above answers for it.
            if (colorToCorr == null || !colorToCorr.Contains(color.ToString()))
            {
                WBCache.Set(nowSec, "TimeIn" + color);
                return "NoInfo";
            }
            if (infoCached != null && prevTime != 0 && (nowSec - prevTime) < 120)
            {
                return infoCached as string;
            }
            
            // The flag passed to GetInfo is 1 only for color 10127753, the same rule MapsClick
            // uses.
            int raion = (color == 10127753) ? 1 : 0;
            
            string info = MapManager.Instance.GetInfo(Convert.ToInt32(colorToCorr[color.ToString()]), raion, color);
            WBCache.Set(info, "Info" + color);
            WBCache.Set(nowSec, "TimeIn" + color);
            return info;
        }

        /// <summary>
        /// Returns "correspondent^flag" for the clicked color, with the flag set as in
        /// GetRaionInfo. Color 328452 and colors not in the table return "NoInfo".
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string MapsClick(int X, int Y)
        {
            int color = MapManager.Instance.GetPixel(X, Y);
            if (color != 328452)
            {
                System.Collections.Hashtable cht = MapManager.Instance.GetColorToCorr;
                if (cht != null && cht.Contains(color.ToString()))
                {
                    if (color == 10127753)
                    {
                        return string.Format("{0}^1", cht[ color.ToString()]);
                    }
                    else
                    {
                        return string.Format("{0}^0", cht[color.ToString()]);
                    }
                }
                else
                {
                    return "NoInfo";
                }

            }
            else
                return "NoInfo";
        }

        /// <summary>
        /// Copies the user's current period into MapManager and sets every color's "TimeIn"
        /// timestamp to 0, so the next GetRaionInfo call for each color recomputes instead of using
        /// the cache. Returns "begin|end", or "ERR" when either instance is null.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string SetNewPeriod()
        {
            UserSqlDates d = UserSqlDates.Instance;
            if (MapManager.Instance != null && d != null)
            {
                MapManager.Instance.startDate = d.Begin;
                MapManager.Instance.endDate = d.End;
                System.Collections.Hashtable chtbl = MapManager.Instance.GetColorToCorr;
                if(chtbl != null)
                {
                    foreach(string k in chtbl.Keys)
                    {
                        WBCache.Set(0, "TimeIn"+k);
                    }
                }

                return string.Format("{0}|{1}", d.Begin, d.End);
            }
            return "ERR";         
        }

        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public int getColor(int X, int Y)
        {
            // Raw pixel color at X, Y, with no table lookup.
            return MapManager.Instance.GetPixel(X, Y);
        }

        /// <summary>
        /// Builds JavaScript text with one YMenu.addItem call for each menu row that armmenuget
        /// returns for the current user and color. Type 0 rows are plain items. Types 1 and 2 open
        /// a report path from GetPathReport, with the color for type 1 and -1 for type 2, or show
        /// an alert when no file is found. Type 3 opens the path as given, and any other type is
        /// skipped.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string getMenu(int color)
        {
            Logger.Debug("Начало построения меню");
            // The color must be a key in MapManager's table; otherwise the indexer gives null and
            // ToString throws before any menu is built.
            string corr = MapManager.Instance.GetColorToCorr[color.ToString()].ToString();
            Logger.Debug("Получение корреспондента");
            string SFunc="";
            System.Data.DataSet ds;
            try
            {
                // Database errors are logged and rethrown with throw, which keeps the original
                // stack.
                ds = SqlCommon.ExecuteDataSet(string.Format("exec armmenuget {0},{1}", Base.Vars.User.UID, color));
                Logger.Debug("Выборка данных");
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                throw;
            }
            try
            {
                string link;
                // The first result table holds top-level items, added with parent -1.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // A row's non-empty value column takes precedence over its path.
                    if (ds.Tables[0].Rows[i]["value"] == DBNull.Value || string.IsNullOrEmpty(ds.Tables[0].Rows[i]["value"].ToString()))
                    {
                        link = (ds.Tables[0].Rows[i]["path"].ToString()).Trim();
                    }
                    else
                    {
                        link = (ds.Tables[0].Rows[i]["value"].ToString()).Trim();
                    }

                    switch (Convert.ToInt32(ds.Tables[0].Rows[i]["type"]))
                    {
                        case 0://пункт меню
                            SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\");\r\n",
                                ds.Tables[0].Rows[i]["Link"],
                                ds.Tables[0].Rows[i]["Note"]);
                            break;
                        case 1://иерархия
                            link = MapManager.Instance.GetPathReport(link, color);
                            if (!string.IsNullOrEmpty(link))
                            {
                                SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[0].Rows[i]["Link"],
                                    ds.Tables[0].Rows[i]["Note"],
                                    string.Format("window.open('{0}')", link));
                            }
                            else
                            {
                                SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[0].Rows[i]["Link"],
                                    ds.Tables[0].Rows[i]["Note"],
                                    "alert('Файл не найден!')");
                            }
                            break;
                        case 2://справочник
                            link = MapManager.Instance.GetPathReport(link, -1);
                            
                            if (!string.IsNullOrEmpty(link))
                            {
                                SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[0].Rows[i]["Link"],
                                    ds.Tables[0].Rows[i]["Note"],
                                    string.Format("window.open('{0}')", link));
                            }
                            else
                            {
                                SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[0].Rows[i]["Link"],
                                    ds.Tables[0].Rows[i]["Note"],
                                    "alert('Файл не найден!')");
                            }
                            break;
                        case 3://другой сервер
                            SFunc += string.Format("YMenu.addItem({0},-1,\"{1}\",\"{2}\");\r\n",
                                ds.Tables[0].Rows[i]["Link"],
                                ds.Tables[0].Rows[i]["Note"],
                                string.Format("window.open('{0}')", link));
                            break;
                    }
                }

                // The second table holds sub-items whose parent is their topItem. For these rows
                // the path column is used and the value column is not read.
                for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                {
                    switch (Convert.ToInt32(ds.Tables[1].Rows[j]["type"]))
                    {
                        case 0://пункт меню
                            SFunc += string.Format("YMenu.addItem({0},{2},\"{1}\");\r\n",
                                ds.Tables[1].Rows[j]["Link"],
                                ds.Tables[1].Rows[j]["Note"],
                                ds.Tables[1].Rows[j]["topItem"]);
                            break;
                        case 1://иерархия
                            link = MapManager.Instance.GetPathReport(ds.Tables[1].Rows[j]["path"].ToString(), color);
                            if (!string.IsNullOrEmpty(link))
                            {
                                SFunc += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                ds.Tables[1].Rows[j]["Link"],
                                ds.Tables[1].Rows[j]["Note"],
                                string.Format("window.open('{0}')", link),
                                ds.Tables[1].Rows[j]["topItem"]);
                            }
                            else
                            {
                                SFunc += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[1].Rows[j]["Link"],
                                    ds.Tables[1].Rows[j]["Note"],
                                    "alert('Файл не найден!')",
                                    ds.Tables[1].Rows[j]["topItem"]);
                            }
                            break;
                        case 2://справочник
                            link = MapManager.Instance.GetPathReport(ds.Tables[1].Rows[j]["path"].ToString(), -1);
                            if (!string.IsNullOrEmpty(link))
                            {
                                SFunc += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[1].Rows[j]["Link"],
                                    ds.Tables[1].Rows[j]["Note"],
                                    string.Format("window.open('{0}')", link),
                                    ds.Tables[1].Rows[j]["topItem"]);
                            }
                            else
                            {
                                SFunc += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                    ds.Tables[1].Rows[j]["Link"],
                                    ds.Tables[1].Rows[j]["Note"],
                                    "alert('Файл не найден!')",
                                    ds.Tables[1].Rows[j]["topItem"]);
                            }
                            break;
                        case 3://другой сервер
                            SFunc += string.Format("YMenu.addItem({0},{3},\"{1}\",\"{2}\");\r\n",
                                ds.Tables[1].Rows[j]["Link"],
                                ds.Tables[1].Rows[j]["Note"],
                                string.Format("window.open('{0}')", ds.Tables[1].Rows[j]["path"]),
                                ds.Tables[1].Rows[j]["topItem"]);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                throw;
            }
            Logger.Debug("Завершение построения меню");
            return SFunc;
        }

        /// <summary>
        /// InitializeComponent is empty, so only the base initialization takes effect.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}
