/*
 * Turns a template cell table into an HTML report file. Cells are grouped by ROW into sorted rows,
 * each template row is repeated once per row of the data table named by its field markers, and
 * every cell is filled by replacing {setting} and [table.field:format] markers. Settings come from
 * a table with nastr and value columns, and REPORT_NAME, when set, names the output file.
 * ReportGenerate returns the written path or an error code that getErrorMessage turns into text,
 * and protocol keeps a running log across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Allabex.Core.Repmaker
{
    /// <summary>
    /// Генератор отчетов: заполняет шаблон (таблица ячеек ROW, COL, VALUE) данными и настройками
    /// и пишет HTML-файл отчета.
    /// В ячейке шаблона [ПОЛЕ] или [таблица.ПОЛЕ[:формат]] — значение данных (строка шаблона
    /// повторяется для каждой строки этой таблицы), {НАСТРОЙКА} — значение строки настроек.
    /// </summary>
    public class Repmaker
    {
        public enum ReportType
        {
            EXCEL = 1,
            HTML = 4
        }

        /// <summary>
        /// ScreenWidth goes into the viewport meta width, ScalableWidth into the table width as a
        /// percentage, and DocumentTitle is HTML-encoded into the title element.
        /// </summary>
        public class HtmlSettings
        {
            public string DocumentTitle = "";
            public int ScalableWidth = 100;
            public int ScreenWidth = 240;
        }

        public ReportType reportType = ReportType.HTML;
        public HtmlSettings HTML_settings = new HtmlSettings();
        public StringBuilder protocol = new StringBuilder();

        /// <summary>
        /// Group 1 is an optional table name before the first dot, group 2 is the field, and group
        /// 3 is an optional format after a colon. [Orders.Sum:#,0] gives table Orders, field Sum
        /// and format #,0, while [Sum] leaves group 1 empty, so FindTable uses the first data
        /// table. A format cannot contain ']'.
        /// </summary>
        private static readonly Regex fieldRe = new Regex(@"\[(?:([^\].:]+)\.)?([^\]:]+)(?::([^\]]+))?\]");
        private static readonly Regex settingRe = new Regex(@"\{([^}]+)\}");

        /// <summary>
        /// Сформировать отчет
        /// </summary>
        /// <returns>Пути файлов отчета или код ошибки "#n"</returns>
        public List<string> ReportGenerate(DataSet template, DataSet data, DataTable settings, string physicalDir, string virtualDir, string templateName)
        {
            List<string> result = new List<string>();
            protocol.AppendFormat("Шаблон {0}, каталог {1}\r\n", templateName, physicalDir);
            // #1 means the template is missing or empty, and #2 means there are no data tables;
            // both are returned before any file is written.
            if (template == null || template.Tables.Count == 0 || template.Tables[0].Rows.Count == 0)
            {
                result.Add("#1");
                return result;
            }
            if (data == null || data.Tables.Count == 0)
            {
                result.Add("#2");
                return result;
            }

            // Setting names compare ignoring case, and a later row with the same name overwrites
            // an earlier one; names and values are trimmed.
            Dictionary<string, string> nastr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (settings != null)
                foreach (DataRow r in settings.Rows)
                    nastr[r["nastr"].ToString().Trim()] = r["value"].ToString().Trim();
            string reportName;
            // A missing or blank REPORT_NAME falls back to the template's file name without its
            // extension.
            if (!nastr.TryGetValue("REPORT_NAME", out reportName) || reportName == "")
                reportName = Path.GetFileNameWithoutExtension(templateName);

            // ячейки шаблона по строкам
            SortedDictionary<int, SortedDictionary<int, string>> rows = new SortedDictionary<int, SortedDictionary<int, string>>();
            int maxCol = 0;
            foreach (DataRow c in template.Tables[0].Rows)
            {
                int row = Convert.ToInt32(c["ROW"]), col = Convert.ToInt32(c["COL"]);
                if (!rows.ContainsKey(row))
                    rows[row] = new SortedDictionary<int, string>();
                rows[row][col] = c["VALUE"].ToString();
                maxCol = Math.Max(maxCol, col);
            }

            StringBuilder html = new StringBuilder();
            html.AppendFormat("<!DOCTYPE html>\r\n<html><head><meta http-equiv='Content-Type' content='text/html; charset=utf-8' />" +
                "<meta name='viewport' content='width={0}' /><title>{1}</title></head><body>\r\n<table class='report' border='1' cellspacing='0' style='width:{2}%'>\r\n",
                HTML_settings.ScreenWidth, HttpUtility.HtmlEncode(HTML_settings.DocumentTitle), HTML_settings.ScalableWidth);
            foreach (SortedDictionary<int, string> cells in rows.Values)
            {
                // The band is the table of the first marker in the row whose table exists. A
                // template row with no such marker is written once, and a band with zero rows
                // writes no lines for that template row at all.
                DataTable band = null;
                foreach (string v in cells.Values)
                    foreach (Match m in fieldRe.Matches(v))
                        if (band == null)
                            band = FindTable(data, m.Groups[1].Value);
                int count = band == null ? 1 : band.Rows.Count;
                for (int i = 0; i < count; i++)
                {
                    html.Append("<tr>");
                    for (int col = 1; col <= maxCol; col++)
                    {
                        string v;
                        if (!cells.TryGetValue(col, out v))
                            v = "";
                        // Fill gets the repeat index i, so every marker in the line reads row i of
                        // its own table. The filled text is HTML-encoded, so markup in data or
                        // settings shows as plain text.
                        html.AppendFormat("<td>{0}</td>", HttpUtility.HtmlEncode(Fill(v, data, nastr, i)));
                    }
                    html.Append("</tr>\r\n");
                }
            }
            html.Append("</table></body></html>");

            if (!Directory.Exists(physicalDir))
                Directory.CreateDirectory(physicalDir);
            // Directory and name are joined with a backslash, and an existing file with the same
            // name is overwritten.
            string file = physicalDir.TrimEnd('\\') + "\\" + reportName + ".htm";
            File.WriteAllText(file, html.ToString(), Encoding.UTF8);
            protocol.AppendFormat("Отчет записан: {0}\r\n", file);
            result.Add(file);
            return result;
        }

        /// <summary>
        /// An empty name gives the first table; a name that parses as an integer is used as a table
        /// index, and an index at or past the end gives null; any other name is looked up by table
        /// name.
        /// </summary>
        private static DataTable FindTable(DataSet data, string name)
        {
            int index;
            if (name == "")
                return data.Tables[0];
            if (int.TryParse(name, out index))
                return index < data.Tables.Count ? data.Tables[index] : null;
            return data.Tables.Contains(name) ? data.Tables[name] : null;
        }

        /// <summary>
        /// Settings are substituted first, so a setting value that contains a [field] marker is
        /// filled in turn. Unknown settings, and fields whose table or column is missing, stay as
        /// typed.
        /// </summary>
        private static string Fill(string text, DataSet data, Dictionary<string, string> nastr, int rowIndex)
        {
            text = settingRe.Replace(text, delegate(Match m)
            {
                string v;
                return nastr.TryGetValue(m.Groups[1].Value, out v) ? v : m.Value;
            });
            return fieldRe.Replace(text, delegate(Match m)
            {
                DataTable t = FindTable(data, m.Groups[1].Value);
                if (t == null || !t.Columns.Contains(m.Groups[2].Value))
                    return m.Value;
                if (t.Rows.Count == 0)
                    return "";
                // Past the end of a shorter table its last row repeats: in a band of 3 rows, a
                // field from a one-row table shows that one row on all three lines.
                object v = t.Rows[Math.Min(rowIndex, t.Rows.Count - 1)][m.Groups[2].Value];
                string format = m.Groups[3].Success ? m.Groups[3].Value : null;
                // Dates default to dd.MM.yyyy and decimal, double or float to #,0.00, both with
                // the current culture's separators. Other formattable values use a format only
                // when one is given, and DBNull gives empty text.
                if (v is DateTime)
                    return ((DateTime)v).ToString(format ?? "dd.MM.yyyy");
                if (v is decimal || v is double || v is float)
                    return Convert.ToDecimal(v).ToString(format ?? "#,0.00");
                if (v is IFormattable && format != null)
                    return ((IFormattable)v).ToString(format, CultureInfo.CurrentCulture);
                return Convert.ToString(v);
            });
        }

        /// <summary>
        /// Текст ошибки по коду "#n", который вернул ReportGenerate
        /// </summary>
        public string getErrorMessage(string code)
        {
            // A code that is not known is appended to the generic error text.
            switch (code)
            {
                case "#1":
                    return "Ошибка генератора отчетов: шаблон отчета пуст или не найден.";
                case "#2":
                    return "Ошибка генератора отчетов: нет данных для отчета.";
                default:
                    return "Ошибка генератора отчетов: " + code;
            }
        }
    }
}
