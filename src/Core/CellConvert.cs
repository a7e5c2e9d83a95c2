/*
 * Reads an Excel workbook through ExcelDataReader into a DataSet with one table per sheet, named
 * after the sheet, holding one ROW, COL, VALUE row per non-empty cell; this is the template table
 * that Repmaker reads. Failures are counted and collected instead of being thrown.
 */
using System;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace Allabex.CellConvert
{
    /// <summary>
    /// Чтение шаблона Excel в набор данных шаблона генератора отчетов (таблица ячеек ROW, COL, VALUE)
    /// </summary>
    public class CellConvert
    {
        /// <summary>
        /// Both fields accumulate across calls on the same instance and are never reset; each
        /// message is followed by ';'.
        /// </summary>
        private int errorsCount;
        private string errors = "";

        public int ErrorsCount { get { return errorsCount; } }
        public string Errors { get { return errors; } }

        /// <param name="path">путь к файлу шаблона</param>
        /// <param name="firstSheetOnly">только первый лист</param>
        /// <returns>набор данных шаблона или null при ошибке</returns>
        public DataSet ConvertToDataSet(string path, bool firstSheetOnly)
        {
            DataSet result = new DataSet();
            try
            {
                using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(fs))
                {
                    // A do-while loop is used so the first sheet is always read; NextResult moves
                    // to the next sheet and is skipped when firstSheetOnly is set.
                    do
                    {
                        DataTable cells = result.Tables.Add(reader.Name);
                        cells.Columns.Add("ROW", typeof(int));
                        cells.Columns.Add("COL", typeof(int));
                        cells.Columns.Add("VALUE", typeof(string));
                        int row = 0;
                        while (reader.Read())
                        {
                            // ROW and COL are 1-based: row counts every record that Read returns,
                            // including records with no values, so numbering follows the reader's
                            // rows.
                            row++;
                            for (int col = 0; col < reader.FieldCount; col++)
                            {
                                object v = reader.GetValue(col);
                                // Cells whose text is empty are not stored. Values are kept as
                                // ToString text, so numbers and dates take the current culture's
                                // formatting.
                                if (v != null && v.ToString() != "")
                                    cells.Rows.Add(row, col + 1, v.ToString());
                            }
                        }
                    }
                    while (!firstSheetOnly && reader.NextResult());
                }
            }
            catch (Exception ex)
            {
                // Any exception, from opening the file to reading a cell, throws away the partly
                // built DataSet and returns null.
                errorsCount++;
                errors += ex.Message + ";";
                return null;
            }
            return result;
        }
    }
}
