using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PipeCommons
{
	/// <summary>
	/// Shared identifiers for both pipe ends. Pipe names and marker strings must match exactly on
	/// both sides, so changing one here breaks the link to the main application.
	/// </summary>
	public class PipeIDs
	{
		public PipeIDs()
		{}

		public static string guidPipeOut = "e5eab907-a660-4fd6-a5a3-ab9695ea14db";
		public static string guidPipeIn = "a9d00971-3ead-4cac-a9c5-1caf16bbc9d8";
		public static string guidQuitMsg = "9251ce2f-4bd2-462c-847e-f4d81c28707f";
		public static string guidProgressMsg = "77d694eb-509c-4a45-91a1-ab5eb3970ffb";
		/// <summary>
		/// Sent as the Message text of a DownloadMessage once an extraction ends, so the receiver
		/// compares message bodies against these values.
		/// </summary>
		public static string guidFinishedMsg = "46d165eb-509c-4a45-91a1-ab5eb3970ffb";
		public static string guidShowInstallerMsg = "2050d8f3-d844-484c-9606-dc212155f3f5";
		public static string guidHideInstallerMsg = "5439e0ee-82b2-46fd-9d1d-b0c158094935";
	}

	public class PipeMessage
	{
		public string ID { get; set; }
		public string Source { get; set; }
		public string Message { get; set; }
		public PipeMessageTypes Type { get; set; }
		public string[] ExtraArgs { get; set; }

		public PipeMessage()
		{
			ID = "";
			Source = "";
			Message = "";
			Type = PipeMessageTypes.Message;
		}

		public PipeMessage(string id, string source, string message)
		{
			ID = id;
			Source = source;
			Message = message;
			Type = PipeMessageTypes.Message;
		}

		public PipeMessage(string id, string source, string message, PipeMessageTypes type)
		{
			ID = id;
			Source = source;
			Message = message;
			Type = type;
		}

		/// <summary>
		/// Wraps any serializer failure so the caller sees which direction of the pipe conversion
		/// failed, with the cause kept as the inner exception.
		/// </summary>
		public static string ToString(PipeMessage msg)
		{
			try
			{
				return JsonConvert.SerializeObject(msg);
			}
			catch (Exception e)
			{
				throw new Exception("PipeMessage.ToString", e);
			}
		}

		/// <summary>
		/// Null input or a JSON null literal is passed to the deserializer unchanged; the result
		/// may be null, and callers must check it.
		/// </summary>
		public static PipeMessage FromString(string data)
		{
			try
			{
				return JsonConvert.DeserializeObject<PipeMessage>(data);
			}
			catch (Exception e)
			{
				throw new Exception("PipeMessage.FromString", e);
			}
		}

		/// <summary>
		/// Joins messages down the inner-exception chain, one per line, outermost first.
		/// </summary>
		internal static string GetExceptionMessages(Exception e)
		{
			var msg = e.Message;
			if(e.InnerException != null)
			{
				msg += "\n" + GetExceptionMessages(e.InnerException);
			}
			return msg;
		}
	}
}
