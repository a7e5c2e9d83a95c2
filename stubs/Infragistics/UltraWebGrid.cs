// Замена коммерческого Infragistics UltraWebGrid (в NuGet его нет): связывается с DataSource,
// вызывает InitializeRow для каждой строки и выводит видимые столбцы простой таблицей.
// Пресеты и настройки поведения принимаются и ни на что не влияют.
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebGrid
{
    public enum BrowserLevel { Auto, UpLevel, DownLevel, Xml }
    public enum AllowColumnMoving { NotSet, None, OnClient, OnServer }
    public enum AllowSizing { NotSet, Fixed, Free }
    public enum TableLayout { NotSet, Auto, Fixed }
    public enum AllowUpdate { NotSet, Yes, No, RowTemplateOnly }
    public enum AllowDelete { NotSet, Yes, No }
    public enum AllowAddNew { NotSet, Yes, No }
    public enum RowSelectors { NotSet, Yes, No }
    public enum LoadOnDemand { NotSet, Automatic, Manual, Xml }

    public class UltraGridEventArgs : EventArgs { }
    public class RowEventArgs : EventArgs
    {
        private readonly UltraGridRow row;
        public RowEventArgs(UltraGridRow row) { this.row = row; }
        public UltraGridRow Row { get { return row; } }
    }
    public delegate void InitializeRowEventHandler(object sender, RowEventArgs e);
    public delegate void InitializeDataSourceEventHandler(object sender, UltraGridEventArgs e);

    public class UltraGridCell { public object Value; }
    public class UltraGridRow
    {
        private readonly List<UltraGridCell> cells = new List<UltraGridCell>();
        public List<UltraGridCell> Cells { get { return cells; } }
    }
    public class UltraGridColumn
    {
        private readonly TableItemStyle cellStyle = new TableItemStyle();
        public string Key;
        internal string Caption;
        public bool Hidden;
        public Unit Width;
        public TableItemStyle CellStyle { get { return cellStyle; } }
    }

    public class GroupByBoxSettings { public bool Hidden; }
    public class PagerSettings { public int PageSize; }
    public class DisplayLayoutSettings
    {
        public AllowColumnMoving AllowColumnMovingDefault;
        public AllowSizing AllowColSizingDefault;
        public TableLayout TableLayout;
        public AllowUpdate AllowUpdateDefault;
        public AllowDelete AllowDeleteDefault;
        public AllowAddNew AllowAddNewDefault;
        public GroupByBoxSettings GroupByBox = new GroupByBoxSettings();
        public Unit ColWidthDefault;
        public TableItemStyle HeaderStyleDefault = new TableItemStyle();
        public RowSelectors RowSelectorsDefault;
        public LoadOnDemand LoadOnDemand;
        public PagerSettings Pager = new PagerSettings();
        public int RowsRange;
    }

    public class UltraWebGrid : WebControl
    {
        private readonly List<UltraGridColumn> columns = new List<UltraGridColumn>();
        private readonly List<UltraGridRow> rows = new List<UltraGridRow>();
        public DisplayLayoutSettings DisplayLayout = new DisplayLayoutSettings();
        public BrowserLevel Browser;
        public object DataSource;
        public event InitializeRowEventHandler InitializeRow;
        public event InitializeDataSourceEventHandler InitializeDataSource;

        public UltraWebGrid() : base(HtmlTextWriterTag.Table) { }
        public UltraWebGrid(string id) : this() { ID = id; }

        public List<UltraGridColumn> Columns { get { return columns; } }
        public List<UltraGridRow> Rows { get { return rows; } }

        public void LoadPreset(string path, bool all) { }

        public override void DataBind()
        {
            base.DataBind();
            if (InitializeDataSource != null)
                InitializeDataSource(this, new UltraGridEventArgs());
            // Only a DataSet, whose first table is used, or a DataTable is bound. The real grid
            // also accepts other list sources, and those fail the cast here.
            DataTable table = DataSource is DataSet ? ((DataSet)DataSource).Tables[0] : (DataTable)DataSource;
            columns.Clear();
            rows.Clear();
            foreach (DataColumn c in table.Columns)
            {
                UltraGridColumn col = new UltraGridColumn();
                col.Key = c.ColumnName;
                col.Caption = c.Caption;
                columns.Add(col);
            }
            foreach (DataRow r in table.Rows)
            {
                UltraGridRow row = new UltraGridRow();
                foreach (object v in r.ItemArray)
                {
                    UltraGridCell cell = new UltraGridCell();
                    cell.Value = v;
                    row.Cells.Add(cell);
                }
                rows.Add(row);
                if (InitializeRow != null)
                    InitializeRow(this, new RowEventArgs(row));
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<tr>");
            foreach (UltraGridColumn c in columns)
                if (!c.Hidden)
                    writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(c.Caption));
            writer.Write("</tr>");
            foreach (UltraGridRow r in rows)
            {
                writer.Write("<tr>");
                for (int i = 0; i < columns.Count; i++)
                    if (!columns[i].Hidden)
                        writer.Write("<td{0}>{1}</td>", columns[i].CellStyle.HorizontalAlign == HorizontalAlign.NotSet ? "" : " align='" + columns[i].CellStyle.HorizontalAlign.ToString().ToLower() + "'",
                            HttpUtility.HtmlEncode(Convert.ToString(r.Cells[i].Value)));
                writer.Write("</tr>");
            }
        }
    }
}
