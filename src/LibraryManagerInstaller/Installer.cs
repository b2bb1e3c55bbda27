using DentalConfig;
using InstallerCommons;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.IO.Pipes;
using PipeCommons;
using System.Threading.Tasks;
using LibraryManagerInstaller;
using System.Threading;

namespace LibraryManagerInstaller {

    /// <summary>
    /// Runs pipe-requested extractions and reports every outcome back over the pipe rather than
    /// throwing.
    /// </summary>
    internal class Installer {

        private readonly Microsoft.Extensions.Logging.ILogger<Installer>? _logger;
        private readonly PipeClient _pipeClient;
        /// <summary>
        /// Replaced by each ExtractAsync run, so Cancel reaches only the extraction started last,
        /// whatever id is passed.
        /// </summary>
        private static CancellationTokenSource CancelToken { get; set; }

        public Installer(Microsoft.Extensions.Logging.ILogger<Installer>? logger, PipeClient app) {
            _logger = logger;
            _pipeClient = app;
        }

        public void Extract(string zipFile, string key, string dest, bool sevenZipSharpSetFileTimeWhenExtracted) {
            string id = Path.GetFileNameWithoutExtension(zipFile);
            try {
                // Returns as soon as the work is queued. This catch sees only failures to queue;
                // ExtractAsync reports its own errors.
                Task.Run(() => ExtractAsync(zipFile, key, dest, sevenZipSharpSetFileTimeWhenExtracted));
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                _logger!.LogError(msg);
                _pipeClient.InstallerException(id, msg);
            }
        }

        public void ExtractAsync(string zipFile, string key, string dest, bool sevenZipSharpSetFileTimeWhenExtracted) {
            string id = Path.GetFileNameWithoutExtension(zipFile);
            try {
                _pipeClient.InstallerDownloadMessage(id, "zipFile: " + zipFile);
                _pipeClient.InstallerDownloadMessage(id, "key: " + key);
                _pipeClient.InstallerDownloadMessage(id, "dest: " + dest);

                // create the destination dir
                Directory.CreateDirectory(dest);
                System.Action<double> messageProgress = delegate (double percent) {
                    // double.ToString uses the current culture, so 0.25 may arrive as "0,25".
                    _pipeClient.InstallerProgressMessage(id, percent.ToString(), PipeIDs.guidProgressMsg);
                };
                // Created before extraction starts so a Cancel arriving mid-run hits this run's
                // token.
                CancelToken = new CancellationTokenSource();
                // install the library item
                int filesInstalled = InstallUtil.Extract7Zip(zipFile, key, dest, sevenZipSharpSetFileTimeWhenExtracted, messageProgress, CancelToken.Token);

                // A cancelled extraction returns normally, so the count and finished message are
                // sent in that case too.
                _pipeClient.InstallerDownloadMessage(id, filesInstalled.ToString() + " file(s) installed");
                _pipeClient.InstallerDownloadMessage(id, PipeIDs.guidFinishedMsg);
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                _logger!.LogError(msg);
                _pipeClient.InstallerDownloadException(id, msg);
            }
        }

        public void Cancel(string id) {
            try {
                _pipeClient.InstallerMessage(id, "canceling: " + id);
                // Only signals the token. Extraction stops at the next entry, so "canceled" can be
                // sent before it has actually stopped.
                CancelToken?.Cancel();
                _pipeClient.InstallerMessage(id, "canceled: " + id);
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                _logger!.LogError(msg);
                _pipeClient.InstallerException(id, msg);
            }
        }

        /// <summary>
        /// Checks write access to Program Files by appending a line to a fixed test file, which is
        /// kept.
        /// </summary>
        public void WriteTestFile() {
            try {
                string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string dir = baseDir + @"\LibraryManagerInstaller\";
                string file = dir + "test.txt";

                Directory.CreateDirectory(dir);
                using (StreamWriter sw = File.AppendText(file)) {
                    sw.WriteLine("Hallo");
                }

                _pipeClient.InstallerMessage("Installer.WriteTestFile", "'" + file + "' successfully written");
            } catch (Exception ec) {
                string msg = App.GetExceptionMessages(ec);
                _logger!.LogError(msg);
                _pipeClient.InstallerException("Installer.WriteTestFile", msg);
            }
        }
    }
}
