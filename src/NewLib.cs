/*
 * Static helpers for document printing. They spell numbers and dates out in words through
 * TemplateFunctions, rewrite object_var_records rows, do case-insensitive substring replacement
 * and read print settings. They also resolve an Excel template file name and load a document's
 * data. getDocData chooses one of two loaders by whether the object has an SQL_PRINT property.
 * Both loaders put the requested record links into a staging table, run the configured SQL with
 * those links as parameters, and rename the result tables. CalcTemplName falls back to a query
 * formula that replParam fills with setting values before CalcFormula evaluates it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Allabex.Core.Repmaker.Compiler;
using Microsoft.ApplicationBlocks.Data;
using Allabex.Core.Functions;

namespace Allabex.Web.ArmRuk
{
    public class NewLib
    {

        /// <summary>
        /// Выводит прописную сумму по числовой
        /// </summary>
        /// <param name="summa1"></param>
        /// <param name="nm_propis">Признак недоназначен</param>
        /// <param name="nm_padeg">Признак  надоназначен</param>
        /// <param name="nm_equ">Признак недоназначен</param>
        /// <returns></returns>
        public static string summaprop1(double summa1, bool nm_propis, bool nm_padeg, bool nm_equ)
        {
            // All three flags go straight to ЧИСЛОПРОП, whose result is returned unchanged.
            return TemplateFunctions.ЧИСЛОПРОП(summa1, nm_propis, nm_padeg, nm_equ);
        }

        /// <summary>
        /// Параметры :
        /// dat - дата
        /// dt_long_year - признак длинного года = .T.
        /// dt_m_word - признак месяца словом = .T.
        /// </summary>
        /// <param name="dat">дата</param>
        /// <param name="dt_long_year">признак длинного года</param>
        /// <param name="dt_m_word">признак месяца словом</param>
        /// <returns></returns>
        public static string dateprop1(DateTime dat, bool dt_long_year, bool dt_m_word)
        {
            // The flags map to the ДАТАПРОП mode: both false gives 2, long year without word month
            // gives 4, and any call with dt_m_word true leaves 0; e.g. (true, false) passes 4.
            int mMode = 0;
            if(!dt_long_year && !dt_m_word) mMode = 2;
            if(dt_long_year && !dt_m_word) mMode = 4;
            return Allabex.Core.Functions.TemplateFunctions.ДАТАПРОП(dat, mMode);
        }

        #region Back
        /// <summary>
        /// Deletes every object_var_records row whose link_up equals link on the given connection;
        /// addOVR inserts single rows into the same table.
        /// </summary>
        public static void clearOVR(SqlConnection sc, string link)
        {
            SqlCommand cmd = new SqlCommand("delete from object_var_records where link_up=@link");
            cmd.Parameters.AddWithValue("@link", link);
            SqlCommon.ExecuteSQLCommand(sc, cmd);
        }

        /// <summary>
        /// Inserts exactly one row with no existence check, so two calls with the same pair leave
        /// two rows.
        /// </summary>
        public static void addOVR(SqlConnection sc, string link, string rec)
        {
            SqlCommand cmd = new SqlCommand("insert into object_var_records (LINK_UP,RECORD) values (@link,@rec)");
            cmd.Parameters.AddWithValue("@link", link);
            cmd.Parameters.AddWithValue("@rec", rec);
            SqlCommon.ExecuteSQLCommand(sc, cmd);
        }
        #endregion

        /// <summary>
        /// Метод для замены подстроки
        /// </summary>
        /// <param name="source">строка,в которой ищем</param>
        /// <param name="oldVal">что заменить</param>
        /// <param name="newVal">на что заменить</param>
        /// <returns></returns>
        public static string replaceCsIS(string source, string oldVal, string newVal)
        {
            // The search compares uppercased copies and resumes after the inserted text, so a
            // newVal that contains oldVal is not replaced again. An empty oldVal returns source
            // unchanged. E.g. "xTABLEy" with "table" and "data" matches at 1 and gives "xdatay",
            // and the next search from 5 finds nothing.
            string result = source;
            int pos = oldVal.Length == 0 ? -1 : result.ToUpper().IndexOf(oldVal.ToUpper());
            while (pos > -1)
            {
                result = result.Substring(0, pos) + newVal + result.Substring(pos + oldVal.Length);
                pos = result.ToUpper().IndexOf(oldVal.ToUpper(), pos + newVal.Length);
            }
            return result;
        }

        /// <summary>
        /// Получить таблицу с настройками
        /// </summary>
        public static DataTable getRepNastr(int link, SqlConnection sc)
        {
            // Uses the first result table of m_get_print_nastr for a numeric variant link, which
            // is formatted into the command text.
            DataSet ds = SqlCommon.ExecuteDataSet(sc, "exec m_get_print_nastr @nVar=" + link);
            return ds.Tables[0];
        }

        /// <summary>
        /// Получить таблицу с настройками
        /// </summary>
        public static DataTable getRepNastr(string docCode, SqlConnection sc)
        {
            // This overload selects by object code, passed as the @cObj parameter.
            SqlCommand cmd = new SqlCommand("exec m_get_print_nastr @cObj=@cObj");
            cmd.Parameters.AddWithValue("@cObj", docCode);
            DataSet ds = SqlCommon.ExecuteDataSet(sc, cmd);
            return ds.Tables[0];
        }

        /// <summary>
        /// Замена параметров в строке
        /// </summary>
        public static string replParam(string str, DataTable dt)
        {
            string res = str;

            // Rows whose nastr and value are equal after trimming and ignoring case are skipped.
            // Other rows replace every case-insensitive occurrence of the trimmed nastr with the
            // trimmed value, in table order, so a later row can act on text an earlier row
            // inserted.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["nastr"].ToString().Trim().ToUpper() != dr["value"].ToString().Trim().ToUpper())
                    res = replaceCsIS(res, dr["nastr"].ToString().Trim(), dr["value"].ToString().Trim());
            }
            return res;
        }

        /// <summary>
        /// Precedence: the user template property, then the general one; a non-empty cShablon
        /// overrides both. Only when all are empty and mode is not null is the name computed from
        /// the report query. A non-empty mode also switches ObjCode from repNum to the code of the
        /// object behind variant repNum. Returns null after logging when no name is found.
        /// </summary>
        public static string CalcTemplName(string repNum, string mode, string cShablon, DataTable dt, SqlConnection sc)
        {
            string tmplNamePath;

            string ObjCode = repNum;
            if (!string.IsNullOrEmpty(mode))
            {
                ObjCode = SqlCommon.ExecuteScalar(sc,
                    string.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
            }

            string TmplName = SqlCommon.GetUserObjectPropertyValue(ObjCode, "NASTR_XL_USER_SHABLON", sc);
            if (TmplName == "")
                TmplName = SqlCommon.GetUserObjectPropertyValue(ObjCode, "NASTR_XL_SHABLON", sc);

            if (!string.IsNullOrEmpty(cShablon))
                TmplName = cShablon;

            if (TmplName == "")
            {
                if (mode != null)
                {
                    TmplName = getTemplName(repNum, sc);

                    if (TmplName == "")//если шаблон не указан
                    {
                        Logger.Error("Не указан шаблон печати документа:" + ObjCode + "(" + ObjCode + ")");
                        return null;
                    }
                    // Setting values are substituted and @ signs removed, then ';' becomes ',' and
                    // .T./.F. become ИСТИНА/ЛОЖЬ before CalcFormula evaluates the text as a string
                    // expression.
                    string res = replParam(TmplName, dt).Replace("@", "");
                    tmplNamePath = CalcFormula.CalculateString(null, res.Replace(';', ',').Replace(".T.", "ИСТИНА").Replace(".F.", "ЛОЖЬ"));
                    // A case-insensitive contains test, not an ends-with: "a.XLT" stays as is and
                    // "a" becomes "a.xlt".
                    if (tmplNamePath.ToLower().IndexOf(".xlt") == -1)
                        tmplNamePath += ".xlt";

                }
                else
                {
                    Logger.Error("Не указан шаблон печати документа:" + ObjCode + "(" + ObjCode + ")");
                    return null;
                }
            }
            else
            {
                tmplNamePath = TmplName;
                if (tmplNamePath.ToLower().IndexOf(".xlt") == -1)
                    tmplNamePath += ".xlt";
            }

            return tmplNamePath;
        }

        /// <summary>
        /// Если имя шаблона не указано, получаем из запроса подставляя параметры
        /// </summary>
        private static string getTemplName(string repNum, SqlConnection sc)
        {
            // Reads the value of either the SQUERY_REPORT or QUERY_REPORT property of variant
            // repNum; the QUERY_REPORT id is argument {2}. With no ORDER BY, SQL does not define
            // which of two matching rows ExecuteScalar sees.
            return SqlCommon.ExecuteScalar(sc,
                string.Format("select value from object_var_values where (property={0}or property={2})and link_up={1}",
                SqlCommon.GetObjectId("SQUERY_REPORT"), repNum, SqlCommon.GetObjectId("QUERY_REPORT")));
        }

        private static DataSet OldGetData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
        {
            Logger.Debug(string.Format("Получение данных документа старым способом:{0}", doc_code));
            DataSet ds;
            string cSQL = SqlCommon.GetUserObjectPropertyValue(doc_code, "PRINT_SELECT_RECORDS_SQL", sc);
            string tt = "#table";
            string inserts = "";
            int i = 0;
            List<SqlParameter> pars = new List<SqlParameter>();
            foreach (string p in print.Split(','))
            {
                i++;
                inserts += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES(@link{1},{1})\r\n", tt, i);
                pars.Add(new SqlParameter("@link" + i, p));
            }

            cSQL = cSQL.Replace("[m.TempTable]", tt);
            // Text not starting with create, select, declare, execute or exec is treated as a
            // procedure call and prefixed with exec; nMode is appended as an extra argument only
            // when both nMode and cShablon are non-empty.
            if (!(cSQL.Trim().ToLower().StartsWith("create")
                || (cSQL.Trim().ToLower().StartsWith("select "))
                || (cSQL.Trim().ToLower().StartsWith("declare "))
                || (cSQL.Trim().ToLower().StartsWith("execute "))
                || (cSQL.Trim().ToLower().StartsWith("exec "))
                ))
            {
                cSQL = "exec " + cSQL;
                if (!string.IsNullOrEmpty(nMode) && !string.IsNullOrEmpty(cShablon))
                    cSQL = cSQL + ", " + nMode;
            }

            cSQL = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tt) +
                inserts + cSQL +
                string.Format("\r\n DROP TABLE {0}", tt);

            // Applied to the whole assembled batch, so every double quote, wrapper included,
            // becomes two single quotes.
            cSQL = cSQL.Replace("\"", "''");
            ds = SqlCommon.GetDS(cSQL, sc, pars.ToArray());
            if (ds != null)
            {
                // Any case-insensitive occurrence of "table" in a result table name becomes
                // "data", e.g. Table1 becomes data1.
                foreach (DataTable dt in ds.Tables)
                {
                    dt.TableName = replaceCsIS(dt.TableName,"table","data");
                }
            }
            else
            {
                Logger.Error(@"Ошибка получения данных");
            }
            Logger.Debug(string.Format("Завершение получение данных документа старым способом:{0}", doc_code));
            return ds;
        }

        private static DataSet NewGetData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
        {
            Logger.Debug(string.Format("Получение данных документа новым способом:{0}",doc_code));
            DataSet ds;
            string cSQL = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");
            string rid = Guid.NewGuid().ToString();
            string inserts = "";
            int i = 0;
            List<SqlParameter> pars = new List<SqlParameter>();
            foreach (string p in print.Split(','))
            {
                i++;
                inserts += string.Format("INSERT INTO sys_link (RID,link) VALUES('{0}',@link{1})\r\n", rid, i);
                pars.Add(new SqlParameter("@link" + i, p));
            }

            // @ObjCode gets the doc code with single quotes doubled; string.Format renders a null
            // doc_code as an empty string.
            cSQL = string.Format("Declare @RID uniqueidentifier\r\n" +
                " set @RID='{0}'\r\n" +
                " Declare @ObjCode varchar(30)\r\n" +
                " set @ObjCode='{1}'\r\n", rid, doc_code == null ? null : doc_code.Replace("'", "''")) + inserts + cSQL;

            cSQL = cSQL.Replace("\"", "''");
            ds = SqlCommon.GetDS(cSQL, sc, pars.ToArray());
            if (ds != null)
            {
                foreach (DataTable dt in ds.Tables)
                {
                    dt.TableName = replaceCsIS(dt.TableName, "table", "data");
                }
            }
            else
            {
                Logger.Error(@"Ошибка получения данных");
            }

            Logger.Debug(string.Format("Завершение получение данных документа новым способом:{0}", doc_code));
            
            return ds;
        }

        /// <summary>
        /// Получение данных документа
        /// </summary>
        public static DataSet getDocData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
        {
            Logger.Debug(string.Format("Получение данных документа:{0}", doc_code));
            DataSet ds;
            string cSQL = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");
            // A non-empty SQL_PRINT property selects NewGetData, otherwise OldGetData. Either may
            // return null when the query fails, which the loaders only log.
            if (!string.IsNullOrEmpty(cSQL))//если есть такой параметр, то релизуем новый режим вывода данных
            {
                ds = NewGetData(doc_code, print, nMode, cShablon, sc);
            }
            else//если нет, то старый режим вывода
            {
                ds = OldGetData(doc_code, print, nMode, cShablon, sc);
            }
            Logger.Debug(string.Format("Завершение получение данных документа:{0} ", doc_code));
            return ds;
        }
    }
}
