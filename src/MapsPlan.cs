/*
 * Builds the plan-versus-execution figures for one chart, either income (TIP.DOHOD) or expense,
 * with one entry per correspondent in a Maps grid. The constructor first runs InitialAllInfo,
 * which calls VJ_REPORT_SAHALIN once per grid row and keeps each result table in allInfo. It then
 * runs InitialGraphInfo, which reduces each of those tables to one row of tableInfo. The public
 * getters read tableInfo, corrNames and corrProc by the same index, so index i means the i-th
 * correspondent whose query succeeded. GetColor maps each execution ratio onto an eleven-step
 * palette that runs from red to green.
 */
namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Data;
    using System.Collections;
    using System.Drawing;

    /// <summary>
    /// Lets the whole object, including its DataSet and DataTable, be serialized by the .NET
    /// serializers.
    /// </summary>
    [Serializable]
    public class MapsPlan
    {
        private ArrayList corrNames = null;
        private ArrayList corrProc = null;
        private DataSet allInfo = null;
        /// <summary>
        /// Incremented once per loaded table in InitialGraphInfo, so it counts the correspondents
        /// whose data arrived, not the grid rows.
        /// </summary>
        private int countRaions = 0;
        public int GetCountRaions
        {
            get { return countRaions; }
        }
        private DataTable tableInfo = null;
        /// <summary>
        /// Eleven colors from red to green; GetColor uses index floor(10 * ISP / PLAN) clamped to
        /// 0..10, so each step covers a tenth of the plan.
        /// </summary>
        private Color[] color = new Color[] {
            Color.FromArgb(255, 0, 0), Color.FromArgb(255, 64, 0), Color.FromArgb(255, 128, 0), Color.FromArgb(255, 160, 0), 
            Color.FromArgb(255, 192, 0), Color.FromArgb(255, 224, 0), Color.FromArgb(255, 255, 0), Color.FromArgb(224, 255, 0), 
            Color.FromArgb(192, 255, 0), Color.FromArgb(128, 255, 0), Color.FromArgb(64, 255, 0)};
        public enum TIP { DOHOD = 0, RASHOD = 1 }
        /// <summary>
        /// Row of each correspondent's result table to read: 0 for income, 1 for expense.
        /// </summary>
        private int idxGraph = 0;
        private string title = "";
        public string GetTitle
        {
            get { return title; }
        }
        /// <summary>
        /// Таблицу для диагностики
        /// </summary>
        public DataTable GetSourceGraph
        {
            get { return tableInfo; }
        }
        /// <summary>
        /// Имя корреспондента
        /// </summary>
        /// <param name="idxRow">№ корреспондента</param>
        /// <returns>имя корреспондента(пустая строка, если такого корреспондента нет в сетке)</returns>
        public string GetNameRaion(int idxRow)
        {
            // Valid indexes are 0..Rows.Count-1; corrNames grows in step with the tables that feed
            // tableInfo, so the same index names the same correspondent.
            if (idxRow < 0 || idxRow > tableInfo.Rows.Count - 1)
                return "";
            return corrNames[idxRow].ToString();
        }
        /// <summary>
        /// Конструктор для инициализации
        /// </summary>
        public MapsPlan(Maps map, TIP tip)
        {
            if (tip == TIP.DOHOD)
            {
                idxGraph = 0;
                title = "Исполнение плана по доходам.";
            }
            else
            {
                idxGraph = 1;
                title = "Исполнение плана по расходам.";
            }
            countRaions = 0;
            corrProc = new ArrayList();
            corrNames = new ArrayList();
            tableInfo = new DataTable();
            // InitialGraphInfo reads allInfo, so InitialAllInfo must run first.
            InitialAllInfo(map);
            InitialGraphInfo(tip);
        }
        /// <summary>
        /// Инициализация исходного временного контейнера
        /// </summary>
        private void InitialAllInfo(Maps map)
        {
            allInfo = new DataSet();
            foreach (DataRow r in map.GetGridData.Rows)
            {
                int mode = 0;
                // Only the exact color text 10127753 switches the procedure to mode 1; every other
                // row uses mode 0.
                if (r["color"].ToString() == "10127753") mode = 1;
                string query = string.Format("exec VJ_REPORT_SAHALIN @cColor={0},@date='{1}',@mode={2};", r["color"], map.endDate, mode);
                try
                {
                    DataSet ds = SqlCommon.ExecuteDataSet(map.ConnectionString(Convert.ToInt32(r["color"]), false), query);
                    ds.Tables[0].TableName = r["note"].ToString();
                    corrNames.Add(r["note"].ToString());
                    // Copy detaches the table from ds, because a DataTable that already belongs to
                    // one DataSet cannot be added to another.
                    allInfo.Tables.Add(ds.Tables[0].Copy());
                }
                catch (Exception er)
                {
                    // A failing correspondent is logged and skipped, with neither a name nor a
                    // table, so later correspondents move down one index instead of leaving a gap.
                    Logger.Error(string.Format("Ошибка получения таблицы по корреспонденту {0} для построения диаграммы", r["note"]), er);
                }
            }
        }
        /// <summary>
        /// Инициализация уже конечных данных
        /// </summary>
        /// <param name="tip">Тип графика РАСХОДЫ/ДОХОДЫ</param>
        private void InitialGraphInfo(TIP tip)
        {

            tableInfo.Columns.Add("ISP", typeof(decimal));
            tableInfo.Columns.Add("PLAN", typeof(decimal));
            // NAME is a numeric column that every row fills with 0.
            tableInfo.Columns.Add("NAME", typeof(decimal));
            for (int i = 0; i < allInfo.Tables.Count; i++)
            {
                countRaions++;
                DataTable t = allInfo.Tables[i];
                DataRow row = tableInfo.NewRow();
                // Each result table must have at least idxGraph + 1 rows; a NULL PLAN or ISP is
                // read as 0.
                decimal plan = t.Rows[idxGraph]["PLAN"] != DBNull.Value ? (decimal)t.Rows[idxGraph]["PLAN"] : 0;
                decimal isp = t.Rows[idxGraph]["ISP"] != DBNull.Value ? (decimal)t.Rows[idxGraph]["ISP"] : 0;
                // PROC is kept as returned; GetProc turns it into text later.
                corrProc.Add(t.Rows[idxGraph]["PROC"]);
                row["PLAN"] = plan;
                row["ISP"] = isp;
                row["NAME"] = 0;
                // Adds a new row built from the values, so row itself stays detached.
                tableInfo.Rows.Add(row.ItemArray);
            }
        }
        /// <summary>
        /// Получение цвета для диаграммы
        /// </summary>
        /// <param name="idxRow">Строка данных</param>
        /// <returns>Цвет, который нужно применить для этой строки данных</returns>
        public Color GetColor(int idxRow)
        {
            // An out-of-range index gets the first color instead of an exception.
            if (idxRow < 0 || idxRow > tableInfo.Rows.Count - 1)
                return color[0];
            DataRow row = tableInfo.Rows[idxRow];
            decimal plan = (decimal)row["PLAN"];
            decimal isp = (decimal)row["ISP"];
            // A zero plan gives no ratio and is drawn with the first (red) color.
            if (plan != 0)
            {
                // Example: PLAN 200, ISP 130 gives 1300 / 200 = 6.5, floor 6, color (255,255,0);
                // ISP above PLAN is capped at index 10 and a negative ISP at index 0.
                int idx = (int)Math.Floor((float)((isp * 10) / plan));
                idx = idx > 10 ? 10 : idx;
                idx = idx < 0 ? 0 : idx;
                return color[idx];
            }
            else
                return color[0];
        }
        /// <summary>
        /// Получение процента исполнения для диаграммы
        /// </summary>
        /// <param name="idxRow">Строка данных</param>
        /// <returns>Процент исполнения для этой строки данных</returns>
        public string GetProc(int idxRow)
        {
            if (idxRow < 0 || idxRow > tableInfo.Rows.Count - 1)
                return "0,0%";
            // Only the exact text "0" becomes "0,0%"; any other value gets a percent sign appended
            // to its ToString form.
            string str = corrProc[idxRow].ToString();
            if (str == "0") return "0,0%";
            return str + "%";
        }
    }

}
