/*
 * Drives the account pages through a signed-in Browser and checks the HTML against rows read
 * straight from the database with Db. The dictionary test compares the paged, filtered picker with
 * the rows of one stored procedure. The statement test compares per-day rows and the total with
 * sums of executed payment documents, and changes two tables inside try/finally so that later
 * tests see the original data. The PDA test signs in with its own user agent and checks that the
 * PDA pages link to each other.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

/// <summary>
/// Tests in the "site" xUnit collection do not run in parallel with each other. These tests rely on
/// that because they change shared database rows and the user's working date.
/// </summary>
[Collection("site")]
public class AccountTests
{
    static readonly CultureInfo Ru = new("ru-RU");

    [Fact]
    public void Dictionary_FiltersByAccountPrefix_AndPagesTwentyRows()
    {
        var b = Browser.SignedIn();
        Assert.Contains("<a href='AccState.aspx?varn=301'>Лицевые счета получателей бюджетных средств</a>", b.Get("AccStateList.aspx"));
        // The page is expected to list these rows in the same order, so Rows[0] and Rows[20] are
        // the first entries of pages one and two.
        var accounts = Db.Query("EXEC dict_state_list 301");
        Assert.True(accounts.Rows.Count > 20);
        string url = "Dictionary.aspx?type=acc&varn=301&Opener=AccState.aspx";
        var page = b.Get(url);
        // Each row carries exactly one retrow link, so counting the links counts rows, and a page
        // holds at most 20.
        Assert.Equal(20, Regex.Matches(page, "javascript:retrow").Count);
        var first = accounts.Rows[0];
        // retrow receives ACCOUNT, BACCOUNT and CORR joined by commas, while the visible link text
        // is CACCOUNT.
        Assert.Contains($"<a href=\"javascript:retrow('{first["ACCOUNT"]},{first["BACCOUNT"]},{first["CORR"]}')\">{first["CACCOUNT"]}</a>", page);
        Assert.Contains("<a href=\"javascript:tostart(20)\">1</a>", page);

        // Sending pagest 0 together with the prefix starts the filtered list from its first row.
        var filtered = b.Follow(b.Post(url, page, ("ctl00$Content$filt", "03202"), ("ctl00$Content$pagest", "0")));
        var expected = accounts.Rows.Cast<System.Data.DataRow>().Where(r => ((string)r["CACCOUNT"]).StartsWith("03202")).ToList();
        Assert.Equal(expected.Count, Regex.Matches(filtered, "javascript:retrow").Count);
        // The ">" anchors the match on link text, so no account under the neighbouring prefix may
        // appear.
        Assert.DoesNotContain(">03201", filtered);

        var second = b.Follow(b.Post(url, page, ("ctl00$Content$pagest", "20")));
        // Expecting the total minus 20 here also requires the procedure to return at most 40 rows;
        // with more, this page would be capped at 20.
        Assert.Equal(accounts.Rows.Count - 20, Regex.Matches(second, "javascript:retrow").Count);
        Assert.Contains(">" + accounts.Rows[20]["CACCOUNT"] + "</a>", second);
        Assert.Contains("function retrow(v)", b.Get("pda." + url));
    }

    [Fact]
    public void AccState_ShowsBalancesAndTurnoversWithTotals_AndRejectsMalformedChoice()
    {
        var b = Browser.SignedIn();
        // Opening the panel with a date sets the day the statement runs up to, and the expected
        // query below uses the same upper bound.
        b.Get("ControlPanel.aspx?date=04.12.2026");
        var acc = Db.Query("SELECT link, corr, caccount FROM acc_dict WHERE corr = 7").Rows[0];
        // v has three comma-separated parts: the account link, 1 and the correspondent; the
        // two-part value at the end of the test is rejected.
        var page = b.Get($"AccState.aspx?varn=301&v={acc[0]},1,{acc[1]}");
        Assert.Contains("value=\"" + acc[2] + "\"", page);
        Assert.Contains(">Школа №5</span>", page);
        Assert.Contains("<th class=\"row0\">Дата</th><th class=\"row0\">Входящий остаток</th><th class=\"row0\">Списано</th><th class=\"row0\">Поступило</th><th class=\"row0\">Исходящий остаток</th>", page);
        var ops = Db.Query("SELECT date, sum(sum_calc) FROM pay_docs WHERE corr3 = 7 AND exec = 1 AND date <= '20261204' GROUP BY date ORDER BY date");
        // There is one table row per date with an executed payment, and the rows alternate between
        // the row0 and row1 classes.
        Assert.Equal(ops.Rows.Count, Regex.Matches(page, "<tr class=\"row[01]\"><td>").Count);
        decimal credit = ops.Rows.Cast<System.Data.DataRow>().Sum(r => (decimal)r[1]);
        string total = Regex.Match(page, "<tr class=\"row_sum\">.*?</tr>").Value;
        Assert.Contains("<td style=\"text-align:right\">" + credit.ToString("#,0.00", Ru) + "</td>", total);
        // The credit total goes in the total row, which also holds an empty cell.
        Assert.Contains("<td>&nbsp;</td>", total);

        // строки другой ведомости, оставшиеся от ее сбоя, в эту не попадают; имя учреждения - текст
        Db.Exec("INSERT INTO Sys_Control_Corr_Acc VALUES ('758D9D02-142E-405D-AB85-1DD39E30C394', 1, 1, 8)");
        Db.Exec("UPDATE s_corr SET sname = 'Школа №5 <филиал>' WHERE link = 7");
        try
        {
            // The leftover row must not add rows, and the angle brackets in the name must come
            // back HTML-encoded.
            page = b.Get($"AccState.aspx?varn=301&v={acc[0]},1,{acc[1]}");
            Assert.Equal(ops.Rows.Count, Regex.Matches(page, "<tr class=\"row[01]\"><td>").Count);
            Assert.Contains(">Школа №5 &lt;филиал&gt;</span>", page);
        }
        finally
        {
            // Both tables are restored even when an assertion fails, so other tests see the
            // original data.
            Db.Exec("DELETE FROM Sys_Control_Corr_Acc");
            Db.Exec("UPDATE s_corr SET sname = 'Школа №5' WHERE link = 7");
        }

        // The PDA page shows the account in a read-only input. The two Replace calls turn
        // value="X" readonly into >X<, so the same check used for link text applies.
        Assert.Contains(">" + acc[2] + "<", b.Get($"pda.AccState.aspx?varn=301&v={acc[0]},1,{acc[1]}").Replace("value=\"", ">").Replace("\" readonly", "<"));
        var bad = b.Send(HttpMethod.Get, "AccState.aspx?varn=301&v=1,2");
        Assert.Contains("Некорректные входные параметры.", bad.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void PdaStatementList_LeadsToPdaAccountState_WhoseFieldOpensPdaDictionary()
    {
        var b = new Browser { UserAgent = "ArmRukTests-Acc/1.0" };
        b.SignIn("ivanov", "ivanov1", pda: true);
        Assert.Contains("<a href='pda.AccState.aspx?varn=301'>Лицевые счета получателей бюджетных средств</a>", b.Get("pda.AccStateList.aspx"));
        // The script builds the dictionary URL from the current varn. The URL is HTML-encoded
        // because it sits inside an attribute.
        Assert.Contains("pda.Dictionary.aspx?type=acc&amp;varn=&#39; + varn + &#39;&amp;Opener=pda.AccState.aspx", b.Get("pda.AccState.aspx?varn=301"));
        // Signs in again without the PDA flag before the test ends.
        b.SignIn("ivanov", "ivanov1");
    }
}
