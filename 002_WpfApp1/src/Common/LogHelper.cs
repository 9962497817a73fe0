using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Common
{
    /// <summary>
    /// Writes the program log through log4net to log.txt in the program's folder, appending.
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog log;

        static LogHelper()
        {
            FileAppender appender = new FileAppender { File = "log.txt", Layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception") };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            log = LogManager.GetLogger(typeof(LogHelper));
        }

        public static void WriteLog(string info)
        {
            log.Info(info);
        }

        public static void ErrorLog(object info, Exception ex)
        {
            log.Error(info, ex);
        }
    }
}
