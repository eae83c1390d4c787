using KMCCC.Launcher;
using MMDL.Resources;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace MMDL
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static LauncherCore Core = LauncherCore.Create();
        protected override void OnStartup(StartupEventArgs e)
        {
            // The handlers are added before base.OnStartup, so errors raised while the startup
            // window is created are also caught.
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Raised on the thread that failed; the window is made on the UI thread.
            Dispatcher.Invoke(() => new MMDL.Resources.ErrorReportWindow(e.ExceptionObject as Exception).Show());
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marks the task exception as seen, so it does not escalate when the task is
            // finalized. Raised on the finalizer thread; the window is made on the UI thread.
            e.SetObserved();
            Dispatcher.Invoke(() => new ErrorReportWindow(e.Exception).Show());
        }

        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled keeps the app running; a XAML parse error caused by a file that failed to
            // load is dropped without a report.
            e.Handled = true;
            if (e.Exception is System.Windows.Markup.XamlParseException && e.Exception.InnerException != null && e.Exception.InnerException is FileLoadException)
            {
                return;
            }
            new ErrorReportWindow(e.Exception).Show();
        }
    }
}
