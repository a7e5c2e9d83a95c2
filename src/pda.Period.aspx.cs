/*
 * Two pages that edit the three dates (current, begin, end) kept in UserSqlDates.Instance. Period
 * uses Infragistics date choosers directly. pda_Period uses text boxes and one shared Calendar,
 * switching between the Main and DateSelect panels. It keeps the UniqueID of the text box the
 * calendar should fill in the UniID hidden field. Both pages convert between the stored YMD form
 * and the displayed DMYP form with CustomDateTime, and both reload the fields from the stored
 * values after saving.
 */
namespace Allabex.Web.ArmRuk
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    /// <summary>
    /// Мобильное приложение - выбор периода
    /// </summary>
    public class Period : System.Web.UI.Page
    {
        protected Label Result;
        protected HtmlForm form1;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcDateCurrent;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcDateBegin;
        protected Infragistics.WebUI.WebSchedule.WebDateChooser wdcDateEnd;
        protected Button Submit;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // Fields are filled from the stored dates only on the first request, so a postback
            // keeps what the user chose.
            if (!this.Page.IsPostBack)
            {
                wdcDateCurrent.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
                wdcDateBegin.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Begin, CustomDateTime.DF.YMD);
                wdcDateEnd.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.End, CustomDateTime.DF.YMD);
            }
        }
        protected void Submit_Click(object sender, EventArgs e)
        {
            // Only the first ten characters of each value's text are passed to ConvertToYMD as a
            // DMYP date.
            UserSqlDates.Instance.Current = CustomDateTime.ConvertToYMD(wdcDateCurrent.Value.ToString().Substring(0, 10), CustomDateTime.DF.DMYP);
            UserSqlDates.Instance.Begin = CustomDateTime.ConvertToYMD(wdcDateBegin.Value.ToString().Substring(0, 10), CustomDateTime.DF.DMYP);
            UserSqlDates.Instance.End = CustomDateTime.ConvertToYMD(wdcDateEnd.Value.ToString().Substring(0, 10), CustomDateTime.DF.DMYP);
            // Reading the stored values back shows the user the dates exactly as they were saved.
            wdcDateCurrent.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
            wdcDateBegin.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Begin, CustomDateTime.DF.YMD);
            wdcDateEnd.Value = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.End, CustomDateTime.DF.YMD);
            Result.Text = "<font color=\"red\">Период обновлён</font><br /><br />";
        }
    }
    /// <summary>
    /// Мобильное приложение - выбор периода
    /// </summary>
    public class pda_Period : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Label Result;
        protected Panel Main;
        protected TextBox tbDateCurrent;
        protected Button bDateCurrent;
        protected TextBox tbDateBegin;
        protected Button bDateBegin;
        protected TextBox tbDateEnd;
        protected Button bDateEnd;
        protected Panel DateSelect;
        protected HiddenField UniID;
        protected Calendar Calendar;

        protected void Page_Load(object sender, EventArgs e)
        {
            Base.CheckConnection();
            // Only the clicked submit button's name appears in the posted form, so at most one
            // branch below matches.
            if (this.Page.IsPostBack)
            {
                if (this.Page.Request.Form[bDateCurrent.UniqueID] != null)
                {
                    Main.Visible = false;
                    DateSelect.Visible = true;
                    // Remembers which text box the calendar will fill; return skips the rest of
                    // the load while the calendar is shown.
                    UniID.Value = tbDateCurrent.UniqueID;
                    return;
                }
                if (this.Page.Request.Form[bDateBegin.UniqueID] != null)
                {
                    Main.Visible = false;
                    DateSelect.Visible = true;
                    UniID.Value = tbDateBegin.UniqueID;
                    return;
                }
                if (this.Page.Request.Form[bDateEnd.UniqueID] != null)
                {
                    Main.Visible = false;
                    DateSelect.Visible = true;
                    UniID.Value = tbDateEnd.UniqueID;
                    return;
                }
            }
            else
            {
                tbDateCurrent.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
                tbDateBegin.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Begin, CustomDateTime.DF.YMD);
                tbDateEnd.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.End, CustomDateTime.DF.YMD);
            }
        }
        /// <summary>
        /// Maps a stored UniqueID back to its text box; an unknown or empty id gives null.
        /// </summary>
        private TextBox GetObjByID(string id)
        {
            if (id == tbDateBegin.UniqueID) return tbDateBegin;
            if (id == tbDateCurrent.UniqueID) return tbDateCurrent;
            if (id == tbDateEnd.UniqueID) return tbDateEnd;
            return null;
        }
        protected void Calendar_SelectionChanged(object sender, EventArgs e)
        {
            TextBox tb = GetObjByID(UniID.Value);
            // A calendar postback without a valid UniID cannot be assigned to a field and stops
            // the page.
            if (tb == null) throw new System.Exception("Calendar_SelectionChanged: Поле для выбора == null");
            tb.Text = Calendar.SelectedDate.ToShortDateString();
            // Switches back to the main panel so the user can pick another date or save.
            Main.Visible = true;
            DateSelect.Visible = false;
        }
        protected void PeriodChange(object sender, EventArgs e)
        {
            // запоминаем настройки
            UserSqlDates.Instance.Current = CustomDateTime.ConvertToYMD(tbDateCurrent.Text, CustomDateTime.DF.DMYP);
            // Each text box must hold a DMYP date for the conversion.
            UserSqlDates.Instance.Begin = CustomDateTime.ConvertToYMD(tbDateBegin.Text, CustomDateTime.DF.DMYP);
            UserSqlDates.Instance.End = CustomDateTime.ConvertToYMD(tbDateEnd.Text, CustomDateTime.DF.DMYP);
            // Redisplays the stored values so the boxes show the normalized dates.
            tbDateCurrent.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Current, CustomDateTime.DF.YMD);
            tbDateBegin.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.Begin, CustomDateTime.DF.YMD);
            tbDateEnd.Text = CustomDateTime.ConvertToDMYP(UserSqlDates.Instance.End, CustomDateTime.DF.YMD);
            Result.Text = "Период обновлён<br />";
        }
    }
}
