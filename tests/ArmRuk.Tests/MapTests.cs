/*
 * Exercises the desktop map and its AJAX methods, the region details page, the plan chart, and the
 * PDA and iPhone maps. AJAX calls post a JSON array of arguments as plain text and get back a JSON
 * object with a value field. Escaped Cyrillic in that value is turned back into text before
 * matching. The point (30,30) lies in one region, so its info, click result, colour key and menu
 * are checked together. Database changes are undone in finally blocks, and PDA sessions end with a
 * plain sign-in.
 */
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class MapTests
{
    /// <summary>
    /// Posts args, a JSON array such as "[30,30]", to the page's handler, passes the method name to
    /// Send and returns the response body.
    /// </summary>
    static string Ajax(Browser b, string method, string args) =>
        b.Send(HttpMethod.Post, "ajaxpro/Allabex.Web.ArmRuk.FormMaps.ashx", new StringContent(args, Encoding.UTF8, "text/plain"), method).Content.ReadAsStringAsync().Result;

    static string Unicode(string json) => Regex.Unescape(json);

    [Fact]
    public void MapMethods_GiveRegionInfoMenuAndPeriod_AndNothingForBackground()
    {
        var b = Browser.SignedIn();
        // The panel date fixes the period the map shows, which lbDate displays after the date.
        b.Get("ControlPanel.aspx?date=10.12.2026");
        var page = b.Get("FormMaps.aspx");
        Assert.Contains("<span id=\"NameMap\">Примерная область</span>", page);
        Assert.Contains("src=\"images/map/region.png\"", page);
        Assert.Contains("title=\"Настройки\" onclick=\"MakeSettings_Map(); return false;\" src=\"App_Themes/Desktop/button.gif\"", page);
        Assert.Equal(24, b.GifWidth("App_Themes/Desktop/button.gif"));
        Assert.Matches("<span id=\"lbDate\">10.12.2026 \\[\\d\\d.\\d\\d.2026 - \\d\\d.\\d\\d.2026\\]</span>", page);

        var info = Unicode(Ajax(b, "GetRaionInfo", "[30,30]"));
        // The info string begins with the region name and its period in brackets.
        Assert.StartsWith("{\"value\":\"Северный район (", info);
        // decimal(18,2): хранится и выводится с двумя знаками, как на SQL Server
        var period = Regex.Match(info, @"\((\d\d)\.(\d\d)\.(\d{4}) - (\d\d)\.(\d\d)\.(\d{4})\)").Groups;
        // The captured day, month and year groups are reordered, so dd.MM.yyyy from the page
        // becomes a yyyyMMdd bound in SQL.
        var done = Db.Query($"SELECT summa FROM region_exec WHERE corr = 11 AND kind = 0 AND date BETWEEN '{period[3]}{period[2]}{period[1]}' AND '{period[6]}{period[5]}{period[4]}'")
            .Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r[0]).ToList();
        Assert.All(done, v => Assert.Equal(Math.Round(v, 2), v));
        // The executed sum is written with a dot and two decimals regardless of culture, between
        // pipe separators.
        Assert.Contains("|Доходы: план 820000000.00, исполнено " + done.Sum().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "|", info);
        // A point on the background returns the literal NoInfo for both the info and the click
        // methods.
        Assert.Equal("{\"value\":\"NoInfo\"}", Ajax(b, "GetRaionInfo", "[2,2]"));
        // MapsClick returns two values joined by a caret.
        Assert.Equal("{\"value\":\"11^0\"}", Ajax(b, "MapsClick", "[30,30]"));
        Assert.Equal("{\"value\":\"1^1\"}", Ajax(b, "MapsClick", "[100,75]"));
        Assert.Equal("{\"value\":\"NoInfo\"}", Ajax(b, "MapsClick", "[2,2]"));
        // getColor returns an integer key. The same key is passed to getMenu, and the next test
        // uses it as armColorCorr.COLOR.
        Assert.Equal("{\"value\":15119440}", Ajax(b, "getColor", "[30,30]"));

        var menu = Unicode(Ajax(b, "getMenu", "[15119440]"));
        Assert.Contains("YMenu.addItem(1,-1,\"Отчеты района\");", menu);
        // A report file present for the current date opens in a new window, and the file itself is
        // served.
        Assert.Contains("YMenu.addItem(2,-1,\"Исполнение бюджета района\",\"window.open('http://127.0.0.1:8080/TEMP/ReportFromMap/isp_raion.xls')\");", menu);
        Assert.Contains("Исполнение бюджета: Северный район", b.Get("TEMP/ReportFromMap/isp_raion.xls"));
        Assert.Contains("YMenu.addItem(3,-1,\"План доходов на 2026 год\",\"window.open('http://127.0.0.1:8080/TEMP/ReportFromMap/plan2026.xls')\");", menu);
        Assert.Contains("YMenu.addItem(6,1,\"Сайт администрации\",\"window.open('http://budget.example/adm')\");", menu);

        b.Get("ControlPanel.aspx?date=31.10.2026");   // отчет района сохранен за 31.10: накануне 31.10 его еще нет
        // Without the file, the item shows an alert instead.
        Assert.Contains("YMenu.addItem(2,-1,\"Исполнение бюджета района\",\"alert('Файл не найден!')\");", Unicode(Ajax(b, "getMenu", "[15119440]")));

        // SaveDates stores the user's dates, and SetNewPeriod then returns the second and third of
        // them as yyyyMMdd joined by a pipe.
        b.Send(HttpMethod.Post, "ajaxpro/Allabex.Web.ArmRuk.UserSettings.ashx", new StringContent("[\"10.12.2026\",\"16.11.2026\",\"10.12.2026\",false]", Encoding.UTF8, "text/plain"), "SaveDates");
        Assert.Equal("{\"value\":\"20261116|20261210\"}", Ajax(b, "SetNewPeriod", "[]"));
    }

    [Fact]
    public void RegionOutsideSvod_GetsItsOwnBudgetInfo()
    {
        // A region with no SvodCorr gets its own budget table instead of the summary line; the
        // finally block restores the value.
        Db.Exec("UPDATE armColorCorr SET SvodCorr = NULL WHERE COLOR = 15119440");
        try
        {
            var b = Browser.SignedIn();
            b.Get("FormMaps.aspx");
            var info = Unicode(Ajax(b, "GetRaionInfo", "[30,30]"));
            Assert.Contains(">Северный район</td>", info);
            Assert.Contains(">  Доходы</td>", info);
        }
        finally { Db.Exec("UPDATE armColorCorr SET SvodCorr = 111 WHERE COLOR = 15119440"); }
    }

    [Fact]
    public void Details_ShowRegionPeriodAndThreeSectionTabs_AndPlanChartColoursRegions()
    {
        var b = Browser.SignedIn();
        b.Get("FormMaps.aspx");
        // Code page 1251 is not available on .NET Core until this provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // The name is sent as its UTF-8 bytes read as Windows-1251 text, and the page is expected
        // to show the original name.
        string name = Encoding.GetEncoding(1251).GetString(Encoding.UTF8.GetBytes("Северный район"));
        var page = b.Get("FormMapDetails.aspx?corr=11&mode=0&start=20261101&end=20261130&name=" + Uri.EscapeDataString(name));
        Assert.Contains("<span id=\"lbText\">Северный район [01112026-30112026]</span>", page);
        Assert.Contains("<h3 class='tab-title'>Доходы</h3>", page);
        Assert.Contains("<h3 class='tab-title'>Источники финансирования дефицита</h3>", page);
        Assert.Contains("<th>Наименование показателя</th><th>Код строки</th><th>Код дохода по КД</th><th>Консолидированный бюджет субъекта Российской Федерации и бюджеты", page);
        decimal inc = (decimal)Db.Query("SELECT sum(summa) FROM region_exec WHERE corr = 11 AND kind = 0 AND date BETWEEN '20261101' AND '20261130'").Rows[0][0];
        // For example, a total of 100.07 gives 12.50875, which rounds to 12.5088 at four places,
        // is cut to 12.50 and is written as "12,50".
        string first = (Math.Truncate(Math.Round(inc / 8, 4) * 100) / 100).ToString("0.00", new System.Globalization.CultureInfo("ru-RU"));   // страница отрезает два знака из четырех
        Assert.Contains("<td>Доходы бюджета - всего</td><td align='center'>010</td><td>00085000000000000000</td><td align='right'>" + first + "</td>", page);
        Assert.Contains("<td>Образование</td>", page);

        var chart = b.Get("FormMapPlanChart.aspx?tip=1");
        Assert.Contains("<div class='chart-title'>Исполнение плана по расходам.</div><table class='chart-data BarChart'><tr><th></th><th>Исполнено</th><th>Запланировано</th><th>NAME</th></tr>", chart);
        // The procedure takes the colour key and the end date from user settings, and row 1 is
        // expected to be this region.
        var plan = Db.Query("EXEC VJ_REPORT_SAHALIN 15119440, '" + Db.Query("SELECT dbo.get_val('NASTR_END_DATE', 'DATE_VALUE', 0)").Rows[0][0] + "'");
        decimal proc = (decimal)plan.Rows[1]["PROC"];
        // PROC is printed in ru-RU form after the region name.
        Assert.Contains("<tr><th>Северный район  [" + proc.ToString(new System.Globalization.CultureInfo("ru-RU")) + "%]</th>", chart);
        string colour = new[] { "#FF0000", "#FF4000", "#FF8000", "#FFA000", "#FFC000", "#FFE000", "#FFFF00", "#E0FF00", "#C0FF00", "#80FF00", "#40FF00" }
            // The index is floor(ISP * 10 / PLAN) capped at 10. So 45 of 100 gives 4 and #FFC000,
            // and anything at or over plan gives the last colour.
            [Math.Min(10, (int)Math.Floor((decimal)plan.Rows[1]["ISP"] * 10 / (decimal)plan.Rows[1]["PLAN"]))];
        Assert.Matches("Северный район  \\[[^\\]]*\\]</th><td><span class='value'>[^<]*</span><div class='bar' style='background:" + colour, chart);
    }

    [Fact]
    public void PdaMap_RegionClickLeadsToMenu_BackgroundKeepsMap_AndIPhoneGetsTiles()
    {
        var b = new Browser { UserAgent = "ArmRukTests-Map/1.0" };
        b.SignIn("petrova", "petrova1", pda: true);
        // The map is a server-side image map, so a click sends its point as "x,y" in the query.
        Assert.Contains("<img src=\"http://127.0.0.1:8080/images/map/region.png\" ismap=\"ismap\" width=\"200\" height=\"150\" />", b.Get("pda.Map.aspx"));
        var r = b.Send(HttpMethod.Get, "pda.Map.aspx?160,40");
        // A point inside a region redirects to the menu with x and y as separate parameters.
        Assert.Equal("/pda.MapMenu.aspx?x=160&y=40", r.Headers.Location.ToString());
        var menu = b.Follow(r);
        Assert.Contains("Западный район (", menu);
        Assert.Contains("<UL class=\"mapmenu\"><LI class=\"cat lvl0\">Отчеты района</LI>", menu);
        // A background point returns a script that steps back in history, leaving the user on the
        // map.
        Assert.Contains("<script>window.history.go(-1);</script>", b.Follow(b.Send(HttpMethod.Get, "pda.Map.aspx?2,2")));
        b.SignIn("petrova", "petrova1");

        // An iPhone user agent gets the tile-based map in the menu.
        var phone = new Browser { UserAgent = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0) ArmRukTests" };
        phone.SignIn("petrova", "petrova1", pda: true);
        Assert.Contains("'pda.iMap.aspx'>Карта</a>", phone.Get("pda.ControlPanel.aspx"));
        var tiles = phone.Get("pda.iMap.aspx");
        Assert.Contains("var servmapWidth=200; var servmapHeight=150;", tiles);
        // The page lists the tile image paths for its script.
        Assert.Contains("['images/map/level2.pieces/x1y0.jpg','images/map/level2.pieces/x1y1.jpg']", tiles);
        // просмотр кусков - файл сценария: страница отдает его таким, каким он написан
        Assert.Contains("<script type=\"text/javascript\" src=\"pda.iMap.js\"></script>", tiles);
        // pda.iMap.js is read from the web folder under Site.Root, and the served script must
        // match the file text exactly.
        Assert.Equal(File.ReadAllText(Path.Combine(Site.Root, "web", "pda.iMap.js")), phone.Get("pda.iMap.js"));
        // The iPhone session uses the same click redirect as the plain PDA map.
        Assert.Equal("/pda.MapMenu.aspx?x=100&y=75", phone.Send(HttpMethod.Get, "pda.Map.aspx?100,75").Headers.Location.ToString());
        phone.SignIn("petrova", "petrova1");
    }
}
