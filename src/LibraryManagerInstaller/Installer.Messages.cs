/*
 * Gives installer code one call per kind of event. Each method logs locally through
 * App.LogMessageAsync, and every method except InstallerLog also sends a message through
 * PipeClient tagged with a PipeMessageTypes value.
 */
using InstallerCommons;
using PipeCommons;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LibraryManagerInstaller
{
	partial class Installer
	{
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

		/// <summary>
		/// Download calls pass the download id first and leave the second argument empty.
		/// InstallerProgressMessage puts the progress in that slot instead, under the same
		/// DownloadMessage type.
		/// </summary>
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
	}
}
