/*
 * Checks the diagram page against stored documents: one value per document in the chosen period,
 * the period switch links, the ct flag for line charts and no chart for an unknown type. It also
 * drops the screen-height cookie and omits the date. The itemization test checks a panel cell's
 * page: rows of documents that passed control, their total, and a red total when it differs from
 * cmp.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class DiagramTests
{
    static readonly CultureInfo Ru = new("ru-RU");

    [Fact]
    public void Diagram_ShowsOneValuePerDocumentOfPeriod_SwitchesToLine_AndSkipsUnknownType()
    {
        var b = Browser.SignedIn();
        var page = b.Get("Diagram.aspx?date=04.12.2026&per=7D&type=s_exp");
        // The 7D window counts back seven days from the requested day with both ends included, and
        // its first day is also the first column header.
        var docs = Db.Query("SELECT R.date, D.s_exp FROM rem1 R JOIN d0512884 D ON D.link = R.link WHERE R.date BETWEEN '20261127' AND '20261204' ORDER BY R.date");
        Assert.Contains(">Сумма выплат</span>", page);
        var values = Regex.Matches(page, "<span class='value'>([^<]*)</span>").Select(m => m.Groups[1].Value).ToList();
        // Values follow document date order and use the same millions format as the panel.
        Assert.Equal(docs.Rows.Cast<System.Data.DataRow>().Select(r => string.Format(Ru, "{0:#,##0,,.00}", r[1])).ToList(), values);
        Assert.Contains("<th>27.11.2026</th>", page);
        // The period switch links reset ct to 0.
        Assert.Contains("per=1M&amp;type=s_exp&amp;ct=0\">1M</a>", page);

        page = b.Get("Diagram.aspx?date=04.12.2026&per=1M&type=s_exp&ct=1");
        Assert.Contains("chart-data LineChart", page);
        // With 1M the window starts one month before the day, and each stored document in it gives
        // one value.
        Assert.Equal(Db.Query("SELECT count(*) FROM rem1 WHERE object = dbo.obj_id('D0512884') AND date BETWEEN '20261104' AND '20261204'").Rows[0][0],
            Regex.Matches(page, "<span class='value'>").Count);

        Assert.DoesNotContain("chart-data", b.Get("Diagram.aspx?date=04.12.2026&per=7D&type=nothing"));
        Assert.DoesNotContain("chart-data", b.Get("pda.Diagram.aspx?date=04.12.2026&per=7D&type=nothing"));

        // браузер без куки высоты экрана и ссылка без даты (диаграмма на сегодня)
        foreach (System.Net.Cookie c in b.Cookies.GetCookies(new Uri(Site.Url)))
            if (c.Name == "ScrHeight") c.Expired = true;
        Assert.Contains("chart-data ColumnChart", b.Get("Diagram.aspx?date=04.12.2026&per=7D&type=s_exp"));
        Assert.Contains(">Сумма выплат</span>", b.Get("Diagram.aspx?per=7D&type=s_exp"));
        Assert.Contains(">Сумма выплат</span>", b.Get("pda.Diagram.aspx?per=7D&type=s_exp"));
    }

    [Fact]
    public void Itemization_ListsPassedDocuments_TotalsThem_AndMarksMismatchRed()
    {
        var b = Browser.SignedIn();
        var sums = Db.Query("SELECT sum_calc, exec FROM pay_docs WHERE date = '20261204' AND part = 1 AND row IN (1, 2, 4)");
        decimal passed = sums.Rows.Cast<System.Data.DataRow>().Where(r => (int)r[1] == 1).Sum(r => (decimal)r[0]);
        // Without a document that failed control, comparing counts and totals could not tell
        // passed documents from all documents.
        Assert.True(sums.Rows.Count > sums.Rows.Cast<System.Data.DataRow>().Count(r => (int)r[1] == 1), "есть документы, не прошедшие контроль");
        // The test expects this cell to itemize part 1, rows 1, 2 and 4 of that day.
        string url = "SumItemization.aspx?date=04.12.2026&baccount=1&bcorr=1&part=3&row=2&cmp=";

        // cmp is written in ru-RU form, with a comma as the decimal separator.
        var page = b.Get(url + passed.ToString(Ru));
        Assert.Contains("<h3>Зачислено на счет.</h3>", page);
        Assert.Equal(sums.Rows.Cast<System.Data.DataRow>().Count(r => (int)r[1] == 1), Regex.Matches(page, "<tr class=\"row[01]\">").Count);
        Assert.Contains("<td align=\"right\">" + passed.ToString("#,0.00", Ru) + "</td>", page);

        page = b.Get(url + (passed + 1).ToString(Ru));
        // When cmp differs from the total, the total is wrapped in red.
        Assert.Contains("<font color='red'>" + passed.ToString("#,0.00", Ru) + "</font>", page);

        page = b.Get("pda.SumItemization.aspx?date=04.12.2026&baccount=1&bcorr=1&part=3&row=2&cmp=" + passed.ToString(Ru));
        // The PDA heading has no trailing period.
        Assert.Contains("<h3>Зачислено на счет</h3>", page);
        // A non-numeric baccount yields the format error text in the response.
        Assert.Contains("Input string was not in a correct format", b.Get("pda.SumItemization.aspx?date=04.12.2026&baccount=x&part=1&row=1&cmp=1"));
    }
}
