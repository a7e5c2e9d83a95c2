/*
 * Draws a bar chart for the Maps object held in WBCache under Map, wrapped in a MapsPlan of kind
 * DOHOD when tip is 0 and RASHOD otherwise. Page_Load prepares the image folder, binds the chart
 * to the plan's source data and then calls InitializeGraph, which relies on the mapplan field set
 * just before. InitializeGraph sizes the chart to the item count, labels and colours each item's
 * bars, and hands the Y axis labels to MyLabelRenderer. When the cache holds no Maps, nothing is
 * bound and the chart keeps its markup state.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

using Infragistics.UltraChart.Resources;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;

namespace Allabex.Web.ArmRuk
{
    public class FormMapPlanChart : System.Web.UI.Page
    {
        private MapsPlan mapplan = null;
        protected HtmlForm Form1;
        protected Infragistics.WebUI.UltraWebChart.UltraChart exGraph;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // The tip parameter is required; without it this line throws before any other work.
            string tip = Request["tip"].ToString();
            Maps maps = WBCache.Get("Map") as Maps;
            if (maps != null)
            {
                // Surrounding spaces are ignored, so " 0 " selects DOHOD; every other value,
                // including an empty one, selects RASHOD.
                if (tip.Trim() == "0")
                {
                    mapplan = new MapsPlan(maps, MapsPlan.TIP.DOHOD);
                }
                else
                {
                    mapplan = new MapsPlan(maps, MapsPlan.TIP.RASHOD);
                }
                // The folder is created on disk under Base.Vars.TempPath, while the chart's image
                // settings below use the relative TEMP\MAPCHART path.
                string DirForMapGraph = String.Format("{0}\\MAPCHART", Base.Vars.TempPath);
                if (!Directory.Exists(DirForMapGraph))
                {
                    Directory.CreateDirectory(DirForMapGraph);
                }
                string path = String.Format("{0}\\MAPCHART", "TEMP");
                // The file name carries the chart component's #SEQNUM(100) token instead of a
                // fixed name.
                exGraph.DeploymentScenario.ImageURL = path + "/Chart_#SEQNUM(100).png";
                exGraph.DeploymentScenario.FilePath = path;
                exGraph.ChartImagesPath = path;

                exGraph.DataSource = mapplan.GetSourceGraph;
                exGraph.JavaScriptFileName = "ks_scripts/ig_webchart.js";
                exGraph.DataBind();
                // Runs after DataBind. The chart texts and overrides it adds are addressed by the
                // row and column of the bound data.
                InitializeGraph();
            }
        }
        private void InitializeGraph()
        {
            exGraph.TitleTop.Text = mapplan.GetTitle;
            // Height grows by 70 per item plus 100, so 3 items give 310.
            exGraph.Height = mapplan.GetCountRaions*70+100;
            // For each item row, adds a right-aligned text at column 2 showing the name with its
            // GetProc value in brackets. It also adds an override that paints column 0 of that row
            // in the item's own colour.
            for (int i = 0; i < mapplan.GetCountRaions; i++)
            {
                ChartTextAppearance cta = new ChartTextAppearance();
                cta.Row = i;
                cta.Column = 2;
                cta.FontColor = System.Drawing.Color.Black;
                cta.Visible = true;
                cta.ChartTextFont = new System.Drawing.Font("Arial", 10);
                cta.PositionFromRadius = 0;
                cta.HorizontalAlign = System.Drawing.StringAlignment.Far;
                cta.VerticalAlign = System.Drawing.StringAlignment.Near;
                cta.ItemFormatString = String.Format("{0}  [{1}]",mapplan.GetNameRaion(i) , mapplan.GetProc(i));
                exGraph.BarChart.ChartText.Add(cta);
                Infragistics.UltraChart.Resources.Appearance.Override ov = new Infragistics.UltraChart.Resources.Appearance.Override();
                ov.Column = 0;
                ov.Row = i;
                ov.PE = new Infragistics.UltraChart.Resources.Appearance.PaintElement(mapplan.GetColor(i));
                exGraph.Override.Add(ov);
            }
            // Columns 1 and 2 get fixed fills through overrides whose Row is -2 instead of a
            // single row index.
            Infragistics.UltraChart.Resources.Appearance.Override ov2 = new Infragistics.UltraChart.Resources.Appearance.Override();
            ov2.Column = 1;
            ov2.Row = -2;
            ov2.PE = new Infragistics.UltraChart.Resources.Appearance.PaintElement(System.Drawing.Color.FromArgb(0, 255, 0));
            exGraph.Override.Add(ov2);
            exGraph.InvalidateLayers();

            Infragistics.UltraChart.Resources.Appearance.Override ov3 = new Infragistics.UltraChart.Resources.Appearance.Override();
            ov3.Column = 2;
            ov3.Row = -2;
            ov3.PE = new Infragistics.UltraChart.Resources.Appearance.PaintElement(System.Drawing.Color.FromArgb(0xffefdf));
            exGraph.Override.Add(ov3);
            exGraph.InvalidateLayers();
            // The Y axis label format is the LABEL key, which LabelHash maps to MyLabelRenderer.
            exGraph.Axis.Y.Labels.ItemFormatString = "<LABEL>";
            System.Collections.Hashtable hashTable = new System.Collections.Hashtable();
            hashTable.Add("LABEL", new MyLabelRenderer());
            exGraph.LabelHash = hashTable;
        }
        /// <summary>
        /// Raises <see cref="System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <remarks>Required for designer support</remarks>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
    /// <summary>
    /// Supplies Y axis label text from the DATA_COLUMN entry in the context the chart passes in.
    /// </summary>
    public class MyLabelRenderer : Infragistics.UltraChart.Resources.IRenderLabel
    {

        /// <summary>
        /// Returns the planned label for data column 1, the executed label for column 0 and an
        /// empty string for any other column. A missing DATA_COLUMN entry makes ToString throw.
        /// </summary>
        public string ToString(System.Collections.Hashtable context)
        {
            if (context["DATA_COLUMN"].ToString() == "1")
                return "Запланировано";
            else if (context["DATA_COLUMN"].ToString() == "0")
                return "Исполнено";
            return "";
        }

    }
}
