/*
 * Routes text written to this TextWriter into an ILogger at debug level, and WriteLine drops one
 * exact noisy line.
 */
using ModuleShared;
using System.IO;
using System.Text;

namespace ModuleShared
{
	public class TextWriterWrapper : TextWriter
	{
		private readonly ILogger LogSource;
		public override Encoding Encoding => Encoding.Default;

		public TextWriterWrapper(ILogger log)
		{
			LogSource = log;
		}

		public override void WriteLine(string value)
		{
			//Hide specific noisy messages
			if (value == "Got a bad hardware address length for an AF_PACKET 16 8")
				return;

			LogSource.Debug(value);
		}

		public override void Write(string format, params object[] arg)
		{
			// The format is filled with its arguments and logged as one entry, with no newline
			// added.
			LogSource.Debug(string.Format(format, arg));
		}
	}
}
