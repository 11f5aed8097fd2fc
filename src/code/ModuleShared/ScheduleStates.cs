/*
 * Enums for whether a schedule is enabled and for its behaviour on error.
 */
namespace ModuleShared
{
    public enum ScheduleEnabledState
    {
        Enabled,
        Disabled
    }

    public enum ScheduleErrorBehaviour
    {
    }
}
