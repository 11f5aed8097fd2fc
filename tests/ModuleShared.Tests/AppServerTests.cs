using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ModuleShared.Tests
{
    public class AppServerTests
    {
        [Fact]
        public void ConsoleLinesReachTheirHandlers()
        {
            TestServer server = new TestServer();
            Assert.True(server.Process("Player Alice joined"));
            Assert.False(server.Process("Player Bob left"));
            Assert.True(server.Process("Saved 12 chunks"));
            Assert.False(server.Process("Unrelated noise"));
            Assert.Equal(new[] { "joined Alice", "player line", "saved 12" }, server.Handled);

            server.ConsoleOutputReceived += (s, e) => e.Cancel = e.Data.Contents.Contains("secret");
            for (int i = 0; i < 45; i++)
                server.InjectOutput("Console", "line " + i);
            server.InjectOutput("Console", "a secret line");
            List<ConsoleEntry> entries = server.GetEntriesSince().ToList();
            Assert.Equal(40, entries.Count);
            Assert.Equal("line 5", entries[0].Contents);
            Assert.Equal("line 44", entries[39].Contents);

            DateTime mark = DateTime.UtcNow;
            Thread.Sleep(5);
            server.InjectOutput("Console", "late line");
            Assert.Equal("late line", Assert.Single(server.GetEntriesSince(mark)).Contents);
        }

        [Fact]
        public async Task StateChangesAreRaisedAndAwaited()
        {
            TestServer server = new TestServer();
            List<(ApplicationState, ApplicationState)> changes = new List<(ApplicationState, ApplicationState)>();
            server.StateChanged += (s, e) => changes.Add((e.PreviousState, e.NextState));

            Task<ApplicationState> ready = server.WaitForStateAsync(ApplicationState.Ready, ApplicationState.Failed);
            server.State = ApplicationState.Starting;
            Assert.False(ready.IsCompleted);
            server.State = ApplicationState.Ready;
            Assert.Equal(ApplicationState.Ready, await ready);
            Assert.True(server.WaitForStateAsync(ApplicationState.Ready).IsCompleted);
            Assert.Equal(new[] { (ApplicationState.Stopped, ApplicationState.Starting), (ApplicationState.Starting, ApplicationState.Ready) }, changes);
        }

        [Fact]
        public void ProcessMetricsComeFromTheApplicationProcess()
        {
            Process busy = Process.Start(new ProcessStartInfo("dd", "if=/dev/zero of=/dev/null bs=16M") { RedirectStandardError = true });
            try
            {
                TestServer server = new TestServer();
                server.Attach(busy);
                server.State = ApplicationState.Ready;
                Thread.Sleep(500);

                Assert.True(server.GetCPUUsage() > 0);
                Assert.True(server.GetRAMUsage() > 0);
                Assert.True(server.GetPhysicalRAMUsage() >= 16);
                string swap = File.ReadLines($"/proc/{busy.Id}/status").First(l => l.StartsWith("VmSwap:"));
                Assert.Equal(long.Parse(swap.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024, server.GetSwapUsage());
                Assert.Equal(busy.StartTime.ToUniversalTime(), server.StartTime);
                Assert.InRange(server.Uptime, TimeSpan.FromMilliseconds(400), TimeSpan.FromSeconds(30));

                server.State = ApplicationState.Stopped;
                Assert.Equal(0, server.GetCPUUsage() + server.GetRAMUsage() + server.GetPhysicalRAMUsage() + server.GetSwapUsage());
                Assert.InRange(server.StartTime, DateTime.UtcNow.AddSeconds(-1), DateTime.UtcNow);
                Assert.Equal(TimeSpan.Zero, server.Uptime);
            }
            finally
            {
                busy.Kill();
            }
        }

        [Fact]
        public async Task StopAndWaitEndsInStopped()
        {
            TestServer stopping = new TestServer { State = ApplicationState.Ready };
            stopping.StopAndWait(5000);
            Assert.Equal(ApplicationState.Stopped, stopping.State);
            Assert.False(stopping.Killed);

            TestServer stuck = new TestServer { State = ApplicationState.Ready, Stops = false };
            stuck.StopAndWait(100);
            Assert.True(stuck.Killed);
            Assert.Equal(ApplicationState.Stopped, stuck.State);

            TestServer stoppingAsync = new TestServer { State = ApplicationState.Ready };
            await stoppingAsync.StopAndWaitAsync(5000);
            Assert.Equal(ApplicationState.Stopped, stoppingAsync.State);
            Assert.False(stoppingAsync.Killed);

            TestServer stuckAsync = new TestServer { State = ApplicationState.Ready, Stops = false };
            await stuckAsync.StopAndWaitAsync(100);
            Assert.True(stuckAsync.Killed);
            Assert.Equal(ApplicationState.Stopped, stuckAsync.State);
        }
    }
}
