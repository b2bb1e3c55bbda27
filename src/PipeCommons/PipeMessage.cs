/*
 * Carries one installer event over a pipe as JSON text: the sender turns a PipeMessage into a
 * string with ToString, and the receiver rebuilds it with FromString.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PipeCommons
{
	public class PipeMessage
	{
		public string ID { get; set; }
		public string Source { get; set; }
		public string Message { get; set; }
		public PipeMessageTypes Type { get; set; }
		public string[]? ExtraArgs { get; set; }

		/// <summary>
		/// Newtonsoft uses this constructor when deserializing, so properties missing from the JSON
		/// stay empty strings rather than null, while ExtraArgs stays null.
		/// </summary>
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
		/// Joins the messages of e and each inner exception, one per line, so a FromString failure
		/// reads as the wrapper text followed by the parse error.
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
