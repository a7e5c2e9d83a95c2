/*
 * Site starts the web site with start.sh once for the xUnit collection named site and stops it
 * afterwards. Browser is an HTTP client that keeps cookies, leaves redirects to the caller and
 * posts ASP.NET forms. Db runs SQL against the site's database for setup and checks. Every test
 * class joins that collection, so all of them share one running site and run one after another
 * rather than in parallel.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ArmRuk.Tests;

/// <summary>Сайт, запущенный командой из README (start.sh), на время всех тестов</summary>
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:8080/";
    public static readonly string Root = FindRoot();
    readonly Process process;

    /// <summary>
    /// Climbs up from the test binary's folder until it finds start.sh.
    /// </summary>
    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public Site()
    {
        using (var probe = new HttpClient())
        {
            // Any reply on the port means another site is already running, so startup stops. A
            // refused connection surfaces from Wait as an AggregateException and is the expected
            // case.
            try { probe.GetAsync(Url).Wait(); throw new InvalidOperationException("Порт 8080 занят: остановите запущенный сайт"); }
            catch (AggregateException) { }
        }
        // setsid gives the script its own process group, whose id is the script's pid, so Dispose
        // can signal the whole group.
        process = Process.Start(new ProcessStartInfo("setsid", "bash start.sh") { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true });
        // Both streams must be drained so the script cannot block on a full pipe; stdout is
        // dropped and stderr is echoed.
        process.OutputDataReceived += (_, e) => { };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        using var client = new HttpClient();
        // Polls the login page once a second for up to 300 tries. Refused connections are retried,
        // and startup aborts if the script exits.
        for (int i = 0; i < 300; i++)
        {
            try
            {
                if (client.GetAsync(Url + "Login.aspx").Result.StatusCode == HttpStatusCode.OK) return;
            }
            catch (AggregateException) { }
            if (process.HasExited) throw new InvalidOperationException("start.sh завершился");
            Thread.Sleep(1000);
        }
        throw new TimeoutException("Сайт не ответил за 5 минут");
    }

    public void Dispose()
    {
        // kill with a negative id sends SIGTERM to the whole process group, then waits up to 20
        // seconds for the script to end.
        Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        process.WaitForExit(20000);
    }
}

[CollectionDefinition("site")]
public sealed class SiteCollection : ICollectionFixture<Site> { }

/// <summary>Браузер: куки, без автоматических переходов, отправка форм ASP.NET</summary>
public sealed class Browser
{
    readonly HttpClient http;
    public readonly CookieContainer Cookies = new();
    public string UserAgent = "Mozilla/5.0 (X11; Linux x86_64) ArmRukTests";

    public Browser()
    {
        // Automatic redirects are off so tests can assert on 302 Location headers; Follow handles
        // them when a test wants the final page.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Url) };
    }

    public HttpResponseMessage Send(HttpMethod method, string url, HttpContent content = null, string ajaxMethod = null)
    {
        var req = new HttpRequestMessage(method, url) { Content = content };
        // TryAddWithoutValidation passes any agent string through without header parsing.
        req.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
        if (ajaxMethod != null) req.Headers.Add("X-AjaxPro-Method", ajaxMethod);
        return http.SendAsync(req).Result;
    }

    /// <summary>GET с переходами по Location; возвращает текст последней страницы</summary>
    public string Get(string url) => Follow(Send(HttpMethod.Get, url));

    public string Follow(HttpResponseMessage r)
    {
        // Follows at most 10 redirects with status 301 or 302, always with GET, then records the
        // final URL.
        for (int i = 0; i < 10 && (int)r.StatusCode is 301 or 302; i++)
            r = Send(HttpMethod.Get, r.Headers.Location.ToString());
        LastUrl = r.RequestMessage.RequestUri.ToString();
        return r.Content.ReadAsStringAsync().Result;
    }

    public string LastUrl;

    /// <summary>Ширина картинки GIF (заглушки, по которой щелкают)</summary>
    public int GifWidth(string url) => BitConverter.ToUInt16(Send(HttpMethod.Get, url).Content.ReadAsByteArrayAsync().Result, 6);

    /// <summary>Отправить форму страницы page (со скрытыми полями) с данными fields</summary>
    public HttpResponseMessage Post(string url, string page, params (string Name, string Value)[] fields)
    {
        var data = new Dictionary<string, string>();
        // Copies the page's hidden inputs, such as view state, so the post passes ASP.NET checks;
        // the regex needs the attributes in the order type, name, id, value.
        foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            data[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
        // Given fields are applied last, so they override hidden ones such as __EVENTTARGET.
        foreach (var (n, v) in fields) data[n] = v;
        return Send(HttpMethod.Post, url, new FormUrlEncodedContent(data));
    }

    public HttpResponseMessage SignIn(string user, string password, bool pda = false)
    {
        var page = Get("Login.aspx");
        // Screen size and button value fill in what the login form submits.
        var fields = new List<(string, string)> { ("tbUser", user), ("tbPassword", password), ("ScrWidth", "1280"), ("ScrHeight", "1024"), ("btOk", "Войти") };
        if (pda) fields.Add(("PDAMode", "on"));
        return Post("Login.aspx", page, fields.ToArray());
    }

    public static Browser SignedIn(string user = "ivanov", string password = "ivanov1")
    {
        var b = new Browser();
        // Any status other than 302 fails the calling test right here.
        Assert.Equal(HttpStatusCode.Found, b.SignIn(user, password).StatusCode);
        return b;
    }
}

/// <summary>База замены SQL Server: проверочные запросы и настройка установки</summary>
public static class Db
{
    /// <summary>
    /// Pooling is off, so each call opens and closes its own connection.
    /// </summary>
    const string Conn = "server=127.0.0.1;uid=ivanov;pwd=ivanov1;database=budget;Pooling=false";

    public static System.Data.DataTable Query(string sql)
    {
        using var c = new System.Data.SqlClient.SqlConnection(Conn);
        var t = new System.Data.DataTable();
        // Fill opens and closes the connection itself, so no Open call is needed here.
        new System.Data.SqlClient.SqlDataAdapter(sql, c).Fill(t);
        return t;
    }

    public static void Exec(string sql)
    {
        using var c = new System.Data.SqlClient.SqlConnection(Conn);
        c.Open();
        new System.Data.SqlClient.SqlCommand(sql, c).ExecuteNonQuery();
    }
}
