/*
 * Handles sign-in. Login rejects names on the configured disabled list, records the credentials on
 * Base.Vars.User and checks that a connection opens. It then reads the database user id, runs
 * Base.Init, writes a cookie, logs the entry and caches the user. Callers get an empty string on
 * success and a message otherwise. The second overload takes server and database from application
 * settings, and HTMLInfoApplication builds an HTML info table from the stored user's server and
 * database.
 */
using System;
using System.Configuration;
using System.Web;
using System.Security;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;

namespace Allabex.Web.ArmRuk
{
    public class LoginManager
    {
        //Алгоритм авторизации
        public static string Login(string name, string pass, string database, string server)
        {
            if (IsDisabledUser(name))
            {
                return "Данному пользователю запрещен вход в комплекс.";
            }

            // The credentials are stored before the connection test and stay on Base.Vars.User
            // even when the test fails.
            Base.Vars.User.Name = name;
            Base.Vars.User.Password = pass;
            Base.Vars.User.DataBase = database;
            Base.Vars.User.SqlServer = server;
            if (!TestConnection())
            {
                return "Отказано в доступе. Проверьте имя пользователя и пароль, либо обратитесь к администратору.";
            }

            // user_id(suser_sname()) yields the current login's user id in the connected database.
            // It is read before Base.Init runs and before the cookie is written.
            Base.Vars.User.UID = SqlCommon.GetScalar("select user_id(suser_sname())");
            Base.Init();

            // задача записи куки пользователя
            WriteCookie(name, server, database);
            Logger.Info("Вход в комплекс");
            WBCache.Set(Base.Vars.User, "user");

            return "";
        }

        public static string Login(string name, string pass, string realServerAddress)
        {
            // Both values come from appSettings; a missing key passes null for that argument.
            string server = System.Configuration.ConfigurationManager.AppSettings["server"];
            string database = System.Configuration.ConfigurationManager.AppSettings["database"];

            return Login(name, pass, database, server);
        }

        //Ведение куки пользователей
        private static void WriteCookie(string name, string server, string database)
        {
            // Written only when the browser reports cookie support. It holds user, server and
            // database but not the password, and it expires 20 days from now.
            if (HttpContext.Current.Request.Browser.Cookies)
            {
                Logger.Info("Пишем куку");
                HttpCookie cookie = new HttpCookie(Base.Constants.CookieName);
                cookie.Values.Add("user", name);
                cookie.Values.Add("server", server);
                cookie.Values.Add("database", database);
                cookie.Expires = DateTime.Now.AddDays(20);
                HttpContext.Current.Response.Cookies.Add(cookie);                
                Logger.Info("Записали куку");
            }
        }

        //Проверяет, можно ли войти в систему
        public static bool TestConnection()
        {
            try
            {
                // Opening and disposing a connection is the whole check; any exception is logged
                // and reported as false.
                using (SqlCommon.NewSqlConnection()) { }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка авторизации.", ex);
                return false;
            }
        }

        private static bool IsDisabledUser(string name)
        {
            // disabledUsers is a comma list matched case-insensitively without trimming, so "a, b"
            // blocks "a" and " b" but not "b".
            if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["disabledUsers"]))
            {
                string[] usrs = System.Configuration.ConfigurationManager.AppSettings["disabledUsers"].Split(',');
                foreach (string usr in usrs)
                {
                    if (string.Compare(usr, name, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static string HTMLInfoApplication
        {
            get
            {
                string str = "<table>";
                str += string.Format("<tr><td>Разработчик</td><td>{0}</td></tr>", "Примерсофт");
                str += string.Format("(build {0})</td></tr>", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                str += string.Format("<tr><td>Сервер</td><td>{0}</td></tr>", Base.Vars.User.SqlServer);
                str += string.Format("<tr><td>База данных</td><td>{0}</td></tr>", Base.Vars.User.DataBase);
                str += string.Format("<tr><td>Телефон</td><td>{0}</td></tr>", "+7 (000) 000-00-00");
                str += string.Format("<tr><td>E-MAIL</td><td>{0}</td></tr>", "budjet@allabex.ru");
                str += string.Format("<tr><td>WWW</td><td>{0}</td></tr>", "http://www.allabex.ru");
                // Every backslash in the finished markup is doubled, so a server name HOST\SQL
                // appears as HOST\\SQL.
                str = str.Replace("\\", "\\\\");
                return str;
            }
        }
    }
}
