/*
 * Holds the region map and the data behind it. The constructor reads the settings of a user
 * object. When Base.Vars.MapShow is set, it loads armColorCorr into color-keyed lookups and loads
 * the map bitmap. GetPixel turns a point into a packed RGB integer. GetInfo looks up a color key
 * in its string form and returns either pipe-joined rows from the consolidated procedure or an
 * HTML table built by GetInfoFromDS. GetPathReport copies a report file into the shared
 * ReportFromMap folder and returns its virtual path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;

namespace Allabex.Web.ArmRuk
{
	[Serializable]
	public class Maps
	{
		// Динамичесий справочник для подробной информации при подведении щелчка к определенной области
		private string MapDictionary;

		// Цвета будут браться от базы данных, в нужном нам поле
		private string FieldColor;

		// Хранимая процедура для извлечения данных
		private string MapInfoProc;
		private string MapInfoProcSvod;

		// Закрывающий код записи 
		private string CloseCode;

		/// <summary>
		/// endDate is read as YYYYMMDD both in GetInfo's report query and in the date cell of
		/// GetInfoFromDS, so it must be set before GetInfo's non-consolidated branch runs.
		/// </summary>
		public string endDate, startDate;
		/// <summary>
		/// GetInfo sets nameCorr just before it calls GetInfoFromDS, which prints it in the table
		/// title, so the value always belongs to the latest request.
		/// </summary>
		private string nameCorr;
		
		// Отображаемые столбцы
		private System.Collections.Hashtable colsToShow;

		// Цвет -> корреспонденция (по ним определяем корреспонденцию, которую надо взять из БД)
		private System.Collections.Hashtable ColorToCorr;
		// Цвет -> корреспонденция для SVOD
		private System.Collections.Hashtable ColorToSvodCorr;
		// Корр -> БД (номер подчиненной базы данных)
		private System.Collections.Hashtable CorrToDBName;
		// Цвет -> Имя корреспонденции
		private System.Collections.Hashtable ColorToNameCorr;
		// Корр -> Количество населения
		private System.Collections.Hashtable CorrToCountPeople;
		
		// Столбцы (тип ASP столбца в reportGrid'e)
		private System.Collections.Hashtable colsASPtype;

		// Вся информация о каждом районе, которая лежит четко в своих ячейках (справочники и т.д.)
		private System.Data.DataTable gridData;
		// Используется для получения ОКАТО (в данном случае) для просмотра CountPeople
		private System.Data.DataTable sprOKATO;
		
		// Главное изображение на которое смотрим
		private Bitmap MapImage;

		/// <summary>
		/// Creates every lookup empty before any loading, so the Hashtable getters never return
		/// null. When MapShow is off, no rows or image are loaded and MapImage stays unset.
		/// </summary>
		public Maps(string objCode)
		{
			// Настройки карты берутся из свойств объекта objCode:
			// поле которое будет определять цвет, имя хранимой процедуры, закрывающий код.
			MapDictionary = SqlCommon.GetUserObjectPropertyValue(objCode, "DICTIONARY");
			FieldColor = SqlCommon.GetUserObjectPropertyValue(objCode, "FIELD_DATA").ToString();
			MapInfoProc = SqlCommon.GetUserObjectPropertyValue(objCode, "SELECT_RECORDS_METHOD_SQL").ToString();
			MapInfoProcSvod = "RO_WEB_GET_MAP_INFO";
			CloseCode = SqlCommon.GetUserObjectPropertyValue(objCode, "CLOSE_CODE").ToString();
			// эти настройки не меняются в течение всего времени пока мы живем - т.е. до нового запуска карты

			colsToShow = new Hashtable();
			CorrToDBName = new Hashtable();
			ColorToCorr = new Hashtable();
			ColorToSvodCorr = new Hashtable();
			ColorToNameCorr = new Hashtable();
			colsASPtype = new Hashtable();
			CorrToCountPeople = new Hashtable();
			gridData = new DataTable();

			if (Base.Vars.MapShow)
			{
				PrepareData();
				FillPixels();
			}
		}

		#region Hashtables

		// Содержит столбцы, которые будут отображены в окне маленькой информации.
		// Формат такой: TRACK_NAME(имя в базе) -> F_1(имя в reportGrid)
		public Hashtable GetShowingColumns
		{
			get { return colsToShow; }
		}

		// Корреспонденции, которые надо брать из БД (цвет -> корреспонденция)
		public Hashtable GetColorToCorr
		{
			get { return ColorToCorr; }
		}

		// Типы ASP столбцов (имя столбца -> тип) - для дальнейшего форматирования
		public Hashtable GetASPtype
		{
			get { return colsASPtype; }
		}

		// Имена корреспонденций (цвет -> имя корреспонденций)
		public Hashtable GetCorrNames
		{
			get { return ColorToNameCorr; }
		}

		// Вернуть gridData
		public DataTable GetGridData
		{
			get { return gridData;}
		}

		#endregion

		/// <summary>
		/// Width and Height read the bitmap, so they work only after FillPixels has run in the
		/// constructor.
		/// </summary>
		public int Width
		{
			get { return MapImage.Width; }
		}

		public int Height
		{
			get { return MapImage.Height; }
		}

		/// <summary>
		/// Returns -1 for a point outside the bitmap. Otherwise it packs the color into 0xRRGGBB
		/// and ignores alpha: R=1, G=2, B=3 gives 65536 + 512 + 3 = 66051.
		/// </summary>
		public int GetPixel(int X, int Y)
		{
			if (X < 0 || Y < 0 || X >= MapImage.Width || Y >= MapImage.Height)
				return -1;
						
			Color color = MapImage.GetPixel(X, Y);
			return (color.R << 16) + (color.G << 8) + color.B;
		}
		
		// Получить население по коду района код которого определен словесной корреспонденций

		private string GetCountPeople(int corr) {

			// Takes the first row whose ate column equals corr and formats its SUMMA with
			// space-separated groups. The unused # places leave leading spaces that Trim removes,
			// so 1234567 becomes "1 234 567".
			if (sprOKATO != null) {
				DataRow[] rows = sprOKATO.Select(string.Format("ate={0}", corr.ToString()));
				
				if ( rows.Length>0 && rows[0]["SUMMA"] != null)
				{
					string format = "{0:### ### ### ### ### ### ###}";
					return string.Format(format, Convert.ToInt32(rows[0]["SUMMA"])).Trim();
				}
					
			}
			// Returns an empty string when there is no OKATO table or no matching row, so the
			// population cell is left blank.
			return "";
		}
		
		// Загрузить изображение карты
		private void FillPixels()
		{
			// в кеше может лежать Bitmap
			if (Base.Trash["BMP_MAP"] is Bitmap)
			{
				MapImage = Base.Trash["BMP_MAP"] as Bitmap;
				return;
			}

			// The first load reads the file at BaseDir plus serverMapPath and caches the Bitmap in
			// Base.Trash["BMP_MAP"]. Later Maps instances reuse that Bitmap without touching the
			// file.
			MapImage = (Bitmap)Image.FromFile(Base.Vars.BaseDir + Base.Vars.serverMapPath);
			
			Base.Trash["BMP_MAP"] = MapImage;
		}

		/// <summary>
		/// Formats with space-separated thousands, a comma as the decimal mark, exactly len
		/// decimals and a "- " sign prefix. When len is outside 1..12, it returns the plain
		/// ToString. Under a culture whose decimal separator is a dot, 1234.5 with len 2 formats as
		/// "1 234.5", becomes "1 234,5" and is padded to "1 234,50".
		/// </summary>
		private string Format(decimal nValue, int len)
		{
			string fmtptr = nValue<0 ? "- " : "";
			nValue = (nValue < 0) ? (-1)*nValue : nValue;
			
			if (len > 12 || len < 1) 
				return fmtptr + nValue.ToString();
			
			string format = "{0:### ### ### ### ### ### ###." + "############".Substring(0, len) + "}";
			
			string returnValue = string.Format(format, nValue).Trim();
			returnValue = returnValue.Replace(".", ",");
			// The integer # places print nothing for values below 1, so a zero is added in front:
			// 0.5 gives ".5", which becomes ",5", then "0,5", then "0,50".
			returnValue = (nValue<1)? "0" + returnValue : returnValue;

			if (returnValue == "")
				return fmtptr + "0," + "000000000000".Substring(0, len);
			
			if (returnValue.IndexOf(',') != -1)
			{
				if (returnValue.Split(',')[1].Length > 12) 
					return fmtptr + returnValue;
				else 
					return 	fmtptr + returnValue + "000000000000".Substring(0, len - returnValue.Split(',')[1].Length);			
			} 
			else 
				return 	fmtptr + returnValue + "," + "000000000000".Substring(0, len);
		}

		// Экранировать значение для подстановки в строковый литерал SQL
		private static string QuoteSql(object value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal. A null
			// value becomes an empty string.
			return value == null ? "" : value.ToString().Replace("'", "''");
		}

		// Получить HTML таблицу с информацией
		private string GetInfoFromDS(DataSet ds, int corr)
		{
			if (ds == null) return "Нет информации (null).";
			if (ds.Tables == null) return "Нет информации (null).";
			if (ds.Tables[0] == null) return "Нет информации (null).";
			
			// Row colors are indexed by the row's COLOR value. Null values and values of 5 or more
			// fall back to index 0, which is white. Index 4 colors the title and column header
			// rows.
			string[] bgColor=new string[]
			{
				"#FFFFFF","#CCFFCC","#FFFF99","#FFCC99","#CCFFFF"
			};
			
			// Reorders endDate from YYYYMMDD to DD.MM.YYYY. A value shorter than 8 characters
			// makes Substring throw.
			string DATE = endDate.Substring(6, 2) + "." + endDate.Substring(4, 2) + "." + endDate.Substring(0, 4);
		
			string sTextLeft = "<font style='FONT-SIZE:11px;COLOR:#000000;FONT-FAMILY:Tahoma'>";
			string sText = "<font style='FONT-SIZE:12px;COLOR:#000000;FONT-FAMILY:Tahoma'>";
			string text = 
				"<table border='0' bgColor='0' cellSpacing='1' cellPadding='1' width=650>";
			text += "<tr bgColor='" + bgColor[4] + "'><td colspan='2' align='center'>" + sText + nameCorr + "</td>";
			text += "<td align='right'>" + sText + "Дата :</td>" + 
					"<td align='center' colspan='2'>" + sText + DATE + "</td></tr>";
			text += "<tr bgColor='" + bgColor[4] + "'>";
			text += "<td align='left' colspan='3'>" + sText + "Население</td>" +
					"<td align='center' colspan='2'>" + sText + GetCountPeople(corr) + "</td>";
			
			text += "</tr>";
			text += "<tr bgColor='" + bgColor[4] + "'>";
			text += "<td width=250 align='center'>" + sText + "НАИМЕНОВАНИЕ</td>";
			text += "<td width=150  align='center'>" + sText + "ПЛАН, (руб.)</td>";
			text += "<td width=150  align='center'>" + sText + "ИСПОЛНЕНО, (руб.)</td>";
			text += "<td width=50  align='center'>" + sText + "% исполнения</td>";
			text += "<td width=50  align='center'>" + sText + "Дата</td>";
			text += "</tr>";
				
			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
			{
				DataRow row = ds.Tables[0].Rows[i];
					
				int color = 0;
				if (row["COLOR"] != null && row["COLOR"] != System.DBNull.Value && ((int)row["COLOR"] < 5))
					color = (int)row["COLOR"];
					
				string name = row["NAME"].ToString();
				string nextName = "";
				
				if (i < ds.Tables[0].Rows.Count - 1)
					nextName = ds.Tables[0].Rows[i+1]["NAME"].ToString();
				
				// PLAN and ISP are shown with two decimals and PROC with one, so a PROC of 87.5
				// shows as "87,5". A null or DBNull value leaves its cell empty.
				string plan = "";
				if (row["PLAN"] != null && row["PLAN"] != System.DBNull.Value) 
				{
					decimal planDecimal = Convert.ToDecimal(row["PLAN"]);
					plan = Format(planDecimal, 2);
				}
				
				string exec = "";
				if (row["ISP"] != null && row["ISP"] != System.DBNull.Value) 
				{
					decimal execDecimal = Convert.ToDecimal(row["ISP"]);
					exec = Format(execDecimal, 2);
				}
				
				string proc = "";
				if (row["PROC"] != null && row["PROC"] != System.DBNull.Value) 
				{
					decimal procDecimal = Convert.ToDecimal(row["PROC"]);
					proc = Format(procDecimal, 1);
				}
				
				string date = "";
				// Only the first 10 characters of DATE's string form are shown, and only when that
				// string is longer than 9 characters.
				if (row["DATE"] != null && row["DATE"] != System.DBNull.Value 
					&& (row["DATE"].ToString().Length > 9))
					date = row["DATE"].ToString().Substring(0, 10); 
				
				// Печать заголовка
				if (name.TrimStart(' ') == name && nextName.TrimStart(' ') != nextName)
				{
					text += "<tr bgColor='" + bgColor[color] + "'>";
					text += "<td align='left' colspan='5'>" + sTextLeft + ds.Tables[0].Rows[i]["NAME"] + "</td>";
					text += "</tr>";
					continue;
				}
			
				text += "<tr bgColor='" + bgColor[color] + "'>";
				text += "<td align='left'>" + sTextLeft + name + "</td>";
				text += "<td align='right'>" + sTextLeft + plan + "</td>";
				text += "<td align='right'>" + sTextLeft + exec + "</td>";
				text += "<td align='center'>" + sTextLeft + proc + "</td>";
				text += "<td align='center'>" + sTextLeft + date + "</td>";
				text += "</tr>";					
			}
				
            text += "</table>";

			return text;
		}

        public string ConnectionString(int color, bool svod)
        {
            // The color argument does not affect the result. svod true gives null.
            if (!svod) return Base.Vars.ConnectionString;
            else return null;
        }

		private void PrepareData()
		{
			// The whole armColorCorr table is kept as gridData. Only COLOR and CORR are checked,
			// so SvodCorr, NOTE and BASE must also exist in each row.
			gridData = SqlCommon.ExecuteDataTable("select * from armColorCorr");
			foreach (DataRow row in gridData.Rows)
			{
				if (row.Table.Columns.Contains("COLOR") &&
					row.Table.Columns.Contains("CORR") &&
					row.Table.Columns.Contains("CORR"))
				{
					// For a repeated COLOR or CORR value, the first row wins and later duplicates
					// are skipped.
					if (!ColorToCorr.ContainsKey(row["COLOR"].ToString()))
						ColorToCorr.Add(row["COLOR"].ToString(), row["CORR"].ToString());
					if (!ColorToSvodCorr.ContainsKey(row["COLOR"].ToString()))
						ColorToSvodCorr.Add(row["COLOR"].ToString(), row["SvodCorr"].ToString());
					if (!ColorToNameCorr.ContainsKey(row["COLOR"].ToString()))
						ColorToNameCorr.Add(row["COLOR"].ToString(), row["NOTE"].ToString());
					if (!CorrToDBName.ContainsKey(row["CORR"].ToString()))
						CorrToDBName.Add(row["CORR"].ToString(), row["BASE"].ToString());
				}
			}
		}

		// mode - 1 - Возвращается информация о консолидированном бюджете,
		// mode - 0 - местном бюджете(не консолид)
		public string GetInfo(int corr, int mode, int color)
		{
			try
			{
				// When the color has a non-empty SvodCorr, corr and mode are ignored. The
				// consolidated procedure runs on the svod connection with the user's begin and end
				// dates, and the result is the first column of each row, trimmed, each followed by
				// "|": rows "A" and "B" give "A|B|". An unknown color makes the indexer return
				// null, so the code falls through to the report query.
				if (ColorToSvodCorr.Count > 0 && !string.IsNullOrEmpty(ColorToSvodCorr[color.ToString()] as string))
				{
					// svod
					string sql = String.Format("RO_WEB_GET_MAP_INFO @varKSiLinkTree={0}, @varKSdBegindate='{1}', @varKSdEndDate='{2}'",
						ColorToSvodCorr[color.ToString()],
						QuoteSql(UserSqlDates.Instance.Begin),
						QuoteSql(UserSqlDates.Instance.End));
					DataSet ds = SqlCommon.ExecuteDataSet(Base.Vars.SvodConnectionString, sql);

					int count = ds.Tables[0].Rows.Count;
					string res = "";
					for (int i = 0; i < count; ++i)
						res += ds.Tables[0].Rows[i].ItemArray.GetValue(0).ToString().Trim() + "|";
					return res;
				}

				string connectionString = ConnectionString(color, false);

				string mapReportGridProc;					
				// Mode 1 passes @mode=1 and uses a fixed consolidated title. Any other mode omits
				// @mode and takes the title from ColorToNameCorr, which throws for a color that
				// has no entry.
				if (mode == 1)
				{
                    mapReportGridProc = String.Format("VJ_REPORT_DRAMEVIA @corr={0},@date='{1}',@mode={2}", corr, QuoteSql(endDate), 1);
					nameCorr="Консолидированный бюджет";
				}
				else
				{
                    mapReportGridProc = String.Format("VJ_REPORT_DRAMEVIA @corr={0},@date='{1}'", corr, QuoteSql(endDate));
					nameCorr = ColorToNameCorr[color.ToString()].ToString();
				}
				
				return GetInfoFromDS(SqlCommon.ExecuteDataSet(connectionString, mapReportGridProc), corr);
			}
			catch (Exception e)
			{
				// Appends a region-specific message to HelpLink before rethrowing, so callers can
				// show it with the error.
				e.HelpLink += "<br>Ошибка при получении информации о районе";
				throw e;
			}
			
			
		}

        /// <summary>
        /// With color -1, basePath is a full file path that is copied, with overwrite, into
        /// ReportFromMap. Any other color treats basePath as a file name under the ADE save folder.
        /// Both branches return the virtual path on success. A missing file, a bad setting or a
        /// copy error is logged, and the result is "".
        /// </summary>
        public string GetPathReport(string basePath, int color)
        {
            string path = "";
            System.IO.FileInfo file = new System.IO.FileInfo(basePath);
            if (color == -1)
                try
                {
                    if (file.Exists)
                    {
                        file.CopyTo(PathProvider.MapCommonPhisical("ReportFromMap") + "\\" + file.Name, true);
                        path = PathProvider.MapCommonVirtual("ReportFromMap") + "/" + file.Name;
                    } else
                        Logger.Error(string.Format("Файл {0} отсутствует.",  basePath));
                }
                catch (Exception e)
                {
                    path = "";
                    Logger.Error(string.Format("Ошибка копирования файла. Исходный путь:{0}. Результирующая папка:{1}",
                        file.FullName, PathProvider.MapCommonPhisical("ReportFromMap") + "\\" + file.Name), e);
                }
            else
            {
                string AdePath = SqlCommon.GetScalar("select dbo.get_val('NASTR_ADE_POSTPROCESS','CHAR_VALUE',0)");
                // The setting must contain the ade_save_prort( directive. The root folder is the
                // text between its first and last single quote. With no such pair, End is not
                // greater than Start and only a debug line is logged.
                if (AdePath != null && AdePath.IndexOf("ade_save_prort(") >= 0)
                { //строка не пуста и есть директива сохранения отчетов
                    Logger.Debug("Получение пути.Настройка=" + AdePath);
                    int Start = AdePath.IndexOf('\'') + 1;
                    int End = AdePath.LastIndexOf('\'');
                    if (End > Start)
                    {
                        string todayPath = AdePath.Substring(Start, End - Start).Trim('\\');
                        Logger.Debug("Получение пути.Путь начальный=" + todayPath);
                        // The first folder tried is root\color\ followed by the YMD form of the
                        // day before UserSqlDates' current date. For root R and color 5, that is
                        // R\5\ plus the previous day.
                        todayPath += "\\" + color + "\\" +
                            CustomDateTime.ConvertToYMD(Convert.ToDateTime(CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD)).AddDays(-1)) + "\\";
                        Logger.Debug("Получение пути.Путь полный=" + todayPath);

                        string fileName = basePath;
                        path = todayPath + fileName;
                        Logger.Debug("Получение пути.Путь к файлу=" + path);
                        file = new System.IO.FileInfo(path);
                        if (!file.Exists)
                        {
                            Logger.Debug("Получение пути.Файл по пути: " + path + "отсутствует.Ищем в предыдущих папках");
                            // Falls back to the subfolders of root\color that hold the file. It
                            // picks the name that is greatest by string comparison but not after
                            // the previous day's name, so folder names must sort as dates. It
                            // returns "" when the folder or such a subfolder is absent.
                            System.IO.DirectoryInfo diCorr = new System.IO.DirectoryInfo(AdePath.Substring(Start, End - Start).Trim('\\') + "\\" + color);
                            if (diCorr.Exists)
                            {
                                System.IO.DirectoryInfo[] correspondencePoses = diCorr.GetDirectories();
                                string correspondenceMax = "";
                                foreach (System.IO.DirectoryInfo cp in correspondencePoses)
                                    // поиск папки с максимальной датой, не позже предыдущего дня, в которой есть файл
                                {
                                    file = new System.IO.FileInfo(cp.FullName + "\\" + fileName);
                                    if (file.Exists && String.Compare(cp.Name, correspondenceMax) > 0 &&
                                        String.Compare(cp.Name, CustomDateTime.ConvertToYMD(Convert.ToDateTime(CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD)).AddDays(-1))) <= 0)
                                        correspondenceMax = cp.Name;
                                }
                                if (correspondenceMax != "")
                                {
                                    todayPath = AdePath.Substring(Start, End - Start).Trim('\\') + "\\" + color + "\\" + correspondenceMax + "\\";
                                    path = todayPath + fileName;
                                    file = new System.IO.FileInfo(path);
                                } else
                                    return "";
                            } else
                                return "";
                        }
                        try
                        {
                            // Overwrites any earlier copy with the same name in ReportFromMap, so
                            // the returned link always serves the most recently copied report.
                            file.CopyTo(PathProvider.MapCommonPhisical("ReportFromMap") + "\\" + fileName, true);
                            path = PathProvider.MapCommonVirtual("ReportFromMap") + "/" + fileName;
                        }
                        catch (Exception e)
                        {
                            path = "";
                            Logger.Error(string.Format("Ошибка копирования отчета ADE. Исходный путь:{0}. Результирующая папка:{1}",
                                file.FullName, PathProvider.MapPhisical("ReportFromMap") + "\\" + fileName), e);
                        }
                    }
                    else
                        Logger.Debug("Получение пути.Некорректное значение настройки.Позиция1 = " + Start + ".Позиция2 = " + End);
                }
                else
                    Logger.Debug("Получение пути.Некорректное значение настройки.Настройка=" + (AdePath == null ? "null" : AdePath));
            }
            return path;
        }
    }
}
