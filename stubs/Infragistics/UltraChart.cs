// Замена коммерческого Infragistics UltraChart (в NuGet его нет). Это не построитель диаграмм:
// элемент связывается с данными и выводит их просто — заголовок, единицу и таблицу значений
// с полосками (столбцы) или ломаной (график). Настройки оформления принимаются и ни на что не влияют.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.UltraChart.Resources;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;

namespace Infragistics.UltraChart.Shared.Styles
{
    public enum ChartType { ColumnChart, BarChart, LineChart, AreaChart, PieChart, CandleChart, StackColumnChart, StackBarChart, ColumnChart3D, BarChart3D, PieChart3D, LineChart3D }
    public enum AxisItemLabelFormat { DataValue, Custom }
    public enum NullHandling { Zero, DontPlot, InterpolateSimple }
}

namespace Infragistics.UltraChart.Resources
{
    public interface IRenderLabel
    {
        string ToString(Hashtable context);
    }
}

namespace Infragistics.UltraChart.Resources.Appearance
{
    public class PaintElement
    {
        public Color Fill;
        public PaintElement(Color fill) { Fill = fill; }
    }

    /// <summary>Цвет значения: строка (-2 — все строки) и столбец данных</summary>
    public class Override
    {
        public int Row, Column;
        public PaintElement PE;
    }

    /// <summary>Подпись к значению строки и столбца данных</summary>
    public class ChartTextAppearance
    {
        public int Row, Column, PositionFromRadius;
        public Color FontColor;
        public bool Visible;
        public Font ChartTextFont;
        public StringAlignment HorizontalAlign, VerticalAlign;
        public string ItemFormatString;
    }
}

namespace Infragistics.WebUI.UltraWebChart
{
    public class UltraChart : WebControl
    {
        public class Title { public string Text = ""; }
        public class LabelsAppearance { public AxisItemLabelFormat ItemFormat; public string ItemFormatString = ""; public bool Visible = true; }
        public class AxisAppearance { public LabelsAppearance Labels = new LabelsAppearance(); public int Extent; }
        public class Axes { public AxisAppearance X = new AxisAppearance(), Y = new AxisAppearance(); }
        public class Transform3DAppearance { public int Scale; }
        public class LegendAppearance { public bool Visible = true; }
        public class ColumnChartAppearance { public NullHandling NullHandling; }
        public class BarChartAppearance { public List<ChartTextAppearance> ChartText = new List<ChartTextAppearance>(); }
        public class Deployment { public string ImageURL, FilePath; }
        public class ChartData
        {
            private readonly UltraChart owner;
            internal ChartData(UltraChart owner) { this.owner = owner; }
            public object DataSource { get { return owner.DataSource; } set { owner.DataSource = value; } }
            public void DataBind() { owner.DataBind(); }
        }

        public ChartType ChartType = ChartType.ColumnChart;
        public Axes Axis = new Axes();
        public Title TitleTop = new Title(), TitleLeft = new Title();
        public Transform3DAppearance Transform3D = new Transform3DAppearance();
        public LegendAppearance Legend = new LegendAppearance();
        public ColumnChartAppearance ColumnChart = new ColumnChartAppearance();
        public BarChartAppearance BarChart = new BarChartAppearance();
        public Deployment DeploymentScenario = new Deployment();
        public List<Override> Override = new List<Override>();
        public string ChartImagesPath, JavaScriptFileName;
        public Hashtable LabelHash;
        public object DataSource;
        private readonly ChartData data;
        private DataTable bound;

        public UltraChart() : base(HtmlTextWriterTag.Div) { data = new ChartData(this); }

        public ChartData Data { get { return data; } }

        public void InvalidateLayers() { }

        public override void DataBind()
        {
            base.DataBind();
            if (DataSource is DataSet)
                bound = ((DataSet)DataSource).Tables.Count > 0 ? ((DataSet)DataSource).Tables[0] : null;
            else if (DataSource is DataView)
                bound = ((DataView)DataSource).ToTable();
            else
                bound = DataSource as DataTable;
        }

        /// <summary>
        /// Only the format inside the first &lt;DATA_VALUE:…&gt; token is used, and any text around
        /// it is dropped, whereas the real control substitutes the token within the whole label
        /// string.
        /// </summary>
        private string FormatValue(double v)
        {
            string f = Axis.Y.Labels.ItemFormatString ?? "";
            int i = f.IndexOf("<DATA_VALUE:", StringComparison.Ordinal);
            if (i >= 0 && f.IndexOf('>', i) > i)
                return v.ToString(f.Substring(i + 12, f.IndexOf('>', i) - i - 12));
            return v.ToString("#,0.##");
        }

