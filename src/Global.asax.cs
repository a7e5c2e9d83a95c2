/*
 * Sets each new session's Base.Vars.User from WBCache, or to a new UserID. Turns every unhandled
 * error into its innermost exception, logs it, and answers with a short HTML page and status 400.
 * The remaining handlers are empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace Allabex.Web.ArmRuk
{
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // The as-cast yields null when the cache entry is missing or is not a UserID. The new
            // UserID then fills itself from session values.
            Base.Vars.User = WBCache.Get("user") as UserID;
            if (Base.Vars.User==null)
                Base.Vars.User = new UserID();
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            Exception err = Server.GetLastError();
            // Walks to the innermost exception so the page shows the root cause rather than the
            // wrapper that reached the application.
            while (err.InnerException != null)
                    err = err.InnerException;
            string html = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\">"+
                "<html><head><title>Мобильный центр управления бюджетом - Ошибка</title></head><meta name=\"viewport\" content=\"width=240\" />" + 
                            "<body><font style='color:red;font-weight:bold'>{0}</font></body></html>";
            // стек вызовов - в журнал, пользователю только сообщение
            Logger.Error(err.Message, err);
            // The message is HTML-encoded before it is placed in the page markup.
            Response.Write(String.Format(html, HttpUtility.HtmlEncode(err.Message)));
            Response.StatusCode = 400;
            // Clearing the error keeps ASP.NET from replacing this response with its own error
            // page.
            Server.ClearError();
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
