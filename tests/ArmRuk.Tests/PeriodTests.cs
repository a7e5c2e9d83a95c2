/*
 * Drives the period pages of the running site with a signed-in Browser and checks each result
 * twice: in the returned HTML and in the stored user settings read back through Db. Each post is
 * built from the hidden fields of the page fetched just before it, so the steps inside a test must
 * run in that order. The first test saves dates on the desktop form, changes one through the pda
 * calendar, then checks the pda date selector's redirect. The others show that each session keeps
 * its own current date and that the AjaxPro SaveDates call stores dates and the daily-change flag.
 */
using System.Text;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class PeriodTests
{
    /// <summary>
    /// Gives the day number that an ASP.NET Calendar postback uses as its event argument, counted
    /// in whole days from the calendar's base day; a date 10 days after it gives "10".
    /// </summary>
    static string Day(DateTime d) => (d - new DateTime(2000, 1, 1)).Days.ToString();
    /// <summary>
    /// Reads a setting's DATE_VALUE through the database function get_val; the asserts compare it
    /// with yyyyMMdd text.
    /// </summary>
    static string Val(string prop) => (string)Db.Query($"SELECT dbo.get_val('{prop}', 'DATE_VALUE', 0)").Rows[0][0];

    [Fact]
    public void Period_StoresDates_PanelUsesNewCurrentDate_AndPdaCalendarsPickDays()
    {
        var b = Browser.SignedIn();
        var page = b.Get("Period.aspx");
        // Follow walks the redirect after the save, so page holds the page shown afterwards and
        // not the 302 response.
        page = b.Follow(b.Post("Period.aspx", page, ("ctl00$Content$wdcDateCurrent", "05.12.2026"), ("ctl00$Content$wdcDateBegin", "16.11.2026"),
            ("ctl00$Content$wdcDateEnd", "05.12.2026"), ("ctl00$Content$Submit", "Сохранить")));
        Assert.Contains("Период обновлён", page);
        Assert.Equal(("20261205", "20261116", "20261205"), (Val("NASTR_RASH_DATE"), Val("NASTR_BEGIN_DATE"), Val("NASTR_END_DATE")));
        // The control panel is expected to show the day before the saved current date.
        Assert.Contains(">04.12.2026</span> (млн. руб.)", b.Get("ControlPanel.aspx"));

        page = b.Get("pda.Period.aspx");
        Assert.Contains("value=\"05.12.2026\"", page);
        // Pressing the begin-date button must open the calendar that the next post targets.
        page = b.Follow(b.Post("pda.Period.aspx", page, ("ctl00$Content$bDateBegin", "...")));
        Assert.Contains("Calendar", page);
        page = b.Follow(b.Post("pda.Period.aspx", page, ("__EVENTTARGET", "ctl00$Content$Calendar"), ("__EVENTARGUMENT", Day(new DateTime(2026, 11, 23)))));
        // The rendered input has value before name, so the regex allows other attributes between
        // them but requires that order.
        Assert.Matches("value=\"23.11.2026\"[^>]*name=\"ctl00\\$Content\\$tbDateBegin\"", page);
        page = b.Follow(b.Post("pda.Period.aspx", page, ("ctl00$Content$bSave", "Сохранить")));
        Assert.Contains("Период обновлён", page);
        Assert.Equal("20261123", Val("NASTR_BEGIN_DATE"));

        page = b.Get("pda.DateSelect.aspx?opener=pda.ControlPanel.aspx&initial=03.12.2026");
        // The initial day from the query is marked with white text, and its link carries the same
        // day number that Day produces.
        Assert.Contains("'" + Day(new DateTime(2026, 12, 3)) + "')\" style=\"color:White\">3</a>", page);
        // Post is used without Follow because the assert needs the redirect's Location, which
        // returns the picked day to the opener page.
        var r = b.Post("pda.DateSelect.aspx?opener=pda.ControlPanel.aspx&initial=03.12.2026", page, ("__EVENTTARGET", "ctl00$Content$Calendar1"), ("__EVENTARGUMENT", Day(new DateTime(2026, 12, 8))));
        Assert.Equal("/pda.ControlPanel.aspx?date=08.12.2026", r.Headers.Location.ToString());
    }

    [Fact]
    public void Dates_AreEachUsersOwn()
    {
        // Opening the report list with a date stores it as that user's current date; the two
        // sessions set different days, and each pda period page must show its own.
        var petrova = Browser.SignedIn("petrova", "petrova1");
        petrova.Get("ReportsList.aspx?date=01.12.2026&link=2&base=localhost.budget");
        var ivanov = Browser.SignedIn();
        ivanov.Get("ReportsList.aspx?date=02.12.2026&link=2&base=localhost.budget");
        Assert.Matches("value=\"01.12.2026\"[^>]*name=\"ctl00\\$Content\\$tbDateCurrent\"", petrova.Get("pda.Period.aspx"));
        Assert.Matches("value=\"02.12.2026\"[^>]*name=\"ctl00\\$Content\\$tbDateCurrent\"", ivanov.Get("pda.Period.aspx"));
    }

    [Fact]
    public void SaveDates_ThroughAjaxPro_StoresDatesAndDailyChange()
    {
        var b = Browser.SignedIn();
        var page = b.Get("UserSettings.aspx");
        Assert.Contains("UserSettings.SaveDates=function()", page);
        Assert.Contains("Настройки комплекса для пользователя: <b><u>ivanov</u></b>", page);
        Assert.Contains("name=\"corr\" id=\"corr\" value=\"1\"", page);

        // AjaxPro takes the arguments as a JSON array in the order current, begin, end and
        // daily-change flag; Send adds the method name in the X-AjaxPro-Method header.
        var req = new StringContent("[\"02.12.2026\",\"09.11.2026\",\"02.12.2026\",true]", Encoding.UTF8, "text/plain");
        var r = b.Send(HttpMethod.Post, "ajaxpro/Allabex.Web.ArmRuk.UserSettings.ashx", req, "SaveDates");
        Assert.Equal("{\"value\":\"02.12.2026 [09.11.2026-02.12.2026]\"}", r.Content.ReadAsStringAsync().Result);
        Assert.Equal(("20261202", "20261109", "20261202"), (Val("NASTR_RASH_DATE"), Val("NASTR_BEGIN_DATE"), Val("NASTR_END_DATE")));
        // The flag is stored as a BIT_VALUE: true gives 1 here, and false gives 0 below.
        Assert.Equal("1", Db.Query("SELECT dbo.get_val('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', 0)").Rows[0][0]);
        Assert.Contains("checked=\"checked\"", b.Get("UserSettings.aspx"));

        req = new StringContent("[\"02.12.2026\",\"09.11.2026\",\"02.12.2026\",false]", Encoding.UTF8, "text/plain");
        b.Send(HttpMethod.Post, "ajaxpro/Allabex.Web.ArmRuk.UserSettings.ashx", req, "SaveDates");
        Assert.Equal("0", Db.Query("SELECT dbo.get_val('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', 0)").Rows[0][0]);
    }
}
