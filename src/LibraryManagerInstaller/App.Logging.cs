/*
 * Writes timestamped installer log lines to the console, to an in-memory text shown in the main
 * window's log box, and to a file under DataDir. LogMessageAsync hands the work to BeginInvoke,
 * and LogMessage does the writing under a lock that all callers share.
 */
using DentalConfig;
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


		internal static void LogMessageAsync(string source, string message)
		{
			BeginInvoke(new Action(() => { LogMessage(source, message); }));
		}

		static void LogMessage(string source, string message)
		{
			try
			{
				lock (LogSync)
				{
					// The time is UTC with invariant culture and four fractional-second digits, so
					// a line's format does not depend on the machine's regional settings.
					var datetime = DateTime.UtcNow.ToString(format: "yyyy.MM.dd HH:mm:ss ffff:", provider: CultureInfo.InvariantCulture);
					string text = (datetime + " (" + source + ") " + message);
					Console.WriteLine(text);
					// LogText only grows: each call reassigns the whole accumulated text to the
					// box, and the comparison skips the assignment when it already matches.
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
	}
}
