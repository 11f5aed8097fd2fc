/*
 * Gives tests a concrete AppServerBase to feed console lines into: Process passes a line to
 * ProcessOutput, which calls the MessageHandler methods whose patterns match. Each handler appends
 * to Handled, so tests see which handlers ran and in what order. Stop changes State only when
 * Stops is true, while Kill always sets Killed and Stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ModuleShared.Tests
{
    // An app server as a module writes one, with the console handlers and process the tests drive.
    public class TestServer : AppServerBase, IApplicationWrapper, IHasSimpleUserList, IReportMetrics
    {
        public TestServer() : base(NullLogger.Default)
        {
        }

        public List<string> Handled { get; } = new List<string>();
        public List<SimpleUser> Users { get; } = new List<SimpleUser>();
        public int MaxUsers => 8;
        public IDictionary<string, MetricInfo> Metrics { get; } = new Dictionary<string, MetricInfo>();
        public bool Stops { get; set; } = true;
        public bool Killed { get; private set; }

        public bool Process(string line) => ProcessOutput(line);

        /// <summary>
        /// Wraps a running process as the application process the base class works with.
        /// </summary>
        public void Attach(Process process) => ApplicationProcess = new AMPProcess(process);

        /// <summary>
        /// Matches every Player line, join lines included, and returns false, unlike the other
        /// handlers.
        /// </summary>
        [MessageHandler(@"^Player", 5)]
        private bool OnAnyPlayerLine(Match match)
        {
            Handled.Add("player line");
            return false;
        }

        [MessageHandler(@"^Player (\w+) joined$")]
        private bool OnJoined(Match match)
        {
            Handled.Add("joined " + match.Groups[1].Value);
            return true;
        }

        [MessageHandler(@"^Saved (\d+) chunks$")]
        private async Task<bool> OnSaved(Match match)
        {
            // Yielding first means the record is made after an await, which tests an asynchronous
            // handler.
            await Task.Yield();
            Handled.Add("saved " + match.Groups[1].Value);
            return true;
        }

        public void Stop()
        {
            // Setting Stops to false simulates a server that ignores the stop.
            if (Stops)
                State = ApplicationState.Stopped;
        }

        public void Kill()
        {
            Killed = true;
            State = ApplicationState.Stopped;
        }
    }

    public class TestInstance : IAMPInstanceInfo
    {
        /// <summary>
        /// A new Guid per object is the only value that differs between instances.
        /// </summary>
        public Guid InstanceId { get; } = Guid.NewGuid();
        public bool InstanceIsManaged => false;
        public string InstanceName => "Test";
        public Version AMPVersion => new Version(1, 0);
        public string AMPBuild => "";
        public AMPReleaseStreams ReleaseStream => AMPReleaseStreams.Mainline;
        public bool IsShared => false;
        public bool CommercialUsageAllowed => false;
        public IEnumerable<LicenceFeatures> LicencedFeatures => new LicenceFeatures[0];
        public bool HasFeature(LicenceFeatures Feature) => false;
        public string ModuleName => "Test";
        public int Port => 0;
        public bool AnalyticsEnabled => false;
    }
}
