/*
 * Checks the document list, print and signature pages against payment documents in the database.
 * The list test compares the first two pages with a query sorted the same way. The print test
 * follows the redirect to a generated frameset, its toolbar frame and the printed form for two
 * document kinds. The signature test reads existing signatures, then signs an unsigned document by
 * posting a value. It then checks that the value is stored and that the route moves on to its next
 * level.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class DocumentTests
{
    static readonly CultureInfo Ru = new("ru-RU");

    [Fact]
    public void DocList_ShowsChosenColumnsTwentyRowsAPage_AndPagesOn()
    {
        var b = Browser.SignedIn();
        // The document kind is passed by its link in s_objects, which is looked up by code.
        var type = Db.Query("SELECT link FROM s_objects WHERE code = 'PLAT_PORUCH'").Rows[0][0];
        // Sorted the way the page is expected to list them: latest first, then by number within a
        // day.
        var docs = Db.Query("SELECT P.link, P.number, P.date, P.sum_calc FROM pay_docs P WHERE P.part = 1 AND P.row = 3 ORDER BY P.date DESC, P.number");
        // More than two full pages, so the second page holds 20 rows and Rows[20] exists.
        Assert.True(docs.Rows.Count > 40);
        // base is one string holding the server and the database joined by a dot; the print pages
        // pass them on separately as Serv and Database.
        string url = "DocList.aspx?link=" + type + "&base=localhost.budget";
        var page = b.Get(url);
        Assert.Contains("<b>Платежные поручения</b>", page);
        Assert.Contains("<th class='rounded-first'>Номер</th><th>Дата</th><th>Сумма</th><th class='rounded-last'>Получатель</th>", page);
        Assert.Equal(20, Regex.Matches(page, "<tr class=\"row[01]\">").Count);
        var first = docs.Rows[0];
        // Number, date and sum each link to the print page, and the sum uses the ru-RU currency
        // format.
        Assert.Contains(string.Format(Ru, "<td><a href='DocPrint.aspx?link={0}&base=localhost.budget&docCode=PLAT_PORUCH'>{1}</a></td><td><a href='DocPrint.aspx?link={0}&base=localhost.budget&docCode=PLAT_PORUCH'>{2:dd.MM.yyyy}</a></td><td align='right'><a href='DocPrint.aspx?link={0}&base=localhost.budget&docCode=PLAT_PORUCH'>{3:C}</a></td>",
            first[0], first[1], first[2], first[3]), page);
        // The current page appears as a red span with its index, and other pages appear as tostart
        // links to their first row offset.
        Assert.Contains("<span style=\"color:red\">0</span> <a href=\"javascript:tostart(20)\">1</a>", page);

        // pagest 20 opens the second page at offset 20, which marks index 1 as current.
        var next = b.Follow(b.Post(url, page, ("ctl00$Content$pagest", "20")));
        Assert.Contains("<a href=\"javascript:tostart(0)\">0</a> <span style=\"color:red\">1</span>", next);
        Assert.Contains("DocPrint.aspx?link=" + docs.Rows[20][0] + "&", next);
        Assert.DoesNotContain("DocPrint.aspx?link=" + first[0] + "&", next);
        Assert.Contains("function tostart(n)", b.Get("pda." + url));
    }

    [Fact]
    public void DocPrint_OpensFramesetWithToolbar_AndPrintFormHoldsDocumentData()
    {
        var b = Browser.SignedIn();
        // Each pair is a document code and the row condition that selects documents of that kind.
        foreach (var (code, part) in new[] { ("PLAT_PORUCH", "row = 3"), ("INC_NOTICE", "row = 2") })
        {
            var doc = Db.Query("SELECT TOP 1 link, number, sum_calc FROM pay_docs WHERE part = 1 AND " + part + " AND date = '20261203'").Rows[0];
            // Send is used so the redirect can be inspected before it is followed.
            var r = b.Send(HttpMethod.Get, "DocPrint.aspx?link=" + doc[0] + "&base=localhost.budget&docCode=" + code);
            // The frameset file is named from the code and the link with an _fs suffix; the form
            // uses the same name with .htm.
            Assert.StartsWith("http://127.0.0.1:8080/TEMP/Report/" + code + doc[0] + "_fs.html?", r.Headers.Location.ToString());
            var frames = b.Follow(r);
            Assert.Contains("<frame src='http://127.0.0.1:8080/DocPrintTopFrame.aspx?Serv=localhost&Database=budget&ObjCode=" + code + "&Link=" + doc[0] + "'", frames);
            var form = b.Get("TEMP/Report/" + code + doc[0] + ".htm");
            Assert.Contains("№ " + doc[1] + "</td><td>от 03.12.2026</td>", form);
            // The amount's group separator is a non-breaking space, which the form writes as the
            // numeric entity &#160;.
            Assert.Contains(((decimal)doc[2]).ToString("#,0.00", Ru).Replace("\u00a0", "&#160;") + " руб.", form);
            var bar = b.Get("DocPrintTopFrame.aspx?Serv=localhost&Database=budget&ObjCode=" + code + "&Link=" + doc[0]);
            // The toolbar opens the signature page for the same document in the top window and
            // links back to the document list of its kind.
            Assert.Contains("top.location='http://127.0.0.1:8080/DocViewEDS.aspx?Serv=localhost&Database=budget&ObjCode=" + code + "&Link=" + doc[0] + "'", bar);
            Assert.Contains("DocList.aspx?link=" + Db.Query("SELECT link FROM s_objects WHERE code = '" + code + "'").Rows[0][0] + "&base=localhost.budget", bar);
        }
    }

    [Fact]
    public void DocViewEDS_ShowsSignaturesAndUnsignedRouteLevels_AndPostedSignatureJoinsThem()
    {
        var b = Browser.SignedIn();
        var doc = Db.Query("SELECT TOP 1 link, number FROM pay_docs WHERE part = 1 AND row = 3 AND date = '20261202'").Rows[0];
        string url = "DocViewEDS.aspx?Serv=localhost&Database=budget&ObjCode=PLAT_PORUCH&Link=" + doc[0];
        var page = b.Get(url);
        Assert.Contains("Документ: Платежные поручения №" + doc[1] + " от 02.12.2026", page);
        // Each signature row shows a status image, a time, a comment and a user; the expired
        // certificate gets the UNKNOWN image.
        Assert.Contains("src='images/signstatus_OK.gif'/></td><td>02.12.2026 10:00:00</td><td>Согласовано главным бухгалтером</td><td>petrova</td>", page);
        Assert.Contains("src='images/signstatus_UNKNOWN.gif'/></td><td>02.12.2026 11:00:00</td><td>Подпись с истекшим сертификатом</td><td>ivanov</td>", page);
        // text0 holds the same document description as the page header.
        Assert.Contains("var text0='Платежные поручения №" + doc[1] + " от 02.12.2026", page);

        // документ без подписей показывает маршрут, и его можно подписать
        var unsigned = Db.Query("SELECT TOP 1 link FROM pay_docs WHERE part = 1 AND row = 3 AND date < '20261201'").Rows[0][0];
        url = "DocViewEDS.aspx?Serv=localhost&Database=budget&ObjCode=PLAT_PORUCH&Link=" + unsigned;
        page = b.Get(url);
        // An unsigned route level has an empty user, the UNKNOWN image and the minimum date in the
        // time column.
        Assert.Contains("src='images/signstatus_UNKNOWN.gif'/></td><td>01.01.1900 0:00:00</td><td>Первая подпись: руководитель</td><td></td>", page);
        Assert.Contains("var text0='Платежные поручения №", page);
        // The posted value is stored as given. After signing, the first route level gives way to
        // the new signature row and the second level stays unsigned.
        page = b.Follow(b.Post(url, page, ("ctl00$Content$Sign", "ARMSIGN-0badf00d-99")));
        Assert.Contains("<td>Подписано в АРМ руководителя</td><td>ivanov</td>", page);
        Assert.Contains("<td>Вторая подпись: главный бухгалтер</td><td></td>", page);
        Assert.DoesNotContain("Первая подпись", page);
        Assert.Equal("ARMSIGN-0badf00d-99", Db.Query("SELECT signature FROM doc_signs WHERE doc_link = " + unsigned).Rows[0][0]);

        // The PDA page shows the same signature and loads the signing script.
        var pda = b.Get("pda." + url);
        Assert.Contains("<td>Подписано в АРМ руководителя</td><td>ivanov</td>", pda);
        Assert.Contains("/sign/sign.js", pda);
    }
}
