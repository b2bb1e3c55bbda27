using System;
using Newtonsoft.Json;

namespace PipeCommons {
    /// <summary>
    /// Fixed identifiers that both ends of the pipe compare as plain strings. For example,
    /// guidFinishedMsg is sent as the message text after an extraction ends.
    /// </summary>
    public class PipeIDs {

        public static string guidPipeOut = "e5eab907-a660-4fd6-a5a3-ab9695ea14db"; // send/receive commands to the CAD/CAM
        public static string guidPipeIn = "a9d00971-3ead-4cac-a9c5-1caf16bbc9d8"; // send/receive commands to the CAD/CAM
        public static string guidQuitMsg = "9251ce2f-4bd2-462c-847e-f4d81c28707f";
        public static string guidProgressMsg = "77d694eb-509c-4a45-91a1-ab5eb3970ffb";
        public static string guidFinishedMsg = "46d165eb-509c-4a45-91a1-ab5eb3970ffb";
        public static string guidShowInstallerMsg = "2050d8f3-d844-484c-9606-dc212155f3f5";
        public static string guidHideInstallerMsg = "5439e0ee-82b2-46fd-9d1d-b0c158094935";
    }

    /// <summary>
    /// Carried over the pipe as JSON. Newtonsoft uses the parameterless constructor, so fields
    /// missing from the JSON stay "" and Type stays Message.
    /// </summary>
    public class PipeMessage {
        public string ID { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
        public PipeMessageTypes Type { get; set; }
        public string[]? ExtraArgs { get; set; }

        public PipeMessage() {
            ID = "";
            Source = "";
            Message = "";
            Type = PipeMessageTypes.Message;
        }

        public PipeMessage(string id, string source, string message) {
            ID = id;
            Source = source;
            Message = message;
            Type = PipeMessageTypes.Message;
        }

        public PipeMessage(string id, string source, string message, PipeMessageTypes type) {
            ID = id;
            Source = source;
            Message = message;
            Type = type;
        }

        /// <summary>
        /// Static, so it does not override object.ToString. Serialization failures are rethrown
        /// with the method name, and the cause is kept as the inner exception.
        /// </summary>
        public static string ToString(PipeMessage msg) {
            try {
                return JsonConvert.SerializeObject(msg);
            } catch (Exception ec) {
                throw new Exception("PipeMessage.ToString", ec);
            }
        }

        /// <summary>
        /// Malformed JSON is rethrown the same way, wrapped with the method name.
        /// </summary>
        public static PipeMessage FromString(string data) {
            try {
                return JsonConvert.DeserializeObject<PipeMessage>(data)!;
            } catch (Exception ec) {
                throw new Exception("PipeMessage.FromString", ec);
            }
        }

        /// <summary>
        /// Joins the messages of the whole inner-exception chain, outermost first, one per line.
        /// For example, "A" wrapping "B" gives "A\nB".
        /// </summary>
        internal static string GetExceptionMessages(Exception e) {
            string msg = e.Message;
            if (e.InnerException != null) {
                msg = msg + "\n" + GetExceptionMessages(e.InnerException);
            }
            return msg;
        }
    }
}
