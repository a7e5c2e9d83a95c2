/*
 * Holds per-application settings: base URLs built from the request, connection strings, and
 * display flags read from a parameters DataRow. The constructor derives the scheme, host,
 * application URL and physical directory from the current HTTP request. Most flag properties read
 * Params and return a default when no row is set. ParseSvodBase splits the row's svodBase value
 * into the server and database used by SvodConnectionString, so it must run after Params is
 * assigned. The connection strings take credentials and servers from Base.Vars, but pooling and
 * timeout from this instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.Web.ArmRuk
{
    public class VarsClass
    {    
        private string svodServer = "";
        private string svodDatabase = "";
        /// <summary>
        /// These strings go verbatim into the connection string: pooling off, a 5-second connect
        /// timeout, and "false" as Trusted_Connection.
        /// </summary>
        private string ispooling = "false";
        private string connectionTimeout = "5";
        private int commandTimeout = 100;
        private string connectionType = "false";
        /// <summary>
        /// A batch of SET statements, including read-uncommitted isolation and NOCOUNT, kept for
        /// callers to run on new connections.
        /// </summary>
        private string connStartSQL = "SET ANSI_NULLS ON " +
"SET ARITHABORT ON " +
"SET CONCAT_NULL_YIELDS_NULL ON " +
"SET ANSI_PADDING ON " +
"SET ANSI_WARNINGS ON " +
"SET NUMERIC_ROUNDABORT OFF " +
"SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED " +
"SET NOCOUNT ON";

        private string baseUrl;
        private string baseHost;
        private string baseDir;
        private UserID userID;
        public VarsClass()
        {
            string http_mode = "http";
            string host = "";
            string ss = "";

            // Because of short-circuit evaluation, ss holds the HTTPS header when present and
            // FRONT_END_HTTPS otherwise. Any value containing "on" in any case switches to https.
            if ((ss = System.Web.HttpContext.Current.Request.Headers["HTTPS"]) != null ||
                (ss = System.Web.HttpContext.Current.Request.Headers["FRONT_END_HTTPS"]) != null)
            {
                if (ss.IndexOf("on", StringComparison.OrdinalIgnoreCase)>=0)
                    http_mode = "https";
            }

            if ((host = System.Web.HttpContext.Current.Request.Headers["X-Forwarded-Host"]) != null)
            {
                // Spaces are removed and only the first host before a comma is kept. For example,
                // "hostA, hostB" gives "hostA". A leading comma (k = 0) keeps the whole string.
                host = host.Replace(" ", "");
                int k = host.IndexOf(',');
                if (k > 0)
                    host = host.Substring(0, k);
            }
            else
            {
                host = System.Web.HttpContext.Current.Request.Headers["HOST"];
            }


            BaseHost = String.Format("{0}://{1}", http_mode, host);
            BaseURL = String.Format("{0}://{1}{2}", http_mode, host, System.Web.HttpContext.Current.Request.ApplicationPath);
            if (BaseURL[BaseURL.Length - 1] != '/')
                BaseURL += '/';
            // This is the physical directory of the current request's path, not necessarily the
            // application root.
            BaseDir = System.Web.HttpContext.Current.Server.MapPath(".");
        }

        public string BaseURL { get { return baseUrl; } set { baseUrl = value; } }
        public string BaseHost { get { return baseHost; } set { baseHost = value; } }
        public string BaseDir { get { return baseDir; } set { baseDir = value; } }
        public UserID User { get { return userID; } set { userID = value; } }
        public string IsPooling { get { return ispooling; } set { ispooling = value; } }
        public string ConnectionTimeout { get { return connectionTimeout; } set { connectionTimeout = value; } }
        public int CommandTimeout { get { return commandTimeout; } set { commandTimeout = value; } }
        public string ConnectionType { get { return connectionType; } set { connectionType = value; } }
        public string ConnStartSQL { get { return connStartSQL; } set { connStartSQL = value; } }

        public string ConnectionString
        {
            get
            {
                // Connection Lifetime=600 limits how long a pooled connection is reused, in
                // seconds.
                return string.Format("server = {0}; uid = {1}; pwd = {2}; database = {3}; Pooling = {4}; Connect Timeout={5}; Application Name={6}; Connection Lifetime=600; Trusted_Connection={7}",
                Base.Vars.User.SqlServer, Base.Vars.User.Name, Base.Vars.User.Password, Base.Vars.User.DataBase, IsPooling, connectionTimeout, Base.Constants.AppNameEng, ConnectionType);
            }
        }

        public string SvodConnectionString
        {
            get
            {
                return string.Format("server = {0}; uid = {1}; pwd = {2}; database = {3}; Pooling = {4}; Connect Timeout={5}; Application Name={6}; Connection Lifetime=600; Trusted_Connection={7}",
                Base.Vars.SvodServer, Base.Vars.User.Name, Base.Vars.User.Password, Base.Vars.SvodDatabase, IsPooling, connectionTimeout, Base.Constants.AppNameEng, ConnectionType);
            }
        }

        DataRow drParams;

        public DataRow Params
        {
            get { return drParams; }
            set { drParams = value; }
        }

        public string ArmForReports
        {
            get
            {
                if (drParams != null)
                    return drParams["ArmForReports"] as string;
                return null;
            }
        }

        public string BksBase
        {
            get
            {
                if (drParams != null)
                    return drParams["BksBase"] as string;
                return null;
            }
        }
        public string ReportDir
        {
            get
            {
                if (System.Configuration.ConfigurationManager.AppSettings != null)
                {
                    string s = System.Configuration.ConfigurationManager.AppSettings["reportdir"];
                    // An unset or empty "reportdir" app setting falls back to the Report folder
                    // under BaseDir.
                    if (string.IsNullOrEmpty(s))
                    {
                        s = BaseDir + "\\Report";
                    }

                    return s;
                }

                return null;
            }
        }

        public string region
        {
            get
            {
                if (drParams != null)
                    return drParams["region"] as string;
                return null;
            }
        }

        public bool ShowWeather
        {
            get
            {
                // A missing row or a DBNull value both give false.
                return drParams != null && drParams["ShowWeather"] != DBNull.Value && Convert.ToBoolean(drParams["ShowWeather"]);
            }
        }

        public string WeatherHTML
        {
            get
            {
                if (drParams != null)
                    return drParams["WeatherInformer"] as string;
                return null;
            }
        }

        public string PathForStorageReports
        {
            get
            {
                if (drParams != null)
                    return drParams["PathForStorageReports"] as string;
                return null;
            }
        }

        public int ControlPanelType
        {
            get
            {
                // A direct cast, so the column must hold a boxed int. A DBNull value raises
                // InvalidCastException.
                if (drParams != null)
                    return (int)drParams["ControlPanel"];
                return 0;
            }
        }

        public string MainAcc
        {
            get
            {
                if (drParams != null)
                    return drParams["MainAcc"] as string;
                return "";
            }
        }

        public string TempPath
        {
            get
            {
                return Base.Vars.BaseDir + @"\TEMP";
            }
        }

        public string serverMapPath
        {
            get
            {
                // A direct cast, unlike the as-casts above, so a DBNull value raises
                // InvalidCastException instead of returning null.
                if (drParams != null)
                    return (string)drParams["map_server"];
                return null;
            }
        }
        public string clientMapPath
        {
            get
            {
                if (drParams != null)
                    return (string)drParams["map_client"];
                return null;
            }
        }

        /// <summary>
        /// The raw svodBase value, used only by ParseSvodBase. It is empty when there is no row or
        /// the column is DBNull.
        /// </summary>
        string svodBase
        {
            get
            {
                if (drParams != null)
                {
                    if (drParams["svodBase"] != DBNull.Value)
                        return (string)drParams["svodBase"];
                    return "";
                }
                return "";
            }
        }

        public string SvodServer
        {
            get { return svodServer; }
        }

        public string SvodDatabase
        {
            get { return svodDatabase; }
        }

        public bool AccStateShow
        {
            get
            {
                // DBNull converts to an empty string, so a missing value reads as false. The three
                // flags below follow the same rule.
                return drParams != null && drParams["AccState"].ToString() == "1";
            }
        }

        public bool ReportsShow
        {
            get
            {
                return drParams != null && drParams["Reports"].ToString() == "1";
            }
        }

        public bool StorageReportsShow
        {
            get
            {
                return drParams != null && drParams["StorageReports"].ToString() == "1";
            }
        }

        public bool MapShow
        {
            get
            {
                return drParams != null && drParams["MapShow"].ToString() == "1";
            }
        }

        /// <summary>
        /// -1 marks the width as not yet read. The clamped cookie width is cached after the first
        /// success. Without the cookie, or when parsing fails, -1 is returned and the read is
        /// retried on the next call.
        /// </summary>
        int viewport = -1;
        public int Viewport
        {
            get
            {
                if (viewport != -1)
                    return viewport;

                try
                {
                    // размер монитора клиента
                    if (System.Web.HttpContext.Current.Request.Cookies["ScrWidth"] != null)
                    {
                        viewport = Convert.ToInt32(System.Web.HttpContext.Current.Request.Cookies["ScrWidth"].Value);
                        if (viewport < 200)
                            viewport = 200;
                        if (viewport > 2000)
                            viewport = 2000;
                    }
                }
                catch { }

                return viewport;
            }
        }
        public void ParseSvodBase()
        {
            // Brackets are removed and the value is split on dots. "[Srv].[Db]" gives server Srv
            // and database Db. Five parts, such as "a.b.c.d.Db", give the dotted server "a.b.c.d"
            // and database Db. Any other count leaves both fields unchanged.
            string s = svodBase.Replace("[", "");
            s = s.Replace("]", "");
            string[] parts = s.Split('.');
            if (parts.Length == 2)
            {
                svodServer = parts[0];
                svodDatabase = parts[1];
            }
            if (parts.Length == 5)
            {
                svodServer = string.Format("{0}.{1}.{2}.{3}", parts[0], parts[1], parts[2], parts[3]);
                svodDatabase = parts[4];
            }
        }

        bool showReportsFromCP;
        public bool ShowReportsFromCP
        {
            get { return showReportsFromCP; }
            set { showReportsFromCP = value; }
        }
    }
}
