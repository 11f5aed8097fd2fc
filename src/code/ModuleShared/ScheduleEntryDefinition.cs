/*
 * Holds the data for one scheduled task: the method to run, its parameter values by name, error
 * behaviour, enabled state (Enabled by default), ordering and last-error details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleShared
{
    public class ScheduleEntryDefinition
    {
        public Guid Id { get; set; }
        public string TaskMethodName { get; set; }
        public Dictionary<string, string> ParameterMapping { get; set; }
        public ScheduleErrorBehaviour ErrorBehaviour { get; set; }
        public ScheduleEnabledState EnabledState { get; set; } = ScheduleEnabledState.Enabled;
        public bool Locked { get; set; }
        public Guid? CreatedBy { get; set; }
        public int Order { get; set; }
        public bool WaitForComplete { get; set; }
        public bool LastExecuteError { get; set; }
        public string LastErrorReason { get; set; }

        public override string ToString()
        {
            // ParameterMapping must be non-null here; e.g. "Backup" with {Keep: 5} gives "Backup
            // Keep: 5".
            return $"{TaskMethodName} {string.Join(",", ParameterMapping.Select(kvp => $"{kvp.Key}: {kvp.Value}"))}";
        }
    }
}
