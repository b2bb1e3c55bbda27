using InstallerCommons;
using PipeCommons;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryManagerInstaller
{
	class Installer
	{
		/// <summary>
		/// Holds only the newest source, so Cancel stops the extraction started last, whatever id
		/// is passed.
		/// </summary>
		private static CancellationTokenSource? CancelToken { get; set; }

		public static void InstallerLog(string source, string message)
		{
			App.LogMessageAsync(source, message);
		}

		public static void InstallerMessage(string source, string message)
		{
			App.LogMessageAsync(source, message);
			PipeClient.SendMessage("", source, message, PipeMessageTypes.Message);
		}

		public static void InstallerException(string source, string message)
		{
			App.LogMessageAsync(source, message);
			PipeClient.SendMessage("", source, message, PipeMessageTypes.Exception);
		}

		public static void InstallerDownloadMessage(string id, string message)
		{
			App.LogMessageAsync(id, message);
			PipeClient.SendMessage(id, "", message, PipeMessageTypes.DownloadMessage);
		}

		public static void InstallerProgressMessage(string id, string progress, string message)
		{
			App.LogMessageAsync(id, message);
			PipeClient.SendMessage(id, progress, message, PipeMessageTypes.DownloadMessage);
		}

		public static void InstallerDownloadException(string id, string message)
		{
			App.LogMessageAsync(id, message);
			PipeClient.SendMessage(id, "", message, PipeMessageTypes.DownloadException);
		}

		/// <summary>
		/// Fire-and-forget: returns at once, and results arrive over the pipe. The catch only
		/// covers scheduling; extraction errors are reported inside ExtractAsync.
		/// </summary>
		public static void Extract(
				string zipFile,
				string key,
				string dest,
				bool sevenZipSharpSetFileTimeWhenExtracted
		)
		{
			var id = Path.GetFileNameWithoutExtension(zipFile);
			try
			{
				Task.Run(() => { ExtractAsync(zipFile, key, dest, sevenZipSharpSetFileTimeWhenExtracted); });
			}
			catch (Exception ex)
			{
				var msg = App.GetExceptionMessages(ex);
				Installer.InstallerException(id, msg);
			}
		}

		public static void ExtractAsync(
				string zipFile,
				string key,
				string dest,
				bool sevenZipSharpSetFileTimeWhenExtracted
		)
		{
			var id = Path.GetFileNameWithoutExtension(zipFile);
			try
			{
				InstallerDownloadMessage(id, "zipFile: " + zipFile);
				InstallerDownloadMessage(id, "key: " + key);
				InstallerDownloadMessage(id, "dest: " + dest);
				Directory.CreateDirectory(dest);
				// Progress goes as a fraction from 0 to 1 in the Source field, with the progress
				// marker as the message text.
				Action<double> progress = percent => { Installer.InstallerProgressMessage(id, percent.ToString(), PipeIDs.guidProgressMsg); };
				CancelToken = new CancellationTokenSource();
				int count = InstallUtil.Extract7Zip(
						zipFile: zipFile,
						key: key,
						destDir: dest,
						trySetTime: sevenZipSharpSetFileTimeWhenExtracted,
						progress: progress,
						CancelToken.Token
				);
				InstallerDownloadMessage(id, count.ToString() + " file(s) installed");
				// The finished marker is sent only on success; failures send a DownloadException
				// instead.
				InstallerDownloadMessage(id, PipeIDs.guidFinishedMsg);
			}
			catch (Exception ex)
			{
				var msg = App.GetExceptionMessages(ex);
				Installer.InstallerDownloadException(id, msg);
			}
		}

		public static void Cancel(string id)
		{
			try
			{
				InstallerMessage(id, "canceling: " + id);
				CancelToken?.Cancel();
				InstallerMessage(id, "canceled: " + id);
			}
			catch (Exception e)
			{
				var msg = App.GetExceptionMessages(e);
				InstallerException(id, msg);
			}
		}

		/// <summary>
		/// Writes under Program Files, so success shows the process can write to protected folders.
		/// </summary>
		public static void WriteTestFile()
		{
			try
			{
				var dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\LibraryManagerInstaller\\";
				var filepath = dir + "test.txt";
				Directory.CreateDirectory(dir);
				using (var sw = File.AppendText(filepath))
				{
					sw.WriteLine("Hallo");
				}
				InstallerMessage("Installer.WriteTestFile", "'" + filepath + "' successfully written");
			}
			catch (Exception exception)
			{
				string exMessages = App.GetExceptionMessages(exception);
				InstallerException("Installer.WriteTestFile", exMessages);
			}
		}
	}
}
