/*
 * Tracks a background operation that is also an ActionResult, holding its progress, state, timing
 * and IRunningTasksManager. The shared Success, Failure and AccessDenied instances and the
 * FailureReason helpers give completed results. The public constructor makes a live task bound to
 * the current session's user and last invoked method. Change events and manager pushes stay off
 * until EnableUpdates is called. End sets the final state and Status, then removes the task from
 * its manager, keeping it for at least five seconds after its start unless FastDismiss is set.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ModuleShared
{
	public class TaskSummary
	{
		public Guid Id { get; set; }
		public bool IsCancellable { get; set; }
		public int ProgressPercent { get; set; }
		public bool IsIndeterminate { get; set; }
		public TaskState State { get; set; }
	}

	public class TaskStateChangedEventArgs : EventArgs
	{
		public TaskState OldState { get; private set; }
		public TaskState NewState { get; private set; }

		public TaskStateChangedEventArgs(TaskState OldState, TaskState NewState)
		{
			this.OldState = OldState;
			this.NewState = NewState;
		}
	}

	public class RunningTask: ActionResult
	{
		/// <summary>
		/// This is true while updates are off or the task is hidden from the UI, so a hidden task
		/// never raises change events, even after EnableUpdates.
		/// </summary>
		private bool SuppressUpdates { get => _SuppressUpdates || HideFromUI; set => _SuppressUpdates = value; }
		/// <summary>
		/// It starts true, so every new task, including the shared static results, stays silent
		/// until EnableUpdates is called.
		/// </summary>
		private bool _SuppressUpdates = true;

		private TaskState _State;
		private int _progressPercent;
		private bool _isIndeterminate;

		internal bool HasBeenRemoved { get; set; }

		public static RunningTask AccessDeniedReason(FormattableString Reason)
		{
			return new RunningTask(false, Reason);
		}

		public static RunningTask AccessDeniedReason(RawString Reason)
		{
			return new RunningTask(false, Reason);
		}

		public static RunningTask FailureReason(RawString Reason)
		{
			return new RunningTask(false, Reason.Value);
		}

		public static RunningTask FailureReason(FormattableString Reason)
		{
			return new RunningTask(false, Reason);
		}

		public static RunningTask FailureReason(RawString Reason, string SupportURL, RawString SupportTitle = null)
		{
			return new RunningTask(false, Reason, SupportURL, SupportTitle);
		}

		public static RunningTask FailureReason(FormattableString Reason, string SupportURL, FormattableString SupportTitle = null)
		{
			return new RunningTask(false, Reason, SupportURL, SupportTitle);
		}

		public static RunningTask FromBool(bool value)
		{
			if (value)
				return RunningTask.Success;
			else
				return RunningTask.Failure;
		}

		[JsonIgnore]
		public static RunningTask Success { get; } = new RunningTask(true);
		[JsonIgnore]
		public static RunningTask Failure { get; } = new RunningTask(false);
		[JsonIgnore]
		public static RunningTask AccessDenied { get; } = new RunningTask(false, "Access Denied. You do not have permission to perform this operation");

		public bool IsPrimaryTask { get; set; }
		public DateTime StartTime { get; private set; }
		public Guid Id { get; set; }
		public Guid? RemoteInstanceId { get; set; }
		public Guid? ParentTaskId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool HideFromUI { get; set; }
		public bool FastDismiss { get; set; }
		public DateTime LastUpdatePushed { get; internal set; }
		[JsonIgnore]
		public DateTime LastUpdateReceived { get; set; }
		/// <summary>
		/// The new value is stored even while updates are suppressed; only the event and the
		/// rate-limited push are skipped. Setting the same value again does nothing.
		/// </summary>
		public int ProgressPercent
		{
			get => _progressPercent;
			set
			{
				if (value != _progressPercent)
				{
					_progressPercent = value;

					if (SuppressUpdates)
						return;

					ProgressChanged?.Invoke(this, EventArgs.Empty);
					TaskManager?.PushTaskUpdates(this, true);
				}
			}
		}
		public string Speed { get; set; }
		public bool IsCancellable { get; set; }
		[JsonIgnore]
		public bool CancelPending { get; private set; }
		[JsonIgnore]
		public Guid Owner { get; private set; }
		public string Origin { get; private set; }
		public bool DontPropagate { get; set; }
		/// <summary>
		/// Unlike ProgressPercent, a change here is pushed without rate limiting and raises no
		/// event.
		/// </summary>
		public bool IsIndeterminate
		{
			get => _isIndeterminate;
			set
			{
				if (value != _isIndeterminate)
				{
					_isIndeterminate = value;

					if (SuppressUpdates)
						return;

					TaskManager?.PushTaskUpdates(this);
				}
			}
		}

		public event EventHandler<TaskStateChangedEventArgs> StateChanged;
		public event EventHandler<TaskStateChangedEventArgs> TaskEnded;

		public event EventHandler<EventArgs> ProgressChanged;

		/// <summary>
		/// Setting the same value does nothing. Otherwise StateChanged fires with the previous
		/// state, before the manager push.
		/// </summary>
		public TaskState State
		{
			get => _State;
			set
			{
				var oldState = _State;
				if (value != _State)
				{
					_State = value;

					if (SuppressUpdates)
						return;

					StateChanged?.Invoke(this, new TaskStateChangedEventArgs(oldState, value));
					TaskManager?.PushTaskUpdates(this);
				}
			}
		}
		public string StateMessage { get; set; }
		[JsonIgnore]
		public IRunningTasksManager TaskManager { get; private set; }
		public DateTime? EndTime { get; private set; }

		/// <summary>
		/// This stops no running work. It only sets CancelPending and moves State to
		/// PendingCancellation, which listeners see if updates are enabled.
		/// </summary>
		public void Cancel()
		{
			if (!IsCancellable)
				return;

			CancelPending = true;
			State = TaskState.PendingCancellation;
		}

		public void EnableUpdates()
		{
			SuppressUpdates = false;
		}

		/// <summary>
		/// Captures the calling session's user and last invoked method. With no session, Owner is
		/// Guid.Empty and Origin is empty.
		/// </summary>
		public RunningTask(IRunningTasksManager source)
		{
			TaskManager = source;
			Owner = AMPSession.Current?.UserId ?? Guid.Empty;
			Origin = AMPSession.Current?.LastInvokedMethod ?? String.Empty;
			StartTime = DateTime.UtcNow;
			LastUpdatePushed = DateTime.UtcNow;
			Status = true;
		}

		[JsonConstructor]
		RunningTask() { }
		private RunningTask(bool Status): base(Status) { State = Status ? TaskState.Finished : TaskState.Failed; }
		private RunningTask(bool Status, RawString Reason) : base(Status, Reason) { State = Status ? TaskState.Finished : TaskState.Failed; }
		private RunningTask(bool Status, FormattableString Reason) : base(Status, Reason) { State = Status ? TaskState.Finished : TaskState.Failed; }
		private RunningTask(bool Status, FormattableString Reason, string SupportURL, FormattableString SupportTitle) : base(Status, Reason, SupportURL, SupportTitle) { State = Status ? TaskState.Finished : TaskState.Failed; }
		private RunningTask(bool Status, RawString Reason, string SupportURL, RawString SupportTitle) : base(Status, Reason, SupportURL, SupportTitle) { State = Status ? TaskState.Finished : TaskState.Failed; }

		public void PushUpdates(bool RateLimited = false)
		{
			TaskManager?.PushTaskUpdates(this, RateLimited);
		}

		/// <summary>
		/// An earlier StateMessage is kept, and Reason is used only when none was set.
		/// </summary>
		public void End(TaskState NewState = TaskState.Finished, string Reason = "")
		{
			var oldState = State;
			EndTime = DateTime.UtcNow;

			if (StateMessage == null)
				StateMessage = Reason;

			State = NewState;

			// These states set Status to false. Finished and any other state leave Status as it
			// was.
			switch (NewState)
			{
				case TaskState.Failed:
				case TaskState.UserActionRequired:
				case TaskState.Cancelled:
				case TaskState.TimedOut:
					Status = false;
					break;
			}

			TimeSpan runtime = EndTime.Value - StartTime;

			// For example, a task that ends 1.2 s after it started is removed after a further 3.8
			// s. With FastDismiss, or a runtime of 5 s or more, it is removed at once.
			if (runtime.TotalSeconds < 5 && !FastDismiss)
			{
				Task.Run(async () => {
					await Task.Delay(5000 - (int)runtime.TotalMilliseconds);
					TaskManager?.RemoveTask(this);
				});
			}
			else
			{
				TaskManager?.RemoveTask(this);
			}

			// TaskEnded fires even while updates are suppressed, right after removal has been
			// started or scheduled.
			TaskEnded.InvokeSafe(this, new TaskStateChangedEventArgs(oldState, NewState));
		}

		/// <summary>
		/// Completes with the final state when TaskEnded fires, and returns at once if the task is
		/// already in an end state. A positive timeout cancels the returned task instead of giving
		/// a state.
		/// </summary>
		public System.Threading.Tasks.Task<TaskState> WaitForCompletionAsync(int timeout = 0)
		{
			TaskState state = State;

			if (state == TaskState.Finished || state == TaskState.Failed || state == TaskState.Cancelled || state == TaskState.UserActionRequired || state == TaskState.TimedOut)
				return System.Threading.Tasks.Task.FromResult(State);

			var tcs = new System.Threading.Tasks.TaskCompletionSource<TaskState>();

			if (timeout > 0)
			{
				// TrySetCanceled does nothing once a result has been set, so a late timeout leaves
				// a finished wait unchanged.
				var cts = new System.Threading.CancellationTokenSource(timeout);
				cts.Token.Register(() => tcs.TrySetCanceled(), useSynchronizationContext: false);
			}

			EventHandler<TaskStateChangedEventArgs> disp = null;
			disp = (sender, e) =>
			{
				state = e.NewState;

				if (state == TaskState.Finished || state == TaskState.Failed || state == TaskState.Cancelled || state == TaskState.UserActionRequired || state == TaskState.TimedOut)
				{
					TaskEnded -= disp;
					tcs.TrySetResult(e.NewState);
				}
			};

			this.TaskEnded += disp;
			// Runs the handler once straight away with the current State, to catch an end that
			// happened between the check above and subscribing.
			disp(this, new TaskStateChangedEventArgs(state, State));
			return tcs.Task;
		}

		/// <summary>
		/// Starts the work on the thread pool and returns this at once. If the work throws, the
		/// task ends as Failed with the exception message; otherwise it ends as Finished.
		/// </summary>
		public RunningTask Run(Action<RunningTask> value)
		{
			Task.Run(() => {
				try
				{
					value.Invoke(this);
				}
				catch (Exception ex)
				{
					this.End(TaskState.Failed, ex.Message);
					return;
				}
				this.End(TaskState.Finished);
			});
			return this;
		}

		/// <summary>
		/// Works like Run but awaits the returned Task, so faults in asynchronous work also end the
		/// task as Failed.
		/// </summary>
		public RunningTask RunAsync(Func<RunningTask, Task> value)
		{
			Task.Run(async () => {
				try
				{
					await value.Invoke(this);
				}
				catch (Exception ex)
				{
					this.End(TaskState.Failed, ex.Message);
					return;
				}
				this.End(TaskState.Finished);
			});
			return this;
		}

		public override string ToString()
		{
			return $"{Name} - {State}";
		}
	}
}
