/*
 * Checks the report catalog, the table and chart reports and the additional-reports list against
 * the running site. Where it can, it compares the rendered HTML with values read from the same
 * database. Tests that change shared tables restore them in finally blocks, because every test
 * class shares one site and one database and later tests expect the original rows.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class ReportTests
{
    [Fact]
    public void Catalog_ListsReportVariants_AndStoresChosenDate()
    {
        var b = Browser.SignedIn();
        var page = b.Get("ReportsList.aspx?date=03.12.2026&link=2&base=localhost.budget");
        // The catalog builds a link for each report variant, carrying on the date and the base.
        Assert.Contains("<a href='CustomReport.aspx?date=03.12.2026&link=101&base=localhost.budget'>Исполнение бюджета за день</a>", page);
        Assert.Contains("<img border='0' src='images/notePcc_21.png' id='img0' /></a></td><td align='justify' style='font-size: 13px;'><a href='CustomReport.aspx?date=03.12.2026&link=102", page);
        // Opening the catalog with a date also stores that date as the user's current date.
        Assert.Equal("20261203", Db.Query("SELECT dbo.get_val('NASTR_RASH_DATE', 'DATE_VALUE', 0)").Rows[0][0]);
        Assert.Contains("<a href='pda.CustomReport.aspx?date=03.12.2026&link=101&base=localhost.budget'", b.Get("pda.ReportsList.aspx?date=03.12.2026&link=2&base=localhost.budget"));
    }

    [Fact]
    public void Catalog_ReadsSecondBaseOnDottedServer_AndShowsNamesAsText()
    {
        // Two report sets plus a base list whose second entry has a dotted server name; links for
        // the second set must carry that whole name as their base.
        Db.Exec("UPDATE armNastr SET ArmForReports = 'ARM_REPORTS,ARM_REPORTS', BksBase = ',127.0.0.1.budget'");
        // Angle brackets in a report name test the HTML encoding: the asserts expect &lt; and
        // &gt;, not raw tags.
        Db.Exec("UPDATE object_var SET name = 'Исполнение бюджета за день <черновик>' WHERE link = 101");
        try
        {
            var b = Browser.SignedIn();
            // On the panel link the two bases are joined by an encoded comma, %2c.
            Assert.Contains("ReportsList.aspx?date=04.12.2026&link=2,2&base=localhost.budget%2c127.0.0.1.budget'>Исполнение бюджета</a>", b.Get("ControlPanel.aspx?date=04.12.2026"));
            var page = b.Get("ReportsList.aspx?date=03.12.2026&link=2,2&base=localhost.budget%2c127.0.0.1.budget");
            Assert.Contains("<a href='CustomReport.aspx?date=03.12.2026&link=101&base=127.0.0.1.budget'>Исполнение бюджета за день &lt;черновик&gt;</a>", page);
            Assert.Contains(">Исполнение бюджета за день &lt;черновик&gt;</a>", b.Get("pda.ReportsList.aspx?date=03.12.2026&link=2,2&base=localhost.budget%2c127.0.0.1.budget"));
            Assert.Contains("<div class='chart-title'>Поступления за неделю по 04.12.2026</div>", b.Get("CustomReport.aspx?date=04.12.2026&link=102&base=127.0.0.1.budget"));
        }
        finally
        {
            // Puts back the single report set and the empty base list that the other tests rely
            // on.
            Db.Exec("UPDATE armNastr SET ArmForReports = 'ARM_REPORTS', BksBase = ''");
            Db.Exec("UPDATE object_var SET name = 'Исполнение бюджета за день' WHERE link = 101");
        }
    }

    [Fact]
    public void TableReport_OpensFrameset_ReusesFile_AndRefreshMakesItAnew()
    {
        var b = Browser.SignedIn();
        string url = "pda.CustomReport.aspx?date=02.12.2026&link=101&base=localhost.budget";
        // refresh=1 makes the site build the report file, and the response is a redirect to a
        // static frameset, not the report itself.
        var r = b.Send(HttpMethod.Get, url + "&refresh=1");
        Assert.Equal("http://127.0.0.1:8080/TEMP/CustomReport/cr101_fs.html?link=101&date=20261202&base=localhost.budget", r.Headers.Location.ToString());
        var frameset = b.Follow(r);
        // One frame holds the toolbar page and the other holds the report file, which is named
        // after the date.
        Assert.Contains("<frame src='http://127.0.0.1:8080/TEMP/CustomReport/cr101_1.html'", frameset);
        Assert.Contains("<frame src='http://127.0.0.1:8080/TEMP/Report/101/report20261202.htm'", frameset);
        var bar = b.Get("TEMP/CustomReport/cr101_1.html");
        Assert.Contains("Отчет сформирован", bar);
        Assert.Contains("value='Обновить'", bar);

        // The expected total and row count come straight from pay_docs, using the filter this test
        // ties to the row.
        decimal exp = (decimal)Db.Query("SELECT sum(sum_calc) FROM pay_docs WHERE date = '20261202' AND exec = 1 AND part = 1 AND row = 3").Rows[0][0];
        // Builds the expected row: the count, then the sum in ru-RU format with each U+00A0 group
        // separator written as &#160;, so 1234567.5 becomes 1&#160;234&#160;567,50.
        string Row(decimal v) => "<tr><td>Выплаты</td><td>" + Db.Query("SELECT count(*) FROM pay_docs WHERE date = '20261202' AND exec = 1 AND part = 1 AND row = 3").Rows[0][0] +
            "</td><td>" + v.ToString("#,0.00", new System.Globalization.CultureInfo("ru-RU")).Replace("\u00a0", "&#160;") + "</td></tr>";
        string expected = Row(exp);
        Assert.Contains(expected, b.Get("TEMP/Report/101/report20261202.htm"));

        // Adds a payment of 1000000 that matches the filter. A plain request must still serve the
        // stored file with the old row, and only refresh=1 rebuilds it with the larger sum.
        Db.Exec("INSERT INTO pay_docs(date, number, sum_calc, part, row, subsidy, exec, baccount, bcorr, corr, corr3) VALUES ('20261202', 'T1', 1000000, 1, 3, 0, 1, 1, 1, 1, 6)");
        try
        {
            b.Get(url);
            Assert.Contains(expected, b.Get("TEMP/Report/101/report20261202.htm"));
            b.Get(url + "&refresh=1");
            Assert.Contains(Row(exp + 1000000), b.Get("TEMP/Report/101/report20261202.htm"));
        }
        finally { Db.Exec("DELETE FROM pay_docs WHERE number = 'T1'"); }

        // A date with no payments renders the empty-report text.
        Assert.Contains("Нет данных", b.Get("CustomReport.aspx?date=06.12.2026&link=101&base=localhost.budget"));
        // An unknown link must produce an error page that names the bad parameter.
        var bad = b.Send(HttpMethod.Get, "CustomReport.aspx?date=02.12.2026&link=999&base=localhost.budget");
        var error = bad.Content.ReadAsStringAsync().Result;
        Assert.Contains("Неверные входные данные: link", error);
        Assert.DoesNotContain("Page_Load", error);   // стек вызовов - в журнале, не на странице
    }

    [Fact]
    public void ChartReport_ShowsTitleUnitAndOnlyNonZeroColumns()
    {
        var page = Browser.SignedIn().Get("CustomReport.aspx?date=04.12.2026&link=102&base=localhost.budget");
        Assert.Contains("<div class='chart-title'>Поступления за неделю по 04.12.2026</div><div class='chart-unit'>млн.руб.</div>", page);
        // Only columns with a non-zero total appear, so the returns column must be absent.
        Assert.Contains("<th>Субсидии и субвенции</th><th>Иные поступления</th><th>Неклассифицированные</th></tr>", page);
        Assert.DoesNotContain("Возвраты", page);
        // There must be one chart row for each distinct date in the seven days that end on the
        // report date.
        Assert.Equal(Db.Query("SELECT count(DISTINCT date) FROM pay_docs WHERE date BETWEEN '20261128' AND '20261204'").Rows[0][0], Regex.Matches(page, "<tr><th></th><td>").Count);
    }

    [Fact]
    public void AdditionalReports_CopyFileLinkAddressAndWarnOfMissingFile()
    {
        var b = Browser.SignedIn();
        var page = b.Get("AdditionalReports.aspx");
        Assert.Contains("<a href='http://127.0.0.1:8080/TEMP/ReportFromMap/plan2026.xls'>План доходов на 2026 год</a>", page);
        // An entry whose file is missing is rendered as an alert link instead of a file address.
        Assert.Contains("<a href='javascript:window.alert(\"Файл не найден!\")'>Численность населения районов</a>", page);
        Assert.Contains("<a href='http://budget.example/portal'>Портал бюджетной системы</a>", page);
        // The file link serves the actual file from the site.
        Assert.Contains("Налог на доходы физических лиц", b.Get("TEMP/ReportFromMap/plan2026.xls"));
        Assert.Contains("<a href='http://budget.example/portal'", b.Get("pda.AdditionalReports.aspx"));
    }
}
