/*
 * Holds the application's constants and per-session settings, and prepares those settings on first
 * use. Session state lives in the static synchronized Trash table under "SessionVars_" plus the
 * session id, so Vars hands back the same VarsClass on every request of one session. Pages call
 * CheckConnection at the start of a request. It redirects to the login page when
 * LoginManager.TestConnection fails. Otherwise it runs Init while Params is still null, which
 * loads the settings row and the user-agent flags.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Microsoft.Win32;

namespace Allabex.Web.ArmRuk
{
    public class Base
    {
        #region Static

        public static class Constants
        {
            public const string CookieName = "userSettings";
            public const string Author = "Пример-Софт";
            public const string AuthorPhone = "+7 (000) 000-00-00";
            public const string AuthorEmail = "budget@vendor.example";
            public const string AuthorHttp = "http://www.vendor.example";
            public const string AppName = "Мобильный центр управления бюджетом";
            public const string AppNameEng = "ARMRUK";
            public const string Namespace = "Allabex.Web.ArmRuk";
            public const string Version = "3.5.0.2";
        }

        /// <summary>
        /// Created lazily: when the entry is missing or holds something other than a VarsClass, a
        /// new one is stored first. Nothing in this class removes entries, so the table gains one
        /// per new session id.
        /// </summary>
        public static VarsClass Vars
        {
            get
            {
                string SessionName = "SessionVars_" + HttpContext.Current.Session.SessionID;
                if (!(Base.Trash[SessionName] is VarsClass))
                    Base.Trash[SessionName] = new VarsClass();
                return Base.Trash[SessionName] as VarsClass;
                
            }
        }

        public static Hashtable Trash = Hashtable.Synchronized(new System.Collections.Hashtable());

        public static string GetAppSetting(string Key)
		{
			// A missing key yields "" rather than null, which is why callers compare the result
			// with "".
			return ConfigurationManager.AppSettings[Key] ?? "";
		}

        public static void FatalError(string Err)
        {
            Logger.Fatal(Err);

            throw new Exception(Err);
        }

        public static void Init()
        {
            // Настройки

            DataTable dt = SqlCommon.ExecuteDataTable("SELECT TOP 1 * FROM armNastr");
            // Settings are applied only when exactly one row comes back; otherwise Params stays
            // null and the next CheckConnection runs Init again.
            if (dt != null && dt.Rows.Count == 1)
            {
                Base.Vars.Params = dt.Rows[0];
                Base.Vars.ParseSvodBase();
            }
            string ret = SqlCommon.ExecuteScalar("SELECT count(*) FROM armReportsFromCP");
            // Any result other than the string "0" turns on ShowReportsFromCP, including a null
            // result.
            if (ret != "0")
            {
                Base.Vars.ShowReportsFromCP = true;
            }

            // Пользователь

            Vars.User.IsPDA = PdaUserAgentsManager.IsPdaUserAgent(HttpContext.Current.Request.UserAgent);
            Vars.User.IsIPhone = HttpContext.Current.Request.UserAgent.IndexOf("iPhone", StringComparison.Ordinal) > 0;
        }

        public static void CheckConnection()
        {
            if (!LoginManager.TestConnection())
            {
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.Redirect("Login.aspx?err=Auth");
                HttpContext.Current.ApplicationInstance.CompleteRequest();
                // The return keeps Init from running for a request whose connection test failed.
                return;
            }

            if (Vars.Params == null)
                Init();
        }
        #endregion
    }
}
