/*
 * Signs in through the login form and checks the redirect target, the remembered form values, the
 * site log and the refusal messages. Each refusal and redirect check uses a new Browser, so
 * cookies from an earlier sign-in cannot affect it.
 */
using System.Net;
using Xunit;

namespace ArmRuk.Tests;

[Collection("site")]
public class SignInTests
{
    [Fact]
    public void SignIn_GoesToPanel_RemembersName_AndRefusesWrongOrDisabledUsers()
    {
        var b = new Browser();
        var r = b.SignIn("ivanov", "ivanov1");
        // A successful sign-in answers 302 to the desktop panel, and afterwards the login page
        // fills in the user name.
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        Assert.Equal("/ControlPanel.aspx", r.Headers.Location.ToString());
        Assert.Contains("value=\"ivanov\"", b.Get("Login.aspx"));
        // The sign-in is also written to the log file under the site root.
        Assert.Contains("Вход в комплекс", File.ReadAllText(Path.Combine(Site.Root, "web/logs/armruk.log")));

        var wrong = new Browser().SignIn("ivanov", "nope").Content.ReadAsStringAsync().Result;
        Assert.Contains("Отказано в доступе. Проверьте имя пользователя и пароль", wrong);
        var disabled = new Browser().SignIn("guest", "guest1").Content.ReadAsStringAsync().Result;
        Assert.Contains("Данному пользователю запрещен вход в комплекс.", disabled);
    }

    [Fact]
    public void PdaBox_AddsAndRemovesUserAgent()
    {
        string agents = Path.Combine(Site.Root, "web/App_Data/PdaUserAgents.xml");
        // A distinctive user agent makes its entry in the PDA list easy to find. Signing in with
        // the PDA box adds the agent and leads to the pda panel, while signing in without the box
        // removes it and leads to the desktop panel.
        var b = new Browser { UserAgent = "ArmRukTests-Phone/1.0" };
        Assert.Equal("/pda.ControlPanel.aspx", b.SignIn("petrova", "petrova1", pda: true).Headers.Location.ToString());
        Assert.Contains("ArmRukTests-Phone/1.0", File.ReadAllText(agents));
        // For an agent that is in the list, the login page ticks the PDA box.
        Assert.Contains("checked=\"checked\"", b.Get("Login.aspx"));
        Assert.Equal("/ControlPanel.aspx", b.SignIn("petrova", "petrova1").Headers.Location.ToString());
        Assert.DoesNotContain("ArmRukTests-Phone/1.0", File.ReadAllText(agents));
    }

    [Fact]
    public void RootAndPagesWithoutSignIn_LeadToLoginPage()
    {
        var b = new Browser();
        var root = b.Send(HttpMethod.Get, "/");
        Assert.Equal("/Login.aspx", root.Headers.Location.ToString());
        var login = b.Follow(root);
        Assert.Contains("<title>::: Мобильный центр управления бюджетом. Регистрация в системе.</title>", login);
        Assert.Contains("name=\"tbPassword\"", login);

        var r = b.Send(HttpMethod.Get, "ControlPanel.aspx");
        // A protected page opened without a session redirects with err=Auth, which the login page
        // shows as the session-reset message.
        Assert.Equal("/Login.aspx?err=Auth", r.Headers.Location.ToString());
        Assert.Contains("Произошел сброс сессии. Необходимо подключиться заново", b.Follow(r));
    }
}
