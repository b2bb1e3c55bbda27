/*
 * Application class for the installer process. At startup it creates the per-user data folder,
 * starts the pipe client and shuts down when no command-line files were given. Static helpers
 * marshal work onto the UI dispatcher, and a static constructor can route unhandled exceptions to
 * error reporting. Each dispatcher helper returns quietly when there is no application or
 * dispatcher and ignores TaskCanceledException, so callers on worker threads need no checks of
 * their own. Errors during startup and window toggling go to Installer.InstallerException rather
 * than being thrown.
 */
using DentalConfig;
using InstallerCommons;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace LibraryManagerInstaller {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App: Application, INotifyPropertyChanged {

        // Property notification used by the components
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged through the dispatcher helper, so handlers run on the UI thread;
        /// nothing happens when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                Invoke(PropertyChanged, this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// reference for easy access to the mainApp instance
        /// </summary>
        public static App? MainApp { get { return Current as App; } }

        /// <summary>
        /// reference for easy access to the main (configurator) window
        /// </summary>
        public static MainWindow? MainWindow { get { return Application.Current.MainWindow as MainWindow; } set { Application.Current.MainWindow = value; } }

        /// <summary>
        /// checks for valid application and dispatcher
        /// </summary>
        /// <returns>true, if application and dispatcher are valid</returns>
        public static bool CheckAccess() {
            if (Current == null)
                return false;

            if (Current.Dispatcher == null)
                return false;

            // True only when the caller is already on the dispatcher thread; false also when no
            // application or dispatcher exists.
            return Current.Dispatcher.CheckAccess();
        }

        /// <summary>
        /// Invoke action
        /// </summary>
        /// <param name="action"></param>
        public static void Invoke(Action action) {
            if (Current == null)
                return;

            if (Current.Dispatcher == null)
                return;

            try {
                // Blocks until the action has run on the UI thread; a TaskCanceledException from a
                // canceled dispatcher operation is swallowed.
                Current.Dispatcher.Invoke(action);
            } catch (TaskCanceledException) {
            }
        }

        /// <summary>
        /// Invoke delegate
        /// </summary>
        /// <param name="method"></param>
        /// <param name="args"></param>
        public static void Invoke(System.Delegate method, params object[] args) {
            if (Current == null)
                return;

            if (Current.Dispatcher == null)
                return;

            try {
                Current.Dispatcher.Invoke(method, args);
            } catch (TaskCanceledException) {
            }
        }

        /// <summary>
        /// Invoke func
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public static object? Invoke(System.Func<object> func) {
            if (Current == null)
                return (null);

            if (Current.Dispatcher == null)
                return (null);
            // Stays null when the call is canceled, so callers can't tell a canceled call from a
            // function that returned null.
            object? ret = null;
            try {
                ret = Current.Dispatcher.Invoke(func);
            } catch (TaskCanceledException) {
            }

            return ret;
        }

        // Asynchronous invoke does not call a delegate directly.
        // The Delegate used for asynchronous invoke must not have a return value, even if the target method does return a value.
        public static void BeginInvoke(Action action) {
            if (Current == null)
                return;

            if (Current.Dispatcher == null)
                return;

            try {
                // Queues the action and returns at once without waiting for it to run.
                Current.Dispatcher.BeginInvoke(action);
            } catch (TaskCanceledException) {
            }
        }

        /// <summary>
        ///  app data dir for ini file and logging
        /// </summary>
        public static string DataDir { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\LibraryManager\"; } }

        /// <summary>
        /// <para>
        /// default constructor needed for <see cref="StartupUriAttribute"/> Uri="MainWindow.xaml".
        /// </para>
        /// <para>
        /// -> Automatic loading of MainWindow.xaml on application start
        /// </para>
        /// </summary>
        public App() : base() {
            // The timestamp is UTC down to ten-thousandths of a second and formatted with the
            // invariant culture, so the name has the same shape on every locale.
            LogFileName = "LogFile_" + DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss_ffff", CultureInfo.InvariantCulture) + ".txt";
            // Replace swaps every 'LogFile_' in the log path for 'ZipErrorFile_', so the zip error
            // file follows the log file's naming; InstallUtil.WriteZipErrorFile appends to this
            // path.
            InstallUtil.ZipErrorFile = LogFilePath.Replace("LogFile_", "ZipErrorFile_");
        }

        // Exception handling
        static App() {
            // With no debugger and no flags this gives true; with a debugger attached it is true
            // only with /DebugExceptionHandling; /NoDebugExceptions gives false in every case.
            // These command-line checks are case-sensitive.
            ErrorReportingExceptionHandlingActive = (!System.Diagnostics.Debugger.IsAttached || Environment.CommandLine.Contains("/DebugExceptionHandling"))
                                                   && !Environment.CommandLine.Contains("/NoDebugExceptions");
            // Exception handling stuff
            if (ErrorReportingExceptionHandlingActive == true) {
                // Running in the static constructor, the handlers are attached once per process;
                // an ExceptionObject that isn't an Exception arrives as null.
                AppDomain.CurrentDomain.UnhandledException += (s, e) => UnhandeledException(e.ExceptionObject as Exception);
                TaskScheduler.UnobservedTaskException += (s, e) => UnhandeledException(e.Exception);
            }

        }

        internal static readonly bool ErrorReportingExceptionHandlingActive;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UnhandeledException(Exception? e) {
            try {
                DentalConfig.ErrorReporting.HandleException(e, false);

            } catch (Exception ee)
            {
                string txt = "";
                if (e != null) {
                    txt = e.ToString() + ":" + e.StackTrace;
                }

                // Fallback when error reporting itself fails: shows both the reporting failure and
                // the original exception text.
                System.Windows.MessageBox.Show(DentalConfig.ErrorReporting.ErrorOccured + "\n\n" + ee.ToString() + " : " + txt, DentalConfig.ErrorReporting.ErrorReportHeader);
            }

            // Checked case-insensitively, unlike the flags in the static constructor; the process
            // then ends with exit code -101 after reporting.
            if (Environment.CommandLine.ToLowerInvariant().Contains("/exitonunhandledexception")) {
                Environment.Exit(-101);
            }
        }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            try {
                Directory.CreateDirectory(DataDir);

                PipeClient.StartClient();

                // No command-line file means no download request, so the error is reported and the
                // app shut down; Shutdown doesn't end this method, which just returns.
                if (ConfigBase.ApplicationSettings.CommandLineFiles.Count == 0) {
                    Installer.InstallerException("App.OnStartup", "There is no or an invalid DownloadRequest given.");
                    MainApp!.Shutdown(0);
                }
            } catch (Exception ec) {
                string msg = GetExceptionMessages(ec);
                Installer.InstallerException("App.OnStartup", msg);
            }
        }

        public static string GetExceptionMessages(Exception e) {
            string msg = e.Message;
            if (e.InnerException != null) {
                // Walks down InnerException recursively, one message per line: outer 'A' with
                // inner 'B' gives "A\nB".
                msg = msg + "\n" + GetExceptionMessages(e.InnerException);
            }
            return msg;
        }

        public static void ShowMainWindow(bool show) {
            try {
                MainWindow? mainWindow = MainWindow;
                if (mainWindow != null) {
                    // The taskbar entry follows visibility; nothing happens before the main window
                    // exists.
                    mainWindow.ShowInTaskbar = show;
                    if (show) {
                        mainWindow.Visibility = Visibility.Visible;
                    } else {
                        mainWindow.Visibility = Visibility.Hidden;
                    }
                }
            } catch (Exception ec) {
                string msg = GetExceptionMessages(ec);
                Installer.InstallerException("App.ShowMainWindow", msg);
            }
        }
    }
}
