using System;
using System.Windows;

using System.Diagnostics;
using System.IO;
using System.Reflection;

using System.Windows.Threading;
using Common;

namespace WpfApp1
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        public static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnExit(ExitEventArgs e)
        {
            LogHelper.WriteLog("<<<========================程序日志结束");
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Handlers are hooked before base.OnStartup so they are in place before Startup
            // subscribers and the StartupUri window run.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            LogHelper.WriteLog("<<<========================开始记录日志");
            base.OnStartup(e); 
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception);
            LogHelper.ErrorLog(null, e.Exception);
            // Marking it handled keeps the application running; error.txt in the current directory
            // is overwritten each time, so it holds only the latest error.
            e.Handled = true;
            using (StreamWriter writer = new StreamWriter("error.txt"))
            {
                writer.WriteLine("开始记录日志");
                writer.WriteLine(e.Exception.Message + "\r\n" + e.Exception.StackTrace);
            }

        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            // Non-Exception objects are not logged; this event cannot keep the process alive.
            if (e.ExceptionObject is Exception)
                LogHelper.ErrorLog(null, (Exception)e.ExceptionObject);
        }

    }


}
