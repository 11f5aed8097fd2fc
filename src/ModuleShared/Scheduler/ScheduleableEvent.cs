using System;

namespace ModuleShared
{
    /// <summary>
    /// Marks an event as usable as a trigger on a schedule.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public sealed class ScheduleableEvent : Attribute
    {
        /// <summary>
        /// Defaults to an empty string. AppServerBase.StateChanged carries this attribute.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Marks an event as usable as a trigger on a schedule
        /// </summary>
        /// <param name="Description">Friendly name of this event</param>
        public ScheduleableEvent(string Description = "")
        {
            this.Description = Description;
        }
    }
}
