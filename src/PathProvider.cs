using System;
using System.IO;
using Allabex.Web.ArmRuk;


namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Класс, описывающий значения некоторых каталогов для ArmRuk
    /// </summary>
    public class PathProvider
    {
        /// <summary>
        /// Получить физический путь общего временного каталога, да и после проверяет, если нет, то создаёт.
        /// </summary>
        /// <param name="subFolder">Подкаталог временного каталога</param>
        /// <returns>Физический путь каталога</returns>
        public static string MapCommonPhisical(string subFolder)
        {
            // MapPhisical("TEMP") also creates BaseDir\TEMP, so the temporary root exists before
            // the subfolder is created.
            string pPath = string.Format(@"{0}\{1}", MapPhisical("TEMP"), subFolder);
            
            try
            {
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания временного каталога.", ex);
                throw;
            }

            return pPath;
        }


        /// <summary>
        /// Получить ВИРТУАЛЬНЫЙ путь общего временного каталога, да и после проверяет, если нет, то создаёт физический каталог
        /// </summary>
        /// <param name="subFolder">Подкаталог временного каталога</param>
        /// <returns>Виртуальный путь временного каталога</returns>
        public static string MapCommonVirtual(string subFolder)
        {
            string pPath = string.Format(@"{0}\{1}", MapPhisical("TEMP"), subFolder);

            try
            {
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания временного каталога.", ex);
                throw;
            }

            // The physical folder is created first so the returned URL points to an existing
            // directory. URL parts use forward slashes while disk paths use backslashes.
            return string.Format("{0}{1}", Base.Vars.BaseURL + "TEMP/", subFolder);
        }

        /// <summary>
        /// Получить ВИРТУАЛЬНЫЙ путь каталога для отчётов генератора отчётов
        /// </summary>
        /// <param name="Excel">Папка /Excel?</param>
        /// <param name="link">Подпапка /link?</param>
        /// <returns>Виртуальный путь каталога</returns>
        public static string MapVirtualRepGen(bool Excel, string link)
        {
            string excel = "";
            if (Excel)
            {
                excel = "Excel/";
            }

            if (!string.IsNullOrEmpty(link))
            {
                // A null or empty link leaves only the optional Excel/ part.
                excel += link;
            }

            // This method creates no directory. Excel true with link "a" gives BaseURL +
            // "TEMP/Report/Excel/a", with no trailing slash.
            string pPath = string.Format("TEMP/Report/{0}", excel);
            pPath = Base.Vars.BaseURL + pPath;

            return pPath;
        }

        /// <summary>
        /// Получить ФИЗИЧЕСКИЙ путь каталога для отчётов генератора отчётов
        /// </summary>
        /// <param name="Excel">Папка /Excel?</param>
        /// <param name="link">Подпапка /link?</param>
        /// <returns>Физический путь каталога</returns>
        public static string MapPhisicalRepGen(bool Excel, string link)
        {
            string excel = "";
            if (Excel)
            {
                excel = @"Excel\";
            }

            if (!string.IsNullOrEmpty(link))
            {
                excel += link;
            }

            // MapPhisical creates the directory itself, so with Excel true and link "a" the result
            // is BaseDir\TEMP\Report\Excel\a and it already exists by the check below.
            string pPath = MapPhisical(string.Format("TEMP\\Report\\{0}", excel));

            try
            {
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания временного каталога.", ex);
                throw;
            }

            return pPath;
        }


        /// <summary>
        /// Получить физический путь каталога, да и после проверяет, если нет, то создаёт.
        /// </summary>
        /// <param name="subFolder">Подкаталог основного каталога</param>
        /// <returns>Физический путь каталога</returns>
        public static string MapPhisical(string subFolder)
        {
            // An empty subFolder gives a path ending in a backslash, which is BaseDir itself.
            string pPath = string.Format(@"{0}\{1}", Base.Vars.BaseDir, subFolder);

            try
            {
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания каталога.", ex);
                // The bare throw rethrows after logging and keeps the original stack, so callers
                // still receive the failure.
                throw;
            }

            return pPath;
        }
    }
}
