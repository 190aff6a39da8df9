/*
 * Carries one message as an XML string and rebuilds it from that string on the receiving side.
 * XMLEncodeMessage serializes the whole object with XmlSerializer. The string constructor
 * deserializes into a temporary instance, then copies only the fields that belong to its
 * message_type, so fields of other kinds keep their defaults.
 */
namespace PelleTec.Logic
{
	public class PipeMessage
	{
		public MessageType message_type = MessageType.NormalMessage;
		public string message = "";
		public Script.MessageStyle message_style;

		public string compilation_error_message;
		public int line;
		public int column;
		public Script.ScriptExtractToShowSyntaxError script_extract;

		public string action;
		public string explanation;
		public string path;
		public int indentation_level;

		public long position;
		public long total;
		public long bytespersecond;

		public int exit_code;
		public bool exit_on_finish;

		public PipeMessage() { }

		/// <summary>
		/// Any failure, such as malformed XML or a null deserialization result, is swallowed,
		/// leaving a default instance with NormalMessage and an empty message.
		/// </summary>
		public PipeMessage(string xml_encoded_pipe_message)
		{
			try
			{
				var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PipeMessage));
				var reader = new System.IO.StringReader(xml_encoded_pipe_message);
				var xml = serializer.Deserialize(reader) as PipeMessage;

				// Copied before the switch so the type is kept even for None, which has no case
				// and copies nothing else.
				message_type = xml.message_type;

				switch (xml.message_type)
				{
					case MessageType.NormalMessage:
						message = xml.message;
						message_style = xml.message_style;
						break;

					case MessageType.CompilationError:
						compilation_error_message = xml.compilation_error_message;
						line = xml.line;
						column = xml.column;
						script_extract = xml.script_extract;
						break;

					case MessageType.FileOrFolderAction:
						action = xml.action;
						explanation = xml.explanation;
						path = xml.path;
						indentation_level = xml.indentation_level;
						break;

					case MessageType.TransferProgress:
						position = xml.position;
						total = xml.total;
						bytespersecond = xml.bytespersecond;
						break;

					case MessageType.ReportFinished:
						exit_code = xml.exit_code;
						exit_on_finish = xml.exit_on_finish;
						break;
				}
			}
			catch { }
		}

		/// <summary>
		/// Every public field is written, whatever the message_type.
		/// </summary>
		public string XMLEncodeMessage()
		{
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PipeMessage));
			var writer = new System.IO.StringWriter();
			serializer.Serialize(writer, this);
			return writer.ToString();
		}

		public enum MessageType
		{
			None,

			NormalMessage,
			CompilationError,
			FileOrFolderAction,
			TransferProgress,
			ReportFinished
		}
	}
}
