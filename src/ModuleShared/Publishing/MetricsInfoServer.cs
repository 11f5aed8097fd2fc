/*
 * Receives metrics datagrams on a UDP port and raises MetricsReceived for each one that parses
 * and, when a key source is given, verifies. Init binds to the port on all interfaces and starts a
 * background receive loop. The key source maps an instance ID to its shared key; a null key source
 * skips verification. Packets that fail are dropped without notice.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace ModuleShared;

public class MetricsInfoServer
{
    private readonly int port;
    private readonly ILogger log;
    private readonly Func<Guid, string> keySource;
    private UdpClient client;
    private CancellationToken token;
    public event EventHandler<EventArgs<MetricsInfoPacket>> MetricsReceived;

    public MetricsInfoServer(int Port, ILogger log, Func<Guid, string> HMAKKeySource)
    {
        port = Port;
        this.log = log;
        keySource = HMAKKeySource;
    }

    public bool Init()
    {
        try
        {
            client = new() { ExclusiveAddressUse = false };
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            // A default token can never be cancelled, so the loop's cancellation check never ends
            // it.
            token = new System.Threading.CancellationToken();
            // The async void loop returns at its first await, so Init continues while receiving
            // runs in the background.
            WaitForPackets(token);
            log.Info($"Metrics server started OK on port {port}");
            return true;
        }
        catch (Exception ex)
        {
            log.WriteException(ex);
            client?.Dispose();
            return false;
        }
    }

    private async void WaitForPackets(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var result = await client.ReceiveAsync();
                var packet = MetricsInfoPacket.Parse(result.Buffer, keySource);
                if (packet != null)
                {
                    // Handlers run before the next receive starts, so a slow handler delays later
                    // packets.
                    MetricsReceived?.Invoke(this, new EventArgs<MetricsInfoPacket>(packet));
                }
            }
            catch (Exception ex)
            {
                log.Debug("Exception receiving server metrics.");
                log.WriteException(ex);
            }
        }
    }
}
