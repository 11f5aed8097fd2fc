/*
 * Event data for one log entry, giving its level, message, time and origin.
 */
using System;

namespace ModuleShared
{
	public class LogEventArgs : EventArgs
	{
		public string Level { get; set; }
		public string Message { get; set; }
		public DateTime Timestamp { get; set; }
		public string Origin { get; set; }
	}
}
