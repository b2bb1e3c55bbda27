/*
 * Runs library extraction for the installer process and reports over the pipe. Extract starts
 * ExtractAsync on a thread-pool task, which logs its inputs and creates the destination. It then
 * extracts the matching part of the archive with InstallUtil.Extract7Zip and sends progress and a
 * finished message. One static token source is shared between the running extraction and Cancel.
 */
using DentalConfig;
using InstallerCommons;
using System;
using System.IO;
using System.IO.Pipes;
using PipeCommons;
using System.Threading.Tasks;
using LibraryManagerInstaller;
using System.Threading;

namespace LibraryManagerInstaller {

    internal partial class Installer {

        private static CancellationTokenSource CancelTokenSource { get; set; }

        public static void Extract(string zipFile, string key, string dest, bool sevenZipSharpSetFileTimeWhenExtracted) {
            string id = Path.GetFileNameWithoutExtension(zipFile);
            try {
                // The task is never awaited, so this catch only sees failures to start it; errors
                // inside are reported by ExtractAsync itself.
                Task.Run(() => ExtractAsync(zipFile, key, dest, sevenZipSharpSetFileTimeWhenExtracted));
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                InstallerException(id, msg);
            }
        }

        public static void ExtractAsync(string zipFile, string key, string dest, bool sevenZipSharpSetFileTimeWhenExtracted) {
            string id = Path.GetFileNameWithoutExtension(zipFile);
            try {
                InstallerDownloadMessage(id, "zipFile: " + zipFile);
                InstallerDownloadMessage(id, "key: " + key);
                InstallerDownloadMessage(id, "dest: " + dest);

                // create the destination dir
                Directory.CreateDirectory(dest);
                // Extract7Zip passes a fraction from 0 to 1, not a percentage: 25 of 100 entries
                // gives 0.25.
                System.Action<double> messageProgress = delegate (double percent) {
                    InstallerProgressMessage(id, percent.ToString(), PipeIDs.guidProgressMsg);
                };
                // Each call replaces the shared source, so Cancel affects only the most recently
                // started extraction.
                CancelTokenSource = new CancellationTokenSource();
                // install the library item
                int filesInstalled = InstallUtil.Extract7Zip(zipFile, key, dest, sevenZipSharpSetFileTimeWhenExtracted, messageProgress, CancelTokenSource.Token);

                // After a cancel, Extract7Zip returns the count so far, so these messages are sent
                // then too.
                InstallerDownloadMessage(id, filesInstalled.ToString() + " file(s) installed");
                InstallerDownloadMessage(id, PipeIDs.guidFinishedMsg);
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                InstallerDownloadException(id, msg);
            }
        }

        public static void Cancel(string id) {
            try {
                InstallerMessage(id, "canceling: " + id);
                // The id only labels the messages; the null check covers a Cancel before any
                // extraction has started.
                CancelTokenSource?.Cancel();
                InstallerMessage(id, "canceled: " + id);
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                InstallerException(id, msg);
            }
        }

        public static void WriteTestFile() {
            try {
                // Appends to test.txt under Program Files and reports success, which shows whether
                // this process may write there.
                string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string dir = baseDir + @"\LibraryManagerInstaller\";
                string file = dir + "test.txt";

                Directory.CreateDirectory(dir);
                using (StreamWriter sw = File.AppendText(file)) {
                    sw.WriteLine("Hallo");
                }

                InstallerMessage("Installer.WriteTestFile", "'" + file + "' successfully written");
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                InstallerException("Installer.WriteTestFile", msg);
            }
        }
    }
}
