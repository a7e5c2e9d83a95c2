/*
 * Checks the home panel against the latest stored document for a date: values in millions, colours
 * from the day-to-day change, and links to diagrams and itemization. It also posts empty and new
 * dates through the form and checks that a posted date is saved as the user's setting. It switches
 * the panel type in armNastr inside try/finally, and adds a registry row without data to check the
 * empty state. The menu test follows the section links on the desktop and PDA pages.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class ControlPanelTests
{
    static readonly CultureInfo Ru = new("ru-RU");

    /// <summary>
    /// The two commas before the decimal point divide by a million, so 12345678900 formats as "12
    /// 345,68" in ru-RU, with a non-breaking space as the group separator.
    /// </summary>
    static string Mln(object v) => string.Format(Ru, "{0:#,##0,,.00}", Convert.ToDecimal(v));

    [Fact]
    public void Panel_ShowsLatestDocumentInMillionsWithColours_Type1Panel_AndEmptyDate()
    {
        var b = Browser.SignedIn();
        var page = b.Get("ControlPanel.aspx?date=05.12.2026");   // суббота: последний документ - пятница 04.12
        // The first row is the previous document and the second is the latest one, which the
        // colours are judged against.
        var docs = Db.Query("SELECT R.date, D.* FROM rem1 R JOIN d0512884 D ON D.link = R.link WHERE R.date IN ('20261203', '20261204') ORDER BY R.date");
        Assert.Contains(">04.12.2026<", page);
        Assert.Equal(11, Regex.Matches(page, "Diagram.aspx\\?date=04.12.2026").Count);
        foreach (var code in new[] { "s_exp", "s_inc", "s_out" })
        {
            decimal before = (decimal)docs.Rows[0][code], now = (decimal)docs.Rows[1][code];
            // A rise shows DarkGreen, a fall DarkRed and no change Black; for example, 5 followed
            // by 7 gives DarkGreen.
            string colour = now > before ? "DarkGreen" : now < before ? "DarkRed" : "Black";
            Assert.Matches("type=" + code + "\">[^<]*</a>:</td>\\s*<td class=\"space\"></td>\\s*<td style=\"color:" + colour + "\">" + Regex.Escape(Mln(now)) + "</td>", page);
        }
        // The itemization link from the panel leaves cmp empty.
        Assert.Contains("SumItemization.aspx?date=04.12.2026&amp;baccount=1&amp;bcorr=1&amp;part=1&amp;row=3&amp;cmp=", page);
        Assert.Equal(12, b.GifWidth("App_Themes/PDA/arrow.gif"));   // по стрелке щелкают
        Assert.Contains("Погода", page);

        // пустая дата (на SQL Server - 1900-01-01): нет данных, а дату можно ввести снова
        page = b.Follow(b.Post("ControlPanel.aspx", page, ("ctl00$Content$WebDateChooser2", ""), ("ctl00$Content$btShow", "Показать")));
        Assert.Contains("<tr><td>Нет данных</td></tr>", page);
        // новая дата из формы становится текущей датой пользователя
        page = b.Follow(b.Post("ControlPanel.aspx", page, ("ctl00$Content$WebDateChooser2", "20.10.2026"), ("ctl00$Content$btShow", "Показать")));
        Assert.Contains("<tr><td>Нет данных</td></tr>", page);
        // The setting is stored as a yyyyMMdd string, so the posted day reads back in that form.
        Assert.Equal("20261020", Db.Query("SELECT dbo.get_val('NASTR_RASH_DATE', 'DATE_VALUE', 0)").Rows[0][0]);

        var m = Browser.SignedIn();
        var form = m.Get("pda.ControlPanel.aspx");
        // A date typed as day/month with a slash is answered with a redirect to the message page
        // instead of the panel.
        Assert.Equal("/Message.aspx", m.Post("pda.ControlPanel.aspx", form, ("ctl00$Content$tbDate1", "31/12"), ("ctl00$Content$btRecalculate", "x")).Headers.Location.ToString());

        // ControlPanel = 1 selects the other panel layout. Its ten diagram links use g_ types, and
        // its values come from a different document table.
        Db.Exec("UPDATE armNastr SET ControlPanel = 1");
        try
        {
            page = Browser.SignedIn().Get("pda.ControlPanel.aspx?date=04.12.2026");
            Assert.Equal(10, Regex.Matches(page, "pda.Diagram.aspx\\?date=04.12.2026&amp;per=7D&amp;type=g_").Count);
            var g = Db.Query("SELECT D.g_inc1 FROM rem1 R JOIN d0531775 D ON D.link = R.link WHERE R.date = '20261204'");
            Assert.Contains(">" + Mln(g.Rows[0][0]) + "</span>", page);
        }
        finally { Db.Exec("UPDATE armNastr SET ControlPanel = 0"); }

        // выписка в реестре, а ее данных еще нет: нет данных, а не ошибка
        Db.Exec("INSERT INTO rem1(object, date, number, baccount, bcorr) VALUES (dbo.obj_id('D0512884'), '20261212', 'T41', 1, 1)");
        // The registry row points at a document type but has no data row to join, and the page
        // must still render the empty message; the finally block deletes it by its number.
        try { Assert.Contains("<tr><td>Нет данных</td></tr>", b.Get("ControlPanel.aspx?date=12.12.2026")); }
        finally { Db.Exec("DELETE FROM rem1 WHERE number = 'T41'"); }
    }

    [Fact]
    public void Menu_LeadsToSections_AndNewsListsVendorLinks()
    {
        var page = Browser.SignedIn().Get("ControlPanel.aspx?date=04.12.2026");
        // Each fragment pins the target and the caption of one menu item.
        foreach (var link in new[] { "'ControlPanel.aspx'>Главная", "ReportsList.aspx?date=", "&link=2&base=localhost.budget'>Исполнение бюджета",
                     "'AccStateList.aspx'>Счета", "'FormMaps.aspx'>Карта", ">Субъекты РФ", "'Period.aspx'>Период" })
            Assert.Contains(link, page);
        Assert.Contains("<li><a href='/news/lastnew.html?id=3&pda=1'>Вышла версия 3.5", page);

        // A new Browser with its own user agent signs in separately for the PDA pages.
        var pda = new Browser { UserAgent = "ArmRukTests-Menu/1.0" };
        pda.SignIn("petrova", "petrova1", pda: true);
        page = pda.Get("pda.ControlPanel.aspx");
        Assert.Contains("'pda.Weather.aspx'>Погода", page);
        Assert.Contains("'pda.Map.aspx'>Карта", page);
        Assert.Contains("Погода: -5", pda.Get("pda.Weather.aspx"));
        // Signs in once more without the PDA flag before the test ends.
        pda.SignIn("petrova", "petrova1");
    }
}
