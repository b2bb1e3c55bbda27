// Stand-in for the main application's end of the installer's two pipes: it sends the commands
// typed on standard input to the installer and prints each message the installer sends back.
using PipeCommons;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;

namespace PipeServer {
    public static class Program {
        const string Usage = "usage: extract <archive> <key> <dest> [extra args] | cancel <id> | show | hide | quit";

        public static void Main() {
            // The installer reads guidPipeOut and writes guidPipeIn, and connects in that order.
            using var pipeOut = new NamedPipeServerStream(PipeIDs.guidPipeOut, PipeDirection.Out);
            using var pipeIn = new NamedPipeServerStream(PipeIDs.guidPipeIn, PipeDirection.In);
            Console.WriteLine("waiting for the installer to connect");
            pipeOut.WaitForConnection();
            pipeIn.WaitForConnection();
            Console.WriteLine("installer connected; " + Usage);

            using var writer = new StreamWriter(pipeOut) { AutoFlush = true };
            using var reader = new StreamReader(pipeIn);
            Task received = Task.Run(() => {
                for (string? line; (line = reader.ReadLine()) != null;) {
                    PipeMessage message = PipeMessage.FromString(line);
                    Console.WriteLine($"{message.ID} | {message.Source} | {message.Type} | {message.Message}");
                }
            });
            Task typed = Task.Run(() => {
                for (string? line; (line = Console.ReadLine()) != null;) {
                    PipeMessage? message = FromCommand(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    if (message == null) {
                        Console.WriteLine(Usage);
                    } else {
                        writer.WriteLine(PipeMessage.ToString(message));
                    }
                }
            });
            Task.WaitAny(received, typed);
        }

        static PipeMessage? FromCommand(string[] words) {
            switch (words.FirstOrDefault()) {
                case "extract" when words.Length >= 4:
                    return new PipeMessage(words[1], words[2], words[3], PipeMessageTypes.ExtractCmd) { ExtraArgs = words.Skip(4).ToArray() };
                case "cancel" when words.Length == 2:
                    return new PipeMessage(words[1], "", "", PipeMessageTypes.CancelCmd);
                case "show" when words.Length == 1:
                    return new PipeMessage("", "", PipeIDs.guidShowInstallerMsg);
                case "hide" when words.Length == 1:
                    return new PipeMessage("", "", PipeIDs.guidHideInstallerMsg);
                case "quit" when words.Length == 1:
                    return new PipeMessage("", "", PipeIDs.guidQuitMsg);
                default:
                    return null;
            }
        }
    }
}
