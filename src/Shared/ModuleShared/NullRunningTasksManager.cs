/*
 * A task manager that keeps nothing. It hands out RunningTask objects linked to itself but never
 * tracks, pushes or removes them, so lookups return null and DismissAll reports failure.
 */
using System;

namespace ModuleShared
{
	public class NullRunningTasksManager : IRunningTasksManager
	{
		public RunningTask CreateTask(string Name = "", string Description = "", bool Cancellable = false, bool Indeterminate = false, bool PrimaryTask = false, Guid? WithId = null, bool Hidden = false, bool DontPropagate = false)
		{
			// WithId, Hidden and DontPropagate are ignored, and each task gets a new random Id.
			return new RunningTask(this)
			{
				Name = Name,
				Description = Description,
				Id = Guid.NewGuid(),
				IsCancellable = Cancellable,
				IsIndeterminate = Indeterminate,
				IsPrimaryTask = PrimaryTask
			};
		}

		public ActionResult DismissAll(Guid userId, bool otherUsers = false)
		{
			return RunningTask.Failure;
		}

		public RunningTask GetTaskByID(Guid Id)
		{
			return null;
		}

		public void PushTaskUpdates(RunningTask Task, bool RateLimit = false)
		{
		}

		public void RemoveTask(RunningTask Task)
		{
		}
	}
}
