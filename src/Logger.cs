/*
 * Writes log messages through one shared log4net logger and adds request context to each message.
 * The instance is created lazily on the first call to any level method, which loads log.config
 * from the web application folder. Each level method checks that its level is enabled, then passes
 * the text through ExtractInfo. ExtractInfo adds the current user's name, the client address, the
 * session id, and the file and method of the code that called the level method. Both creation and
 * message building read HttpContext.Current, so logging works only while a web request is being
 * served.
 */
using System;
using log4net;
using System.IO;
using System.Web;
using System.Diagnostics;
using log4net.Core;
using System.Reflection;

namespace Allabex.Web.ArmRuk
{
    /// <summary>
    /// Класс для вывода и обработки сообщений в логах.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Marked volatile so that the unlocked null check in Current sees the instance assigned
        /// inside the lock.
        /// </summary>
        private static volatile Logger m_current = null;
        private static object syncRoot = new Object();
        private ILog log;
        
        private Logger()
        {
            // Configuration runs once, when the single instance is built; log.config is resolved
            // through the current request's Server.MapPath.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(HttpContext.Current.Server.MapPath("log.config")));
            log = LogManager.GetLogger("WebBudget.Logging");
        }

        public static Logger Current
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from each building an
                // instance.
                if (m_current == null)
                {
                    lock (syncRoot)
                    {
                        if (m_current == null)
                        {
                            m_current = new Logger();
                        }
                    }
                }

                return m_current;
            }
        }

        /// <summary>
        /// Вывод отладочной информации
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Debug(string message)
        {
            // The level check comes before ExtractInfo, so a disabled level costs no stack walk
            // and no string formatting.
            if (Current.log.IsDebugEnabled)
            {
                Current.log.Debug(ExtractInfo(message));
            }
        }

        /// <summary>
        /// Вывод сообщения информационного характера.
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Info(string message)
        {
            if (Current.log.IsInfoEnabled)
            {
                Current.log.Info(ExtractInfo(message));
            }
        }

        /// <summary>
        /// Вывод сообщения предупреждения.
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Warn(string message)
        {
            if (Current.log.IsWarnEnabled)
            {
                Current.log.Warn(ExtractInfo(message));
            }
        }

        /// <summary>
        /// Вывод сообщения ошибки.
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="e">Исключение, вызвавшее ошибку</param>
        public static void Error(string message, Exception e)
        {
            if (Current.log.IsErrorEnabled)
            {
                Current.log.Error(ExtractInfo(message), e);
            }
        }

        /// <summary>
        /// Вывод сообщения ошибки.
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Error(string message)
        {
            if (Current.log.IsErrorEnabled)
            {
                Current.log.Error(ExtractInfo(message));
            }
        }

        /// <summary>
        /// Вывод сообщения фатальной ошибки работы системы.
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Fatal(string message)
        {
            if (Current.log.IsFatalEnabled)
            {
                Current.log.Fatal(ExtractInfo(message));
            }
        }

        private static string ExtractInfo(string message)
        {
            // Frame 0 is ExtractInfo and frame 1 is the public level method, so frame 2 is the
            // code that called Debug, Info and so on. Without debug symbols the file name is null
            // and prints as empty.
            StackFrame sf = new StackFrame(2, true);
            string methodName = sf.GetMethod().ToString();
            string fileName = Path.GetFileName(sf.GetFileName());
            // The literal text "null" is logged when the request has no session state.
            string sessionID = "null";
            if ((HttpContext.Current.Session != null) && (HttpContext.Current.Session.SessionID != null))
            {
                sessionID = HttpContext.Current.Session.SessionID;
            }

            return String.Format("[{0}@{1}] [SessionID:{2}] [{3} - {4}] {5}",
                                    Base.Vars.User!=null?Base.Vars.User.Name:"-",
                                    HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"],
                                    sessionID,
                                    fileName,
                                    methodName,
                                    message);
        }
    }
}
