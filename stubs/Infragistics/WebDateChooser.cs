// Замена коммерческого Infragistics WebDateChooser (в NuGet его нет): простое поле даты в формате dd.MM.yyyy.
// Настройки внешнего вида и имена скриптов принимаются и ни на что не влияют.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebSchedule
{
    public class WebDateChooser : WebControl, IPostBackDataHandler
    {
        public class WebDateChooserEventArgs : EventArgs { }
        public delegate void ValueChangedHandler(object sender, WebDateChooserEventArgs e);

        public class CalendarPreset { public void LoadPreset(string path, bool all) { } }
        public class CalendarLayoutSettings
        {
            private CalendarPreset calendar = new CalendarPreset();
            public CalendarPreset Calendar { get { return calendar; } }
            public bool ShowYearDropDown, ShowMonthDropDown, ShowTitle;
        }
        /// <summary>
        /// The handler names are stored but never written to the page, so no client script runs.
        /// The real control wires them to its client events.
        /// </summary>
        public class ClientEvents { public string BeforeDropDown, EditKeyDown; }

        private CalendarLayoutSettings calendarLayout = new CalendarLayoutSettings();
        private ClientEvents clientSideEvents = new ClientEvents();
        public CalendarLayoutSettings CalendarLayout { get { return calendarLayout; } }
        public ClientEvents ClientSideEvents { get { return clientSideEvents; } }
        public string JavaScriptFileName, JavaScriptFileNameCommon, CalendarJavaScriptFileName, NullDateLabel;

        public event ValueChangedHandler ValueChanged;

        public WebDateChooser() : base(HtmlTextWriterTag.Input) { }

        /// <summary>Дата строкой dd.MM.yyyy</summary>
        public string Text
        {
            get { return (string)ViewState["Text"] ?? ""; }
            set { ViewState["Text"] = value; }
        }

        /// <summary>Дата (DateTime) или null, если поле пусто или дата не разбирается</summary>
        public object Value
        {
            get
            {
                DateTime d;
                if (DateTime.TryParseExact(Text, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return d;
                return null;
            }
            set
            {
                if (value is DateTime)
                    Text = ((DateTime)value).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                else
                    Text = value == null ? "" : value.ToString();
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            // NullDateLabel becomes an HTML placeholder here. The real control shows it as text in
            // the empty field.
            writer.AddAttribute("placeholder", NullDateLabel ?? "");
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == Text)
                return false;
            Text = posted;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (ValueChanged != null)
                ValueChanged(this, new WebDateChooserEventArgs());
        }
    }
}
