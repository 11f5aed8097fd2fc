/*
 * Plain data record for one event: identity, timestamp, text, source, user, and a lifecycle state
 * from the nested enum.
 */
using System;

namespace ModuleShared
{
	public class EventEntry
	{
		public Guid EventID { get; set; }
		public EventState CurrentState { get; set; }
		public DateTime Timestamp { get; set; }
		public String Title { get; set; }
		public String Description { get; set; }
		public String Source { get; set; }
		public String User { get; set; }

		public enum EventState
		{
			None,
			AwaitingAcknowledgement,
			Acknowledged,
			Dismissed
		}
	}
}
