using System;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Менеджер, отвечающий за то, что устройства заходят на портал с нужными юзер-агентами
    /// </summary>
    public class PdaUserAgentsManager
    {
        static DataTable dt;

        /// <summary>
        /// Добавляет юзер-агент в список
        /// </summary>
        /// <param name="agent">юзер агент (часть или весь его целиком)</param>
        public static void AddPdaUserAgent(string agent)
        {
            dtUserAgents().Rows.Add(new object[] { agent });
            Update();
        }

        /// <summary>
        /// Удаляет юзер-агент из списка
        /// </summary>
        /// <param name="agent">юзер агент (часть или весь его целиком)</param>
        public static void RemovePdaUserAgent(string agent)
        {
            DataRow delRow;
            object[] key = new object[] { agent };
            while ((delRow = dtUserAgents().Rows.Find(key)) != null)
                dtUserAgents().Rows.Remove(delRow);
            Update();
        }

        /// <summary>
        /// Определяет, есть ли искомый юзер-агент в списке
        /// </summary>
        /// <param name="agent">юзер агент (часть или весь его целиком)</param>
        /// <returns></returns>
        public static bool IsPdaUserAgent(string agent)
        {
            // Whole-string match; doubling single quotes keeps an apostrophe from closing the
            // filter literal.
            if ((dtUserAgents().Select("[Agent]='" + agent.Replace("'", "''") + "'").Length) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Возвращает необходимую таблицу юзер-агентов
        /// </summary>
        private static DataTable dtUserAgents()
        {
            // Read once; if the file holds other than one table, dt stays null and the read
            // repeats on the next call.
            if (dt == null)
            {
                DataSet ds = new DataSet();
                ds.ReadXml(HttpContext.Current.Server.MapPath("App_Data\\PdaUserAgents.xml"));

                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                    // Rows.Find needs this key; it also makes adding an existing agent throw
                    // before the file is written.
                    dt.PrimaryKey = new DataColumn[] { dt.Columns["Agent"] };
                }
            }

            return dt;
        }

        //Записывает в XML-файл изменения
        private static void Update()
        {
            // A failed write is only logged, so the in-memory change stays.
            try { dt.DataSet.WriteXml(HttpContext.Current.Server.MapPath("App_Data\\PdaUserAgents.xml")); }
            catch (Exception ex) { Logger.Error("Не удалось записать PdaUserAgents.xml", ex); }
        }
    }
}
