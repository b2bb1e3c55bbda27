/*
 * Runs a named-pipe client on a background task, with one local pipe for reading and one for
 * writing, and turns each received line into a PipeMessage. Quit and show/hide window messages are
 * matched by their Message value first. Cancel and extract commands are then passed to Installer.
 * SendMessage writes replies on the same pipe, but only while the listener loop is active. The
 * static stream fields are set in RunClient and shared with RunListener and SendMessage. When the
 * client ends for any reason, the application is shut down.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using static PipeCommons.PipeIDs;
namespace LibraryManagerInstaller {
    internal class PipeClient {
        /// <summary>
        /// Opens pipe guidPipeOut in the In direction, so the client reads from it through
        /// _StreamReader.
        /// </summary>
        private static NamedPipeClientStream? _PipeClientOut;
        private static NamedPipeClientStream? _PipeClientIn;
        private static StreamReader? _StreamReader;
        private static StreamWriter? _StreamWriter;
        /// <summary>
        /// Set true on every listener iteration and false when the listener exits; SendMessage
        /// writes only while this is true.
        /// </summary>
        private static bool _IsConnected;
        /// <summary>
        /// Set only by the quit message and never reset here, so after a quit SendMessage writes
        /// nothing.
        /// </summary>
        private static bool _IsShutdown;
        /// <summary>
        /// Starts the named pipe client asynchronously.
        /// </summary>
        internal static void StartClient() {
            // The task is discarded, so StartClient returns at once; RunClient catches and reports
            // its own exceptions.
            _ = Task.Run(() => {
                RunClient();
            });
        }

        /// <summary>
        /// Actual implementation of the named pipe client.
        /// </summary>
        private static void RunClient() {
            try {
                // The fields still point to these objects after the using blocks dispose them,
                // which is why SendMessage checks _IsConnected and _IsShutdown first.
                using (_PipeClientOut = new NamedPipeClientStream(".", guidPipeOut, PipeDirection.In)) {
                    using (_PipeClientIn = new NamedPipeClientStream(".", guidPipeIn, PipeDirection.Out)) {
                        using (_StreamReader = new StreamReader(_PipeClientOut)) {
                            using (_StreamWriter = new StreamWriter(_PipeClientIn)) {
                                Installer.InstallerMessage("PipeClient.RunClient", "Client is waiting to connect");
                                // Connect has no timeout, so each call blocks until the server
                                // side of that pipe accepts. The read pipe is connected first.
                                _PipeClientOut.Connect();
                                _PipeClientIn.Connect();
                                Installer.InstallerMessage("PipeClient.RunClient", "Client is connected");
                                RunListener();
                                // Before the writer and pipes are disposed, this waits until the
                                // server has read everything written.
                                _PipeClientIn?.WaitForPipeDrain();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                string errMsg = App.GetExceptionMessages(ex);
                Installer.InstallerException("PipeClient.RunClient", errMsg);
            }
            finally {
                Installer.InstallerMessage("PipeClient.RunClient", "Client shutdown complete");
                Installer.InstallerMessage("PipeClient.RunClient", "Shutting down the application");
                // This runs after a normal end, a quit message or an exception. Shutdown is queued
                // through App.BeginInvoke rather than called from this background thread.
                App.BeginInvoke(new Action(() => {
                    App.MainApp.Shutdown();
                }));
            }
        }

        /// <summary>
        /// Listens for messages from the named pipe server.
        /// </summary>
        private static void RunListener() {
            try {
                Installer.InstallerMessage("PipeClient.RunListener", "Listener is running");
                while (!_IsShutdown && _PipeClientIn!.IsConnected && _PipeClientOut!.IsConnected) {
                    _IsConnected = true;
                    if (_StreamReader!.EndOfStream) {
                        _ = Task.Delay(10);
                        continue;
                    }
                    try {
                        string readString = _StreamReader.ReadLine()!;
                        PipeCommons.PipeMessage? message = PipeCommons.PipeMessage.FromString(readString);
                        // The special Message values are checked before Type, so these messages
                        // are never dispatched as commands. Breaking out of the loop lets
                        // RunClient drain the pipe and shut the app down.
                        if (message?.Message == guidQuitMsg) {
                            Installer.InstallerMessage("PipeClient.RunListener", "Received shutdown message");
                            _IsShutdown = true;
                            break;
                        }
                        if (message?.Message == guidShowInstallerMsg) {
                            Installer.InstallerMessage("PipeClient.RunListener", "Received show installer message");
                            App.BeginInvoke(new Action(() => {
                                App.ShowMainWindow(true);
                            }));
                            continue;
                        }
                        if (message?.Message == guidHideInstallerMsg) {
                            Installer.InstallerMessage("PipeClient.RunListener", "Received hide installer message");
                            App.BeginInvoke(new Action(() => {
                                App.ShowMainWindow(false);
                            }));
                            continue;
                        }
                        // If FromString returned null, this throws and the inner catch logs it,
                        // and the loop goes on. Types other than CancelCmd and ExtractCmd are
                        // ignored.
                        switch (message!.Type) {
                            case PipeCommons.PipeMessageTypes.CancelCmd:
                                Installer.Cancel(message.ID);
                                break;
                            case PipeCommons.PipeMessageTypes.ExtractCmd:
                                string[]? extraArgs = message.ExtraArgs;
                                bool sevenZipSharpSetFileTimeWhenExtracted = false;
                                if (extraArgs != null) {
                                    // Only the first argument with this prefix counts. For
                                    // example, "/SevenZipSharpSetFileTimeWhenExtracted=TRUE"
                                    // becomes "TRUE" and gives true. Any other value, or no such
                                    // argument, gives false.
                                    string searchPattern = "/SevenZipSharpSetFileTimeWhenExtracted=";
                                    string? arg = extraArgs.FirstOrDefault(extraArg => extraArg.StartsWith(searchPattern));
                                    if (arg != null) {
                                        arg = arg.Replace(searchPattern, "");
                                        sevenZipSharpSetFileTimeWhenExtracted = string.Equals("true", arg, StringComparison.InvariantCultureIgnoreCase);
                                    }
                                }
                                // The Message field carries the extract payload as the third
                                // argument.
                                Installer.Extract(message.ID, message.Source, message.Message, sevenZipSharpSetFileTimeWhenExtracted);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex) {
                        // A failure on one message is only logged, and listening goes on. A
                        // failure outside this block ends the listener and is reported as an
                        // installer exception.
                        string errMsg = App.GetExceptionMessages(ex);
                        App.LogMessageAsync("PipeClient.RunListener.Deserialize", errMsg);
                    }
                }
            }
            catch (Exception ex) {
                string errMsg = App.GetExceptionMessages(ex);
                Installer.InstallerException("PipeClient.RunListener", errMsg);
            }
            finally {
                // Stops SendMessage from writing once the loop has ended.
                _IsConnected = false;
            }
        }
        /// <summary>
        /// Serializes the message to a single line, matching the ReadLine framing on the server
        /// side, and flushes it at once. Messages are dropped silently when the client is not
        /// connected. Write errors are reported instead of thrown.
        /// </summary>
        internal static void SendMessage(string id, string source, string message, PipeCommons.PipeMessageTypes type) {
            try {
                if (_IsConnected && !_IsShutdown) {
                    string writeString = PipeCommons.PipeMessage.ToString(new PipeCommons.PipeMessage(id, source, message, type));
                    _StreamWriter!.WriteLine(writeString);
                    _StreamWriter.Flush();
                }
            }
            catch (Exception ex) {
                string errMsg = App.GetExceptionMessages(ex);
                Installer.InstallerException("PipeClient.SendMessage", errMsg);
            }
        }
    }
}
