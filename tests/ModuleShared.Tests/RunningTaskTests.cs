/*
 * Drives RunningTask instances through each way they can end: synchronous or asynchronous work
 * that finishes or throws, an explicit End, and Cancel. WaitForCompletionAsync is awaited both
 * before and after the end, and must resolve to the final TaskState either way. The last test
 * checks PushedMessage expiry and text, and ScheduleEntryDefinition text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ModuleShared.Tests
{
    public class RunningTaskTests
    {
        /// <summary>
        /// xUnit creates a fresh class instance per test, so each test has its own manager.
        /// </summary>
        private readonly NullRunningTasksManager manager = new NullRunningTasksManager();

        [Fact]
        public async Task TasksRunToTheirEndState()
        {
            RunningTask task = manager.CreateTask("Backup", "Backing up", Cancellable: true, Indeterminate: true);
            Assert.Equal(("Backup", "Backing up", true, true), (task.Name, task.Description, task.IsCancellable, task.IsIndeterminate));
            Assert.Same(manager, task.TaskManager);

            using ManualResetEventSlim gate = new ManualResetEventSlim();
            bool ran = false;
            // The gate keeps the work blocked until the wait has begun, so the wait starts on a
            // running task.
            task.Run(t => { gate.Wait(); ran = true; });
            Task<TaskState> completion = task.WaitForCompletionAsync();
            gate.Set();
            Assert.Equal(TaskState.Finished, await completion);
            Assert.True(ran);
            Assert.True(task.Status);

            RunningTask asyncTask = manager.CreateTask("Update");
            TaskCompletionSource asyncGate = new TaskCompletionSource();
            asyncTask.RunAsync(t => asyncGate.Task);
            Task<TaskState> asyncCompletion = asyncTask.WaitForCompletionAsync();
            asyncGate.SetResult();
            Assert.Equal(TaskState.Finished, await asyncCompletion);
            // Waiting again after the end returns the stored final state.
            Assert.Equal(TaskState.Finished, await asyncTask.WaitForCompletionAsync());

            RunningTask throwing = manager.CreateTask("Import");
            // A thrown exception ends the task as Failed, with its message as StateMessage.
            throwing.Run(t => throw new InvalidOperationException("Bad file"));
            Assert.Equal(TaskState.Failed, await throwing.WaitForCompletionAsync(5000));
            Assert.Equal("Bad file", throwing.StateMessage);
            RunningTask faulting = manager.CreateTask("Sync");
            // Throwing after Task.Yield makes the fault surface through the returned task, not
            // synchronously.
            faulting.RunAsync(async t => { await Task.Yield(); throw new InvalidOperationException("Lost connection"); });
            Assert.Equal(TaskState.Failed, await faulting.WaitForCompletionAsync(5000));

            RunningTask failing = manager.CreateTask("Restore");
            failing.End(TaskState.Failed, "Archive missing");
            // Status is false after a Failed end and true after a Finished one.
            Assert.False(failing.Status);
            Assert.Equal("Archive missing", failing.StateMessage);
            Assert.Equal(TaskState.Failed, failing.State);

            RunningTask timing = manager.CreateTask("Query");
            // This wait starts before End, so it tests that End wakes pending waiters.
            Task<TaskState> timedOut = timing.WaitForCompletionAsync(5000);
            timing.End(TaskState.TimedOut);
            Assert.Equal(TaskState.TimedOut, await timedOut);
            Assert.Equal(TaskState.TimedOut, await timing.WaitForCompletionAsync(5000));
        }

        [Fact]
        public void OnlyCancellableTasksCancel()
        {
            RunningTask cancellable = manager.CreateTask("Download", Cancellable: true);
            cancellable.Cancel();
            Assert.True(cancellable.CancelPending);
            // Cancel only flags the request; the task is not ended.
            Assert.Equal(TaskState.PendingCancellation, cancellable.State);

            RunningTask fixedTask = manager.CreateTask("Install");
            fixedTask.Cancel();
            Assert.False(fixedTask.CancelPending);
            // Without Cancellable, Cancel is ignored.
            Assert.Equal(TaskState.Running, fixedTask.State);
        }

        [Fact]
        public void PushedMessagesExpireAndDescribeThemselves()
        {
            PushedMessage shortLived = new PushedMessage("Backups", "Backup done", 0);
            // An expiry of 0 counts as expired once a little time passes; the 20 ms sleep ensures
            // that.
            Thread.Sleep(20);
            Assert.True(shortLived.Expired);
            // -1 means no expiry: Expires is null, as when the argument is omitted.
            PushedMessage lasting = new PushedMessage("Backups", "Backup done", -1);
            Assert.Null(lasting.Expires);
            Assert.False(lasting.Expired);
            Assert.False(new PushedMessage("Backups", "Backup done").Expired);

            Assert.Equal("[Backups] Backup done", lasting.ToString());
            Assert.Equal("[Backups] Backup done : 42", new PushedMessage<int>("Backups", "Backup done", 42).ToString());
            Assert.Equal("[Backups] Backup done : No Parameters", new PushedMessage<string>("Backups", "Backup done", null).ToString());
            Assert.Throws<ArgumentNullException>(() => new PushedMessage(null, "Backup done"));

            ScheduleEntryDefinition entry = new ScheduleEntryDefinition
            {
                TaskMethodName = "Core.SendMessage",
                ParameterMapping = new Dictionary<string, string> { { "Message", "Restarting" }, { "Delay", "5" } }
            };
            // Mappings print as name: value pairs after the method name, joined by commas with no
            // space.
            Assert.Equal("Core.SendMessage Message: Restarting,Delay: 5", entry.ToString());
        }
    }
}
