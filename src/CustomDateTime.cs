/*
 * Converts date strings between four fixed text layouts and formats DateTime values, through
 * static methods that share no state. The string converters check at most length and dot
 * positions, then slice by fixed offsets; they never check that the characters are digits or that
 * the values are in range. ConvertToYMDP builds on ConvertToYMD. A layout a string converter
 * cannot handle yields an empty string rather than an exception. A null date is returned as is
 * when the layout already matches, and otherwise throws when its Length is read.
 */
using System;

namespace Allabex.Web.ArmRuk
{
    [Serializable]
    public class CustomDateTime
    {
        ///<summary> 
        /// Варианты форматов дат 
        ///</summary>  
        public enum DF
        {
            /// <summary>
            /// Eight characters with no separators: four of year, two of month and two of day, as
            /// the converters slice them.
            /// </summary>
            YMD,
            /// <summary>
            /// Eight characters with no separators: two of day, two of month and four of year.
            /// </summary>
            DMY,
            /// <summary>
            /// Day.month.year with dots at offsets 2 and 5; ConvertToYMD also accepts a two-digit
            /// year in this layout.
            /// </summary>
            DMYP,
            /// <summary>
            /// Year.month.day in ten characters, with dots at offsets 4 and 7.
            /// </summary>
            YMDP,
        }

        #region ConvertData from A to B
        #region ConvertToDMY
        /// <summary>  
        /// Преобразование даты в формат день месяц год  
        /// </summary>  
        /// <param name="date"></param>  
        /// <param name="df"></param> 
        /// <returns></returns>  
        public static string ConvertToDMY(string date, DF df)
        {
            // A matching layout is returned without validation; a DMYP input reaches the final
            // else and yields an empty string.
            if (df == DF.DMY)
            {
                return date;
            }
            else if (df == DF.YMD)
            {
                if (date.Length != 8)
                {
                    return "";
                }

                // Fixed offsets: "12345678" gives year "1234", month "56" and day "78", so the
                // result is "78561234".
                string year = date.Substring(0, 4);
                string month = date.Substring(4, 2);
                string day = date.Substring(6, 2);

                return string.Format("{0}{1}{2}", day, month, year);
            }
            else if (df == DF.YMDP)
            {
                // The first and last dots must sit at offsets 4 and 7, so "1234.56.78" splits into
                // "1234", "56" and "78" and becomes "78561234".
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7)
                {
                    return "";
                }

                string[] ymd = date.Split('.');
                return string.Format("{0}{1}{2}", ymd[2], ymd[1], ymd[0]);
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region ConvertToDMYP
        /// <summary>
        /// Преобразование даты в формат день.месяц.год
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToDMYP(string date, DF df)
        {
            if (df == DF.DMYP)
            {
                return date;
            }
            else if (df == DF.YMD)
            {
                if (date.Length != 8)
                {
                    return "";
                }

                string year = date.Substring(0, 4);
                string month = date.Substring(4, 2);
                string day = date.Substring(6, 2);

                return string.Format("{0}.{1}.{2}", day, month, year);
            }
            else if (df == DF.DMY)
            {
                if (date.Length != 8)
                {
                    return "";
                }

                // Inserts dots after day and month: "12345678" becomes "12.34.5678".
                return string.Format("{0}.{1}.{2}", date.Substring(0, 2), date.Substring(2, 2), date.Substring(4, 4));
            }
            else if (df == DF.YMDP)
            {
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7)
                {
                    return "";
                }

                string[] ymd = date.Split('.');
                return string.Format("{0}.{1}.{2}", ymd[2], ymd[1], ymd[0]);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Преобразование даты в короткий формат текущей культуры
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToDMY(DateTime dt)
        {
            // The result follows the current culture's short date pattern, so its separators,
            // order and padding vary with the culture.
            return dt.ToShortDateString();
        }

        /// <summary>
        /// Преобразование даты в формат день.месяц.год
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToDMYP(DateTime dt)
        {
            // Day and month are padded to two digits but the year is not: day 5 and month 3 give
            // "05.03." followed by the year.
            return string.Format("{0:00}.{1:00}.{2}", dt.Day, dt.Month, dt.Year);
        }
        #endregion

        #endregion

        #region ConvertToYMD
        /// <summary>
        /// Преобразование даты в формат год месяц день
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToYMD(DateTime dt)
        {
            // Pads month and day by hand; the year is written unpadded, so a year below 1000
            // yields fewer than eight characters.
            return string.Format("{0}{1}{2}", dt.Year, (dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month), (dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day));
        }

        /// <summary>
        /// Преобразование даты в формат год месяц день
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToYMD(string date, DF df)
        {
            if (df == DF.YMD)
            {
                return date;
            }
            else if (df == DF.DMY)
            {
                if (date.Length != 8)
                {
                    return "";
                }

                string day = date.Substring(0, 2);
                string month = date.Substring(2, 2);
                string year = date.Substring(4, 4);

                return string.Format("{0}{1}{2}", year, month, day);
            }
            else if (df == DF.DMYP)
            {
                // Accepts eight or ten characters with dots at offsets 2 and 5; the
                // eight-character form carries a two-digit year.
                if ((date.Length != 8 && date.Length != 10) || date.IndexOf('.') != 2 || date.LastIndexOf('.') != 5)
                {
                    return "";
                }

                string day = date.Substring(0, 2);
                string month = date.Substring(3, 2);
                // A two-digit year gets a "20" prefix: "12.34.56" yields "20563412".
                string year = date.Length == 10 ? date.Substring(6, 4) : "20" + date.Substring(6, 2);

                return string.Format("{0}{1}{2}", year, month, day);
            }
            else if (df == DF.YMDP)
            {
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7)
                {
                    return "";
                }

                return date.Replace(".", "");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Преобразование даты в формат год.месяц.день
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToYMDP(string date, DF df)
        {
            // Only an eight-character result is reformatted, so "12345678" becomes "1234.56.78".
            // An empty string from a failed conversion, or a YMD input of any other length, passes
            // through unchanged.
            string d = ConvertToYMD(date, df);

            if (d.Length == 8)
            {
                d = d.Substring(0, 4) + '.' + d.Substring(4, 2) + '.' + d.Substring(6);
            }

            return d;
        }
        #endregion

        public CustomDateTime()
        {
        }
    }
}
