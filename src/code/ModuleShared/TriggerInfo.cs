/*
 * Describes a trigger: its identity, type, description, the names it emits, its scheduled task
 * entries and its enabled state.
 */
using System.Collections.Generic;

namespace ModuleShared
{
    public class TriggerInfo
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public IEnumerable<string> Emits { get; set; }
        public IEnumerable<ScheduleEntryDefinition> Tasks { get; set; }
        public string TriggerType { get; set; }
        public ScheduleEnabledState EnabledState { get; set; }
    }
}
