/*
 * Shows information and a report menu for the map region under a clicked pixel. Page_Load reads x
 * and y and asks GetRaionInfo for HTML; on the marker NoInfo it sends the browser one step back.
 * GetRaionInfo maps the pixel color to a correspondent through MapManager's ColorToCorr table. It
 * caches the info plus GetMenu's menu in WBCache under color-based keys, stamps each with the time
 * of day, and reuses the cached text for up to 120 seconds. GetMenu calls armmenuget for the
 * current user and color, then nests second-table items under their first-table parents through
 * GetMenuItemValue.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Allabex.Web.ArmRuk;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Список рек мелиоративной системы
    /// </summary>
    public class pda_MapMenu : System.Web.UI.Page
    {
        protected Literal DOC;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            int X=0, Y=0;

            try
            {
                // Convert.ToInt32 of a missing value gives 0; a parse error is swallowed, so a
                // coordinate keeps whatever value it already had.
                X = Convert.ToInt32(Request.QueryString["x"]);
                Y = Convert.ToInt32(Request.QueryString["y"]);
            } catch {}

            // Pipes in the info become line breaks before the comparison, which still matches
            // because the marker holds none.
            DOC.Text = GetRaionInfo(X,Y).Replace("|","<br />");
            if(DOC.Text=="NoInfo")
            {
                DOC.Text = "<script>window.history.go(-1);</script>";
            }
        }

        /// <summary>
        /// Отображает: Информацию о данном элементе
        /// </summary>
        /// <param name="X">Координата по горизонтали</param>
        /// <param name="Y">Координата по вертикали</param>
        /// <returns>Строка с информацией</returns>
        public string GetRaionInfo(int X, int Y)
        {
            int col = MapManager.Instance.GetPixel(X, Y);

            //(не точно) сделано так, чтобы получить ответ в течении 2 минут
            int Current_Time = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
            // Current_Time is seconds since midnight; LastSave is when this color was last
            // handled, or 0 when there is no cache entry.
            object TimeIn = WBCache.Get("TimeIn" + col.ToString());
            int LastSave = TimeIn == null ? 0 : (int)TimeIn;
            object result = WBCache.Get("Info" + col.ToString());

            //если в кэше нет
            if (result == null && LastSave != 0)
                return "NoInfo";
            //проверка таблицы
            Hashtable ColorToCorr = MapManager.Instance.GetColorToCorr;
            // An unknown color stores a timestamp but no info, so later requests for it hit the
            // earlier check and return NoInfo without reading the table.
            if (ColorToCorr == null || !ColorToCorr.Contains(col.ToString()))
            {
                WBCache.Set(Current_Time, "TimeIn" + col.ToString());
                return "NoInfo";
            }
            //если есть в кэше
            if (result != null && LastSave != 0 && Current_Time - LastSave >= 0 && Current_Time - LastSave < 120)
                return result as string;

            // Reaching here means the cached text was absent, at least 120 s old, or from before
            // midnight; e.g. saved at 36000 and asked at 36100 it is served, at 36130 it is
            // rebuilt. mode is 1 only for that one color value and 0 for all others.
            int mode = (col == 10127753 ? 1 : 0);

            string resMap = MapManager.Instance.GetInfo(Convert.ToInt32(ColorToCorr[col.ToString()]), mode, col);
            resMap += "<br/>";
            resMap += GetMenu(X, Y);
            // Info and timestamp are written together, so the next request within 120 s gets this
            // exact text.
            WBCache.Set(resMap, "Info" + col.ToString());
            WBCache.Set(Current_Time, "TimeIn" + col.ToString());
            return resMap;
        }


        /// <summary>
        /// Uses the trimmed value, falling back to the trimmed path when value is null or empty.
        /// Type 0 is a category heading, 1 a report resolved for this color, 2 a report resolved
        /// with color -1, and 3 uses the value as the link; any other type yields an empty string.
        /// A report that cannot be resolved gets a link that shows an alert.
        /// </summary>
        private string GetMenuItemValue(DataRow dr, int color, int level)
        {
            string res = "";
            string val;
            if (dr["value"] == DBNull.Value || string.IsNullOrEmpty(dr["value"].ToString()))
                val = dr["path"].ToString().Trim();
            else
                val = dr["value"].ToString().Trim();

            switch (Convert.ToInt32(dr["type"]))
            {
                case 0://Категория
                    res = string.Format("<LI class=\"cat lvl{1}\">{0}</LI>\r\n", dr["Note"], level);
                    break;
                case 1://Обычный отчет
                    string s = MapManager.Instance.GetPathReport(val, color);
                    if (!string.IsNullOrEmpty(s))
                        res = string.Format("<LI class=\"lvl{2}\"><A href='{0}'>{1}</A></LI>\r\n", s, dr["Note"], level);
                    else
                        res = string.Format("<LI class=\"lvl{1}\"><A href=\"javascript:window.alert('Файл не найден!')\">{0}</A></LI>\r\n", dr["Note"], level);
                    break;
                case 2://Отчёт сетки
                    s = MapManager.Instance.GetPathReport(val, -1);
                    if (!string.IsNullOrEmpty(s))
                        res = string.Format("<LI class=\"lvl{2}\"><A href='{0}'>{1}</A></LI>\r\n", s, dr["Note"], level);
                    else
                        res = string.Format("<LI class=\"lvl{1}\"><A href=\"javascript:window.alert('Файл не найден!')\">{0}</A></LI>\r\n", dr["Note"], level);
                    break;
                case 3://Ссылка
                    res = string.Format("<LI class=\"lvl{2}\"><A href='{0}'>{1}</A></LI>\r\n", val, dr["Note"], level);
                    break;
            }
            return res;
        }

        /******************Построение меню по данной мелиоративной системе **************************/
        //  <ul class="mapmenu">
        //     <li class="cat">I Категория</li>
        //     <li><a href="test.aspx">Пункт 2</a></li>
        //     <li class="cat">II Категория</li>
        //     <li><a href="test.aspx">Пункт 3</a></li>
        //  </ul>
        /// <summary>
        /// Возвращает список отчетов (меню) выбранной мелиоративной системы
        /// </summary>
        /// <param name="X">Координата по горизонтали</param>
        /// <param name="Y">Координата по вертикали</param>
        /// <returns>Список меню</returns>
        public string GetMenu(int X, int Y)
        {
            int color = MapManager.Instance.GetPixel(X, Y);
            Logger.Debug("Начало построения меню");

            Hashtable ColorToCorr = MapManager.Instance.GetColorToCorr;
            // GetRaionInfo calls this only after confirming the color is a key of ColorToCorr; for
            // a missing key the indexer yields null and ToString throws.
            string CorrCode = ColorToCorr[color.ToString()].ToString();
            string ret = "";

            DataSet ds;
            try
            {
                ds = SqlCommon.ExecuteDataSet(string.Format("exec armmenuget {0},{1}", Base.Vars.User.UID, color));
                Logger.Debug("Выборка данных");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Logged and rethrown unchanged, so the page still fails on a database error.
                throw;
            }

            try
            {
                ret += @"<UL class=""mapmenu"">";
                // Top-level items come from the first table. Each is followed by every
                // second-table row whose topItem equals its Link, at level 1 and in second-table
                // order. The (int) casts require both columns to hold int values.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    ret += GetMenuItemValue(ds.Tables[0].Rows[i], color, 0);
                    for (int j = 0; j < ds.Tables[1].Rows.Count; j++)
                        if ((int)ds.Tables[1].Rows[j]["topItem"] == (int)ds.Tables[0].Rows[i]["Link"])//если родительский элемент указывает на текущий
                            ret += GetMenuItemValue(ds.Tables[1].Rows[j], color, 1);
                }
                ret += "</UL>";
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                throw;
            }
            Logger.Debug("Завершение построения меню");
            return ret;
        }
    }
}
