using DentalConfig;
using DentalConfig.Utils;
using InstallerCommons;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace LibraryManagerInstaller
{
	public partial class App : Application, System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				// Raises the event through the dispatcher so bound UI updates on its own thread.
				Invoke(PropertyChanged, this, new System.ComponentModel.PropertyChangedEventArgs(info));
			}
		}
		public static App? MainApp
		{
			get
			{
				return Application.Current as App;
			}
		}
		public static MainWindow? MainWindow
		{
			get
			{
				return Application.Current.MainWindow as MainWindow;
			}
			set
			{
				Application.Current.MainWindow = value;
			}
		}

		public static bool CheckAccess()
		{
			if (Application.Current == null)
			{
				return false;
			}
			if (Application.Current.Dispatcher == null)
			{
				return false;
			}
			return Application.Current.Dispatcher.CheckAccess();
		}
		/// <summary>
		/// These helpers quietly do nothing when no application or dispatcher exists, and ignore
		/// TaskCanceledException raised while the dispatcher shuts down.
		/// </summary>
		public static void Invoke(Action action)
		{
			if (Application.Current == null)
			{
				return;
			}
			if (Application.Current.Dispatcher == null) {
				return;
			}
			try
			{
				Application.Current.Dispatcher.Invoke(action);
			}
			catch (TaskCanceledException e)
			{
				_ = e.Message;
			}
		}

		public static void Invoke(Delegate method, params object[] args)
		{
			if (Application.Current == null)
			{
				return;
			}
			if (Application.Current.Dispatcher == null) {
				return;
			}
			try
			{
				Application.Current.Dispatcher.Invoke(method, args);
			}
			catch (TaskCanceledException e)
			{
				_ = e.Message;
			}
		}

		public static object? Invoke(Func<object?> func)
		{
			if (Application.Current == null)
			{
				return null;
			}
			if (Application.Current.Dispatcher == null) {
				return null;
			}
			try
			{
				return Application.Current.Dispatcher.Invoke(func);
			}
			catch (TaskCanceledException e)
			{
				_ = e.Message;
			}
			return null;
		}

		public static void BeginInvoke(Action action)
		{
			if (Application.Current == null)
			{
				return;
			}
			if (Application.Current.Dispatcher == null) {
				return;
			}
			try
			{
				Application.Current.Dispatcher.BeginInvoke(action);
			}
			catch (TaskCanceledException e)
			{
				_ = e.Message;
			}
		}

		public static string DataDir
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\LibraryManager\\";
			}
		}

		private static object LogSync = new object();
		private static string LogText = "";
		private static string LogFileName = "";
		public static string LogFilePath
		{
			get
			{
				return DataDir + "logfilesInstaller\\" + LogFileName;
			}
		}


		public App()
		{
			// Each run gets its own UTC-stamped log; the zip error file shares the same stamp so
			// both can be paired.
			LogFileName = "LogFile_" + DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss_ffff", CultureInfo.InvariantCulture) + ".txt";
			InstallUtil.ZipErrorFile = LogFilePath.Replace("LogFile_", "ZipErrorFile_");
			InitializeComponent();
		}

		// Reporting
		internal static readonly bool ErrorReportingExceptionHandlingActive = (!Debugger.IsAttached || Environment.CommandLine.Contains("/DebugExceptionHandling")) && !Environment.CommandLine.Contains("/NoDebugExceptions");

		static App()
		{
			if (ErrorReportingExceptionHandlingActive == true)
			{
				AppDomain.CurrentDomain.UnhandledException += (s, e) => UnhandeledException(e.ExceptionObject as Exception);
				TaskScheduler.UnobservedTaskException += (s, e) => UnhandeledException(e.Exception);
			}
		}

		/// <summary>
		/// Kept out of inlining so this method stays visible as its own frame in stack traces.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UnhandeledException(Exception? e)
		{
			try
			{
				ErrorReporting.HandleException(e, false);
			}
			catch (Exception exnew)
			{
				var stacktrace = "";
				if (e != null)
				{
					stacktrace += (e?.ToString() + ":" + e?.StackTrace);

				}
				// Fallback when error reporting itself fails: show both the new and the original
				// exception.
				MessageBox.Show(ErrorReporting.ErrorOccured + "\n\n" + exnew?.ToString() + " : " + stacktrace, ErrorReporting.ErrorReportHeader);
			}
			if (Environment.CommandLine.ToLowerInvariant().Contains("/ExitOnUnhandledException".ToLowerInvariant()))
			{
				// With /ExitOnUnhandledException, the process ends with exit code -101 after
				// reporting.
				Environment.Exit(-101);
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			try
			{
				Directory.CreateDirectory(DataDir);
				// The pipe must be up before the argument check, so a missing request can still be
				// reported to the main application.
				PipeClient.StartClient();
				var inputArgV = ConfigBase.ApplicationSettings.CommandLineFiles;
				if (inputArgV.Count == 0)
				{
					Installer.InstallerException("App.OnStartup", "There is no or an invalid DownloadRequest given.");
					MainApp?.Shutdown(0);
				}
			}
			catch (Exception exception)
			{
				string exMessages = GetExceptionMessages(exception);
				Installer.InstallerException("App.OnStartup", exMessages);
			}
		}

		/// <summary>
		/// Queued onto the UI thread, so log lines keep call order and can update the text box;
		/// callers on any thread do not wait.
		/// </summary>
		internal static void LogMessageAsync(string source, string message)
		{
			BeginInvoke(new Action(() => { LogMessage(source, message); }));
		}

		static void LogMessage(string source, string message)
		{
			try
			{
				// Serialises updates to the in-memory log and file; the UI copy holds the whole
				// session.
				lock (LogSync)
				{
					var datetime = DateTime.UtcNow.ToString(format: "yyyy.MM.dd HH:mm:ss ffff:", provider: CultureInfo.InvariantCulture);
					string text = (datetime + " (" + source + ") " + message);
					Console.WriteLine(text);
					LogText = LogText + text + "\n";
					MainWindow? main = MainWindow;
					if (main != null && main.TextLog != null && main.TextLog.Text != LogText)
					{
						main.TextLog.Text = LogText;
					}

					Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
					if (File.Exists(LogFilePath) == false)
					{
						using (var sw = File.AppendText(LogFilePath))
						{
						}
					}
					using (StreamWriter sw = File.AppendText(LogFilePath))
					{
						sw.WriteLine(datetime + " (" + source + ") " + message);
					}
				}
			}
			catch (Exception exception)
			{
				GetExceptionMessages(exception);
			}
		}

		public static string GetExceptionMessages(Exception e)
		{
			var msg = e.Message;
			if (e.InnerException != null)
			{
				msg += "\n" + GetExceptionMessages(e.InnerException);
			}
			return msg;
		}

		public static void ShowMainWindow(bool show)
		{
			try
			{
				MainWindow? mainWindow = MainWindow;
				if (mainWindow != null)
				{
					mainWindow.ShowInTaskbar = show;
					if (show == true)
					{
						mainWindow.Visibility = Visibility.Visible;
					}
					else
					{
						mainWindow.Visibility = Visibility.Hidden;
					}
				}
			}
			catch (Exception exception)
			{
				string exMessages = GetExceptionMessages(exception);
				Installer.InstallerException("App.ShowMainWindow", exMessages);
			}
		}
	}
}
