/*
 * Serves a settings dialog in which the current user views and edits a working date, a
 * begin-to-end date range and a daily-change flag. On first load, Page_Load sets up three date
 * choosers and the button scripts, then copies the stored values from UserSqlDates.Instance into
 * the controls. Saving goes through SaveDates, an AjaxPro method called from client script. It
 * converts the dates from display format back to year-month-day form, writes them to the same
 * instance, and returns a summary string that the OK button hands back as the window's return
 * value. View state is kept in the session.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using AjaxPro;

namespace Allabex.Web.ArmRuk
{
    public class UserSettings : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Label lbUser;
        protected System.Web.UI.WebControls.CheckBox cbChange;
        protected System.Web.UI.WebControls.Label Label2;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcCurrent1;
        protected System.Web.UI.WebControls.Label Label1;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcBegin1;
        protected System.Web.UI.WebControls.Label Label4;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcEnd1;
        protected System.Web.UI.WebControls.Button btOk;
        protected System.Web.UI.WebControls.Button btCancel;

        /// <summary>
        /// View state is read from and written to one session key rather than the page. Every
        /// UserSettings page in the same session therefore shares a single slot.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session["UserSettingsViewState"];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session["UserSettingsViewState"] = viewState;
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {

            Base.CheckConnection();
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Registration lets the client script call SaveDates. It runs on postbacks too, before
            // the early return.
            Utility.RegisterTypeForAjax(typeof(UserSettings));
            if (IsPostBack)
                return;
            btCancel.Attributes["onclick"] = "window.close();";
            // DoSaveDates is client script. Its result becomes window.returnValue for the page
            // that opened the dialog, and then the window closes.
            btOk.Attributes["onclick"] = "window.returnValue = DoSaveDates(); window.close();";
            cbChange.Attributes["onclick"] = "CheckChange()";

            Allabex.Web.ArmRuk.UserSqlDates udates = Allabex.Web.ArmRuk.UserSqlDates.Instance;
            lbUser.Text = string.Format("Настройки комплекса для пользователя: <b><u>{0}</u></b>", Base.Vars.User.Name);
            wdcCurrent1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
            wdcBegin1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
            wdcEnd1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);

            wdcBegin1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
            wdcBegin1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
            wdcBegin1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            wdcBegin1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
            wdcBegin1.CalendarLayout.ShowYearDropDown = false;
            wdcBegin1.CalendarLayout.ShowMonthDropDown = false;
            wdcBegin1.CalendarLayout.ShowTitle = true;
            // An empty chooser shows today's date as its label. The Now values assigned here are
            // replaced by the stored dates further down.
            wdcBegin1.NullDateLabel = DateTime.Now.ToShortDateString();
            wdcBegin1.Value = DateTime.Now;
            wdcCurrent1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
            wdcCurrent1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
            wdcCurrent1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            wdcCurrent1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
            wdcCurrent1.CalendarLayout.ShowYearDropDown = false;
            wdcCurrent1.CalendarLayout.ShowMonthDropDown = false;
            wdcCurrent1.CalendarLayout.ShowTitle = true;
            wdcCurrent1.NullDateLabel = DateTime.Now.ToShortDateString();
            wdcCurrent1.Value = DateTime.Now;
            wdcEnd1.CalendarLayout.Calendar.LoadPreset(HttpContext.Current.Server.MapPath("presets/calendar2.xml"), true);
            wdcEnd1.JavaScriptFileName = "ks_scripts/ig_webdropdown.js";
            wdcEnd1.JavaScriptFileNameCommon = "ks_scripts/ig_shared.js";
            wdcEnd1.CalendarJavaScriptFileName = "ks_scripts/ig_calendar.js";
            wdcEnd1.CalendarLayout.ShowYearDropDown = false;
            wdcEnd1.CalendarLayout.ShowMonthDropDown = false;
            wdcEnd1.CalendarLayout.ShowTitle = true;
            wdcEnd1.NullDateLabel = DateTime.Now.ToShortDateString();
            wdcEnd1.Value = DateTime.Now;

            // The CORR value of the first row from corr_user_data() is passed to client script as
            // the hidden field "corr". It stays "-1" when the function returns no rows.
            string corr = "-1";
            DataTable corrTable = SqlCommon.ExecuteDataTable("select * from corr_user_data()");
            if (corrTable != null && corrTable.Rows.Count > 0)
                corr = corrTable.Rows[0]["CORR"].ToString();

            ClientScript.RegisterHiddenField("corr", corr);

            // UserSqlDates holds dates in year-month-day form. They are converted to the display
            // format the choosers use. The daily-change flag is stored as the string "1" or "0".
            wdcCurrent1.Value = CustomDateTime.ConvertToDMYP(udates.Current, CustomDateTime.DF.YMD);
            cbChange.Checked = "1" == udates.ChangeDateEveryDay;
            wdcBegin1.Value = CustomDateTime.ConvertToDMYP(udates.Begin, CustomDateTime.DF.YMD);
            wdcEnd1.Value = CustomDateTime.ConvertToDMYP(udates.End, CustomDateTime.DF.YMD);

            wdcBegin1.ClientSideEvents.BeforeDropDown = "SetDDLshow";
            wdcBegin1.ClientSideEvents.EditKeyDown = "SetDDLshow";
            wdcEnd1.ClientSideEvents.BeforeDropDown = "SetDDLshow";
            wdcEnd1.ClientSideEvents.EditKeyDown = "SetDDLshow";

        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            // Component setup runs before the base OnInit raises the Init event.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
        #endregion

        /// <summary>
        /// Session state is read-write during this call. The dates arrive in display format and are
        /// stored in year-month-day form. The return value reads back the stored values as "current
        /// [begin-end]" in display format.
        /// </summary>
        [AjaxPro.AjaxMethod(AjaxPro.HttpSessionStateRequirement.ReadWrite)]
        public string SaveDates(string current, string begin, string end, bool cdyd)
        {
            string b = CustomDateTime.ConvertToYMD(begin, CustomDateTime.DF.DMYP);
            string e = CustomDateTime.ConvertToYMD(end, CustomDateTime.DF.DMYP);
            string c = CustomDateTime.ConvertToYMD(current, CustomDateTime.DF.DMYP);
            Allabex.Web.ArmRuk.UserSqlDates udates = Allabex.Web.ArmRuk.UserSqlDates.Instance;
            udates.ChangeDateEveryDay = (cdyd ? "1" : "0");
            udates.Current = c;
            udates.Begin = b;
            udates.End = e;
            return string.Format("{0} [{1}-{2}]", CustomDateTime.ConvertToDMYP(udates.Current, CustomDateTime.DF.YMD), CustomDateTime.ConvertToDMYP(udates.Begin, CustomDateTime.DF.YMD), CustomDateTime.ConvertToDMYP(udates.End, CustomDateTime.DF.YMD));
        }
    }
}
