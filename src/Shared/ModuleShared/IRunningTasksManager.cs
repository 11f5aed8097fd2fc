/*
 * Tracks running tasks. Callers create tasks with display and behaviour options, look one up by
 * id, push updates (optionally rate limited), remove them, or dismiss all for a user.
 */
using System;

namespace ModuleShared
{
	public enum TaskState
	{
		/// <summary>
		/// Running is pinned to 0, so a default TaskState value is Running.
		/// </summary>
		Running = 0,
		Finished,
		Failed,
		Cancelled,
		PendingCancellation,
		UserActionRequired,
		TimedOut
	}

	public interface IRunningTasksManager
	{
		RunningTask CreateTask(string Name = "", string Description = "", bool Cancellable = false, bool Indeterminate = false, bool PrimaryTask = false, Guid? WithId = null, bool Hidden = false, bool DontPropagate = false);
		ActionResult DismissAll(Guid userId, bool otherUsers = false);
		RunningTask GetTaskByID(Guid Id);
		void PushTaskUpdates(RunningTask Task, bool RateLimit = false);
		void RemoveTask(RunningTask Task);
	}
}