        private string ColorOf(int row, int column)
        {
            foreach (Override o in Override)
                if ((o.Row == row || o.Row == -2) && o.Column == column && o.PE != null)
                    return ColorTranslator.ToHtml(Color.FromArgb(255, o.PE.Fill));
            return "#4a7ebb";
        }

        // подпись столбца: рисовальщик подписей из LabelHash для формата "<ИМЯ>", иначе имя столбца
        private string Caption(DataColumn c, int column)
        {
            string key = (Axis.Y.Labels.ItemFormatString ?? "").Trim('<', '>');
            IRenderLabel renderer = LabelHash == null ? null : LabelHash[key] as IRenderLabel;
            if (renderer == null)
                return c.ColumnName;
            Hashtable context = new Hashtable();
            context["DATA_COLUMN"] = column;
            string text = renderer.ToString(context);
            return text == "" ? c.ColumnName : text;
        }

        private static bool IsNumber(DataColumn c)
        {
            return c.DataType != typeof(string) && c.DataType != typeof(DateTime) && c.DataType != typeof(bool);
        }

        /// <summary>
        /// Writes the titles and an HTML table with CSS bars, or with an SVG polyline for the two
        /// line types. The real control draws the chart as an image, so pie, area, stacked and the
        /// other chart types all come out as bars here.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<div class='chart-title'>{0}</div>", HttpUtility.HtmlEncode(TitleTop.Text));
            if (!string.IsNullOrEmpty(TitleLeft.Text))
                writer.Write("<div class='chart-unit'>{0}</div>", HttpUtility.HtmlEncode(TitleLeft.Text));
            if (bound == null)
                return;

            List<DataColumn> values = new List<DataColumn>();
            List<DataColumn> labels = new List<DataColumn>();
            foreach (DataColumn c in bound.Columns)
                (IsNumber(c) ? values : labels).Add(c);

            double max = 0;
            foreach (DataRow r in bound.Rows)
                foreach (DataColumn c in values)
                    if (r[c] != DBNull.Value)
                        max = Math.Max(max, Math.Abs(Convert.ToDouble(r[c], CultureInfo.InvariantCulture)));

            bool line = ChartType == ChartType.LineChart || ChartType == ChartType.LineChart3D;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<table class='chart-data {0}'><tr><th></th>", ChartType);
            for (int j = 0; j < values.Count; j++)
                sb.AppendFormat("<th>{0}</th>", HttpUtility.HtmlEncode(Caption(values[j], j)));
            sb.Append("</tr>");
            for (int i = 0; i < bound.Rows.Count; i++)
            {
                DataRow r = bound.Rows[i];
                List<string> label = new List<string>();
                foreach (DataColumn c in labels)
                    label.Add(r[c].ToString());
                foreach (ChartTextAppearance t in BarChart.ChartText)
                    if (t.Row == i && t.Visible)
                        label.Add(t.ItemFormatString);
                sb.AppendFormat("<tr><th>{0}</th>", HttpUtility.HtmlEncode(string.Join(" ", label.ToArray())));
                StringBuilder points = new StringBuilder();
                for (int j = 0; j < values.Count; j++)
                {
                    object v = r[values[j]];
                    if (v == DBNull.Value)
                    {
                        sb.Append("<td></td>");
                        continue;
                    }
                    double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    int h = max == 0 ? 0 : (int)(Math.Abs(d) * 100 / max);
                    points.AppendFormat(CultureInfo.InvariantCulture, "{0},{1} ", j * 20 + 10, 100 - h);
                    sb.AppendFormat("<td><span class='value'>{0}</span>", HttpUtility.HtmlEncode(FormatValue(d)));
                    if (!line)
                        sb.AppendFormat("<div class='bar' style='background:{0};width:12px;height:{1}px'></div>", ColorOf(i, j), h);
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
                if (line)
                    sb.AppendFormat("<tr><td></td><td colspan='{0}'><svg width='{1}' height='100'><polyline fill='none' stroke='#4a7ebb' points='{2}'/></svg></td></tr>",
                        values.Count, values.Count * 20 + 20, points.ToString().Trim());
            }
            sb.Append("</table>");
            writer.Write(sb.ToString());
        }
    }
}
