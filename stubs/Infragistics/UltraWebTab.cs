// Замена коммерческого Infragistics UltraWebTab (в NuGet его нет): вкладки из разметки, каждая со своей
// панелью содержимого; выводятся заголовки вкладок и панели одна под другой.
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebTab
{
    public class Tab
    {
        private readonly Panel contentPane = new Panel();
        public string Text { get; set; }
        public Panel ContentPane { get { return contentPane; } }
    }

    public class TabsCollection : List<Tab>
    {
        public Tab GetTab(int index) { return this[index]; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class UltraWebTab : WebControl, INamingContainer
    {
        private readonly TabsCollection tabs = new TabsCollection();
        /// <summary>
        /// The real control loads tab images and its client script from these paths. Here they are
        /// stored and never read.
        /// </summary>
        public string ImageDirectory, JavaScriptFileName, JavaScriptFileNameCommon;

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TabsCollection Tabs { get { return tabs; } }

        public UltraWebTab() : base(HtmlTextWriterTag.Div) { }

        protected override void CreateChildControls()
        {
            foreach (Tab t in tabs)
                Controls.Add(t.ContentPane);
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                writer.Write("<div class='tab'><h3 class='tab-title'>{0}</h3>", HttpUtility.HtmlEncode(tabs[i].Text));
                tabs[i].ContentPane.RenderControl(writer);
                writer.Write("</div>");
            }
        }
    }
}
