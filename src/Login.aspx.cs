/*
 * Sign-in page that empties the session on every load. On postback it checks the user name and
 * password through LoginManager against the server and database from appSettings. On success it
 * stores the screen size cookies, adds or removes the browser's user agent in the PDA list to
 * match the checkbox, and redirects to the PDA or full control panel. On failure it shows the
 * returned text. On first load it fills in the user name from the client cookie.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.ApplicationBlocks.Data;

namespace Allabex.Web.ArmRuk
{
    public partial class LogIn : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            pageTitle.Text = string.Format("{0}", "::: Мобильный центр управления бюджетом. Регистрация в системе.");

            // обнуляем сессию
            Session.RemoveAll();
            String err = Request.QueryString["err"];
            // Only err=Auth produces a notice; any other value leaves lbInfo unchanged.
            switch (err)
            {
                case "Auth":
                    lbInfo.Text = "Произошел сброс сессии. Необходимо подключиться заново";
                    break;
            }

            if (Page.IsPostBack)
            {
                // An empty or null result means success; any other text is the error to show.
                string auth = Authorize(tbUser.Text, tbPassword.Text);
                if (String.IsNullOrEmpty(auth))
                {
                    if (Request.Browser.Cookies)
                    {
                        // ScrWidth and ScrHeight are hidden fields filled on the client.
                        // pda.SumItemization reads these cookies to size its output.
                        Response.SetCookie(new HttpCookie("ScrWidth", ScrWidth.Value));
                        Response.SetCookie(new HttpCookie("ScrHeight", ScrHeight.Value));
                    }
                    if (PDAMode.Checked)
                    {
                        // The agent list changes only when the mode actually switches, so repeat
                        // logins in the same mode leave it untouched.
                        if (!Base.Vars.User.IsPDA)
                        {
                            PdaUserAgentsManager.AddPdaUserAgent(System.Web.HttpContext.Current.Request.UserAgent);
                            Base.Vars.User.IsPDA = true;
                        }
                        // Response.Redirect ends the response here, so the code after this branch
                        // runs only on a failed or first load.
                        Response.Redirect("pda.ControlPanel.aspx");
                    }
                    else
                    {
                        if (Base.Vars.User.IsPDA)
                        {
                            PdaUserAgentsManager.RemovePdaUserAgent(System.Web.HttpContext.Current.Request.UserAgent);
                            Base.Vars.User.IsPDA = false;
                        }
                        Response.Redirect("ControlPanel.aspx");
                    }
                }
                else
                {
                    lbInfo.Text = auth;
                }
            }
            else
                PDAMode.Checked = Base.Vars.User.IsPDA;

            if (Request.Browser.Cookies && !this.IsPostBack)
            {
                HttpCookie _client_info = Request.Cookies[Base.Constants.CookieName];
                tbUser.Text = _client_info == null ? "" : _client_info.Values["user"];
            }
            tbPassword.TextMode = TextBoxMode.Password;
        }
        public string Authorize(string name, string pass)
        {
            string server = ConfigurationManager.AppSettings["server"];
            string database = ConfigurationManager.AppSettings["database"];

            // Leading and trailing spaces are dropped from both name and password before the
            // check.
            return LoginManager.Login(name.Trim(), pass.Trim(), database, server);
        }
    }
}
