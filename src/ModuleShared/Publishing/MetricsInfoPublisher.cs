/*
 * Sends this instance's resource metrics over UDP as signed MetricsInfoPacket frames. The
 * constructor stores the application, platform and instance details and subscribes to state
 * changes. Init connects the UDP socket and starts a repeating timer, and UpdateMetrics sends
 * nothing until Init has succeeded. Each update, whether from the timer, a state change or
 * ScheduleHandler, gathers CPU, memory and user counts plus any application-reported metrics,
 * signs them with the shared key and sends one datagram. A semaphore lets only one update build
 * and send at a time.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using Newtonsoft.Json;

namespace ModuleShared;

public class MetricsInfoPublisher
{
    private readonly IApplicationWrapper app;
    private readonly IHasSimpleUserList userList;
    private readonly IPlatformInfo platform;
    private readonly IAMPInstanceInfo instance;
    private readonly ILogger log;
    private readonly string host;
    private readonly int port;
    private readonly string PSK;
    private readonly int reportingInterval;
    private UdpClient client;
    private bool MetricsSetup;
    private readonly System.Threading.SemaphoreSlim sendlock = new(1, 1);

    public MetricsInfoPublisher(IApplicationWrapper app, IPlatformInfo platform, IAMPInstanceInfo instance, ILogger log, string Host,
        int Port, string HMAKPSK, int ReportingInterval = 5000)
    {
        this.app = app;
        // Construction fails unless the application exposes a user list.
        userList = app as IHasSimpleUserList ?? throw new ArgumentException("App must have a user list");
        this.platform = platform;
        this.instance = instance;
        this.log = log;
        host = Host;
        port = Port;
        PSK = HMAKPSK;
        // Intervals below 500 ms are raised to 500, so 100 becomes 500.
        reportingInterval = Math.Max(ReportingInterval, 500);
        // If anything fires a state changed event we also fire metrics so correct updates can be reported sooner
        app.StateChanged += App_StateChanged;
    }

    /// <summary>
    /// State changes that arrive before Init succeeds are ignored by UpdateMetrics.
    /// </summary>
    private void App_StateChanged(object sender, ApplicationStateChangeEventArgs e) => UpdateMetrics();

    public void ScheduleHandler(object sender, EventArgs e) => UpdateMetrics();

    public bool Init()
    {
        try
        {
            client = new() { ExclusiveAddressUse = false };
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Connecting a UDP client only fixes the default destination, so success does not mean
            // anything is listening there.
            client.Connect(host, port);
            log.Info($"Metrics publishing is enabled at udp://{host}:{port}.");
            MetricsSetup = true;
            // Elapsed fires on thread-pool threads, so timer updates can coincide with
            // state-change updates; sendlock keeps them from overlapping.
            var t = new Timer(reportingInterval);
            t.Elapsed += (s, e) => UpdateMetrics();
            t.Start();
            return true;
        }
        catch (Exception ex)
        {
            log.Error($"Failed to set up metrics publishing at udp://{host}:{port}");
            log.WriteException(ex);
            client?.Dispose();
            return false;
        }
    }

    public void UpdateMetrics()
    {
        if (!MetricsSetup)
        {
            return;
        }
        // No packet is sent while the state is Indeterminate.
        if (app.State == ApplicationState.Indeterminate)
        {
            return;
        }
        sendlock.Wait();
        try
        {
            var cpu = app.GetCPUUsage();
            var ram = app.GetRAMUsage();
            var maxRam = app.MaxRAMUsage;
            if (maxRam == 0)
            {
                // A zero limit falls back to installed RAM; with MiniPlatformInfo that is also 0,
                // so memory Percent reports 0.
                maxRam = platform.InstalledRAMMB;
            }

            var userCount = userList?.Users.Count ?? 0;
            var maxUsers = userList?.MaxUsers ?? 0;
            var cpuColour = "#239B2D";
            var cpuColour2 = "#239B2D";
            var cpuColour3 = "#FFF";
            // CPUInfo's model name may be null, which leaves the default colours.
            if (platform.CPUInfo.ModelName?.Contains("Ryzen", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Highlight Ryzen CPU's.
                cpuColour = "#A8221A";
                cpuColour2 = "#A8221A";
                cpuColour3 = "#FFF";
            }
            var metrics = new Dictionary<string, MetricInfo>
            {
                { "CPU Usage", new MetricInfo{ RawValue = cpu, MaxValue = 100, Color = cpuColour, Color2 = cpuColour2, Color3 = cpuColour3, Units = "%" } },
                { "Memory Usage", new MetricInfo{ RawValue = ram, MaxValue = maxRam, Color = "#246BA0", Color3 = "#FFF", Units = "MB" } },
                { "Active Users", new MetricInfo{ RawValue = userCount, MaxValue = maxUsers, Color = "#7B249E", Color3 = "#FFF" } }
            };
            if (app is IReportMetrics m)
            {
                // Application-specific metrics are added after the three standard entries.
                metrics.AddRange(m.Metrics);
            }

            var packet = new MetricsInfoPacket(instance.InstanceId, app.State, metrics, SimpleTimespan.FromTimespan(app.Uptime));
            var bytes = packet.GetBytes(PSK);
            // The datagram goes to the endpoint fixed by Connect in Init.
            client.Send(bytes, bytes.Length);
        }
        catch (Exception e)
        {
            // Failures are logged at debug level and dropped; the next trigger tries again.
            log.Debug("Exception posting server metrics.");
            log.WriteException(e);
        }
        finally
        {
            // Releases only when the count is zero, so the single slot is never exceeded.
            if (sendlock.CurrentCount == 0)
            {
                sendlock.Release();
            }
        }
    }
}
