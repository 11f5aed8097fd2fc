using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace ModuleShared.Tests
{
    public class MetricsTests
    {
        private static int FreeUdpPort()
        {
            using UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        private static async Task<MetricsInfoPacket> PublishOnce(TestServer server, TestInstance instance, string serverKey, string publisherKey)
        {
            int port = FreeUdpPort();
            MetricsInfoServer receiver = new MetricsInfoServer(port, NullLogger.Default, id => id == instance.InstanceId ? serverKey : null);
            TaskCompletionSource<MetricsInfoPacket> received = new TaskCompletionSource<MetricsInfoPacket>();
            receiver.MetricsReceived += (s, e) => received.TrySetResult(e.Data);
            Assert.True(receiver.Init());

            MetricsInfoPublisher publisher = new MetricsInfoPublisher(server, new MiniPlatformInfo(), instance, NullLogger.Default, "127.0.0.1", port, publisherKey);
            Assert.True(publisher.Init());
            publisher.UpdateMetrics();
            Task done = await Task.WhenAny(received.Task, Task.Delay(1500));
            return done == received.Task ? received.Task.Result : null;
        }

        [Fact]
        public async Task PublishedMetricsReachTheServerWithTheSameKey()
        {
            TestServer server = new TestServer();
            server.Attach(Process.GetCurrentProcess());
            server.State = ApplicationState.Ready;
            server.Users.AddRange(new[] { new SimpleUser(), new SimpleUser() });
            server.Metrics["TPS"] = new MetricInfo { RawValue = 19, MaxValue = 20 };
            server.Metrics["Slots"] = new MetricInfo { RawValue = 8, MaxValue = 8 };
            TestInstance instance = new TestInstance();

            MetricsInfoPacket packet = await PublishOnce(server, instance, "shared key", "shared key");
            Assert.NotNull(packet);
            Assert.Equal(instance.InstanceId, packet.InstanceID);
            Assert.Equal(ApplicationState.Ready, packet.State);
            Assert.Equal(100, packet.Metrics["CPU Usage"].MaxValue);
            Assert.InRange(packet.Metrics["Memory Usage"].RawValue, 1, int.MaxValue);
            Assert.Equal((2, 8), (packet.Metrics["Active Users"].RawValue, packet.Metrics["Active Users"].MaxValue));
            Assert.Equal((19, 20), (packet.Metrics["TPS"].RawValue, packet.Metrics["TPS"].MaxValue));
            Assert.Equal((95, 100), (packet.Metrics["TPS"].Percent, packet.Metrics["Slots"].Percent));
            Assert.InRange((server.Uptime - packet.Uptime.ToTimespan()).TotalSeconds, 0, 3);

            Assert.Null(await PublishOnce(server, instance, "shared key", "another key"));

            int port = FreeUdpPort(), calls = 0;
            MetricsInfoServer receiver = new MetricsInfoServer(port, NullLogger.Default, null);
            receiver.MetricsReceived += (s, e) => { if (Interlocked.Increment(ref calls) == 1) throw new InvalidOperationException("Subscriber failed"); };
            Assert.True(receiver.Init());
            using UdpClient sender = new UdpClient();
            byte[] bytes = packet.GetBytes("any key");
            sender.Send(bytes, bytes.Length, "127.0.0.1", port);
            sender.Send(bytes, bytes.Length, "127.0.0.1", port);
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref calls) == 2, 1500));
        }

        [Fact]
        public void PacketsParseOnlyWithAValidHmac()
        {
            MetricsInfoPacket packet = new MetricsInfoPacket(Guid.NewGuid(), ApplicationState.Ready,
                new Dictionary<string, MetricInfo> { { "CPU Usage", new MetricInfo { RawValue = 5, MaxValue = 100 } } },
                new SimpleTimespan { Hours = 2, Minutes = 3 });
            byte[] bytes = packet.GetBytes("key");
            Assert.Equal(packet, MetricsInfoPacket.Parse(bytes, id => id == packet.InstanceID ? "key" : null));
            Assert.Null(MetricsInfoPacket.Parse(bytes, id => "wrong key"));
            Assert.Null(MetricsInfoPacket.Parse(bytes, id => null));

            byte[] tampered = (byte[])bytes.Clone();
            int at = Array.LastIndexOf(tampered, (byte)'5');
            tampered[at] = (byte)'9';
            Assert.Null(MetricsInfoPacket.Parse(tampered, id => "key"));
            Assert.Null(MetricsInfoPacket.Parse(new byte[10], id => "key"));

            byte[] legacy = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(packet));
            Assert.Null(MetricsInfoPacket.Parse(legacy, id => "key"));
            try
            {
                MetricsInfoPacket.AllowLegacyPacketParsing = true;
                Assert.Equal(packet, MetricsInfoPacket.Parse(legacy, id => "key"));
                MetricsInfoPacket.AllowLegacyPacketParsing = false;
                Assert.Null(MetricsInfoPacket.Parse(legacy, id => "key"));
            }
            finally
            {
                MetricsInfoPacket.AllowLegacyPacketParsing = false;
            }
        }

        [Fact]
        public void SimpleTimespansPrintParseAndSerialise()
        {
            SimpleTimespan span = SimpleTimespan.FromTimespan(new TimeSpan(1, 2, 3, 4));
            Assert.Equal("1:02:03:04", span.ToString());
            Assert.Equal(span, SimpleTimespan.Parse("1:02:03:04"));
            Assert.False(SimpleTimespan.TryParse("1:02:03", out _));
            Assert.False(SimpleTimespan.TryParse("1:02:xx:04", out _));
            Assert.Throws<FormatException>(() => SimpleTimespan.Parse("soon"));

            Assert.Equal("2 weeks, 1 days", new SimpleTimespan { Days = 15 }.ApproximateString());
            Assert.Equal("3 days, 1 hour", new SimpleTimespan { Days = 3, Hours = 1 }.ApproximateString());
            Assert.Equal("5 hours, 2 minutes", new SimpleTimespan { Hours = 5, Minutes = 2 }.ApproximateString());
            Assert.Equal("29 hours, 0 minute", new SimpleTimespan { Days = 1, Hours = 5 }.ApproximateString());
            Assert.Equal("90 minutes", new SimpleTimespan { Hours = 1, Minutes = 30 }.ApproximateString());

            SimpleTimespanJsonConverter converter = new SimpleTimespanJsonConverter();
            Assert.Equal("\"1:02:03:04\"", JsonConvert.SerializeObject(span, converter));
            Assert.Equal(span, JsonConvert.DeserializeObject<SimpleTimespan>("\"1:02:03:04\"", converter));
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<SimpleTimespan>("\"later\"", converter));
        }
    }
}
