// The caller's part: a module's app server that runs an application, reads its console and publishes its metrics.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ModuleShared;

namespace Example
{
    /// <summary>
    /// Runs a shell command as its application, reading the command's standard output line by line
    /// on the calling thread. OnPlayerJoined carries a regex-based MessageHandler attribute, and
    /// Run passes every line to ProcessOutput.
    /// </summary>
    class EchoServer : AppServerBase, IApplicationWrapper, IHasSimpleUserList
    {
        /// <summary>
        /// Set only in Run, so it stays null until Run starts; that is why Stop and Kill use the
        /// null-conditional call.
        /// </summary>
        private Process process;

        public EchoServer() : base(NullLogger.Default)
        {
        }

        /// <summary>
        /// Grows by one entry per handled join line; nothing here removes entries, so Count only
        /// rises while the program runs.
        /// </summary>
        public List<SimpleUser> Users { get; } = new List<SimpleUser>();
        public int MaxUsers => 10;

        /// <summary>
        /// The pattern is anchored at both ends and group 1 takes one word, so "Player Alice
        /// joined" yields Alice, while "Server starting" and "Player Alice joined now" do not
        /// match.
        /// </summary>
        [MessageHandler(@"^Player (\w+) joined$")]
        private bool OnPlayerJoined(Match match)
        {
            // The captured name is not stored on the user, so the list's Count is the only record
            // of who joined.
            Users.Add(new SimpleUser());
            Console.WriteLine($"Handler matched: {match.Groups[1].Value} joined ({Users.Count} online)");
            return true;
        }

        public void Run()
        {
            State = ApplicationState.Starting;
            // The shell prints three lines, then sleeps for one second, so the process is still
            // alive after its output has been read.
            process = Process.Start(new ProcessStartInfo("sh", "-c \"echo Server starting; echo Player Alice joined; echo Player Bob joined; sleep 1\"")
            {
                RedirectStandardOutput = true
            });
            // AMPProcess starts its CPU measurement from the process start time, and each CPUUsage
            // read covers only the interval since the previous read.
            ApplicationProcess = new AMPProcess(process);
            State = ApplicationState.Ready;

            string line;
            // ReadLine blocks until a line arrives and returns null at end of stream, once the
            // shell exits and closes its output; that ends the loop.
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                InjectOutput("Console", line);
                ProcessOutput(line);
            }
            // Waits for the exit after end of output, so Stopped is set only once the process has
            // ended.
            process.WaitForExit();
            State = ApplicationState.Stopped;
        }

        /// <summary>
        /// Stop and Kill both end the process the same way; neither one asks it to shut down
        /// gracefully.
        /// </summary>
        public void Stop() => process?.Kill();

        public void Kill() => process?.Kill();
    }

    class ExampleInstance : IAMPInstanceInfo
    {
        public Guid InstanceId { get; } = Guid.NewGuid();
        public bool InstanceIsManaged => false;
        public string InstanceName => "Example";
        public Version AMPVersion => new Version(1, 0);
        public string AMPBuild => "";
        public AMPReleaseStreams ReleaseStream => AMPReleaseStreams.Mainline;
        public bool IsShared => false;
        public bool CommercialUsageAllowed => false;
        public IEnumerable<LicenceFeatures> LicencedFeatures => new LicenceFeatures[0];
        public bool HasFeature(LicenceFeatures Feature) => false;
        public string ModuleName => "Example";
        public int Port => 0;
        public bool AnalyticsEnabled => false;
    }

    static class Program
    {
        static void Main()
        {
            // The same key is returned by the metrics server's lookup and given to the publisher,
            // so the two sides share it.
            const string key = "example key";
            int port;
            // Binding to loopback port 0 lets the OS choose a free UDP port; the probe is disposed
            // at the end of the using statement, freeing that port for the metrics server.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            ExampleInstance instance = new ExampleInstance();
            // The lookup ignores the id and returns the same key for every sender.
            MetricsInfoServer metricsServer = new MetricsInfoServer(port, NullLogger.Default, id => key);
            metricsServer.MetricsReceived += (s, e) =>
            {
                MetricsInfoPacket p = e.Data;
                Console.WriteLine($"Metrics received: {p.State}, CPU {p.Metrics["CPU Usage"].RawValue}%, " +
                    $"memory {p.Metrics["Memory Usage"].RawValue} MB, users {p.Metrics["Active Users"].RawValue}/{p.Metrics["Active Users"].MaxValue}, uptime {p.Uptime}");
            };
            // The server is initialised before the publisher is created, so it is listening before
            // any packet can be sent.
            metricsServer.Init();

            EchoServer server = new EchoServer();
            server.StateChanged += (s, e) => Console.WriteLine($"State: {e.PreviousState} -> {e.NextState}");
            MetricsInfoPublisher publisher = new MetricsInfoPublisher(server, new MiniPlatformInfo(), instance, NullLogger.Default, "127.0.0.1", port, key);
            publisher.Init();

            // Run blocks until the application exits, so it runs on its own thread while Main
            // publishes.
            Thread application = new Thread(server.Run);
            application.Start();
            // Once the application's output has been read, publish a fresh packet while it is still running.
            SpinWait.SpinUntil(() => server.Users.Count == 2, 5000);
            publisher.UpdateMetrics();
            application.Join();
            // Gives a received packet half a second to reach the MetricsReceived handler before
            // Main returns.
            Thread.Sleep(500);
        }
    }
}
