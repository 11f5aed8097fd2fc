using System;
using ModuleShared;
using Xunit;

namespace ModuleShared.Tests
{
    public class ActionResultTests
    {
        [Fact]
        public void ResultsCarryStatusReasonAndValue()
        {
            ActionResult ok = true;
            ActionResult failed = new InvalidOperationException("disk full");
            Assert.True(ok.Status);
            Assert.False(failed.Status);
            Assert.Equal("disk full", failed.Reason);
            Assert.Equal("Failure - disk full", failed.ToString());

            ActionResult<int> typedOk = ActionResult<int>.FromActionResult(true);
            ActionResult<int> typedFailed = ActionResult<int>.FromActionResult(new Exception("no such user"));
            Assert.True(typedOk.Status);
            Assert.False(typedFailed.Status);
            Assert.Equal("no such user", typedFailed.Reason);

            ActionResult withUrl = ActionResult.FailureReason("Port in use", "https://support.example/ports");
            Assert.Equal("Port in use", withUrl.Reason);
            Assert.Equal("https://support.example/ports", withUrl.SupportURL);

            ActionResult<string> success = ActionResult<string>.Success("abc");
            Assert.True(success.Status);
            string unwrapped = success;
            Assert.Equal("abc", unwrapped);
            ActionResult<string> wrapped = "xyz";
            Assert.True(wrapped.Status);
            Assert.Equal("xyz", wrapped.Result);

            RunningTask task = RunningTask.FailureReason("Update server unreachable");
            Assert.False(task.Status);
            Assert.Equal(TaskState.Failed, task.State);
            Assert.Equal("Update server unreachable", task.Reason);
        }
    }
}
