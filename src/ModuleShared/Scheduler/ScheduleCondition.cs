using System;

namespace ModuleShared
{
    /// <summary>
    /// Marks a method as eligible for automatic running on a schedule.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ScheduleCondition : Attribute
    {
        /// <summary>
        /// Defaults to an empty string rather than null when no description is given.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Marks a method as being runnable on a schedule
        /// </summary>
        /// <param name="Description">Friendly name of this method</param>
        public ScheduleCondition(string Description = "")
        {
            this.Description = Description;
        }
    }
}
