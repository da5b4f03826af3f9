// Stand-in for DHCPLibrary, the DHCP server library: a small DHCP server (RFC 2131 messages over
// UDP) that offers the one configured address to whoever asks.
using System.Net;
using System.Net.Sockets;

namespace DHCPLibrary;

public class DhcpController
{
    private const int HeaderLength = 236;
    private const uint LeaseSeconds = 86400;
    private static readonly byte[] MagicCookie = { 99, 130, 83, 99 };
    private const byte Discover = 1, Offer = 2, Request = 3, Decline = 4, Ack = 5;

    private DhcpConfig? _config;
    private UdpClient? _socket;
    private CancellationTokenSource? _running;

    public event EventHandler<IPAddress>? IpAcknowledged;
    public event EventHandler<IPAddress>? IpDeclined;
    public event EventHandler? DhcpPacketReceived;
    public event EventHandler<IPAddress>? ConnectionLost;
    public event EventHandler<string>? ServerStoped;

    public void SetConfig(DhcpConfig config) => _config = config;

    /// <summary>
    /// Binds a UDP socket on the endpoint and answers in the background until Stop; false when the
    /// socket cannot be bound.
    /// </summary>
    public bool Start(IPEndPoint endpoint)
    {
        try
        {
            _socket = new UdpClient(endpoint) { EnableBroadcast = true };
        }
        catch (SocketException)
        {
            return false;
        }

        _running = new CancellationTokenSource();
        _ = ServeAsync(_socket, _running.Token);
        return true;
    }

    public void Stop()
    {
        _running?.Cancel();
        _socket?.Dispose();
        _socket = null;
        ServerStoped?.Invoke(this, "stopped by the caller");
    }

    private async Task ServeAsync(UdpClient socket, CancellationToken stop)
    {
        try
        {
            while (true)
                await AnswerAsync(socket, await socket.ReceiveAsync(stop), stop);
        }
        catch (Exception) when (!stop.IsCancellationRequested)
        {
            ConnectionLost?.Invoke(this, _config?.ServerAddress ?? IPAddress.None);
        }
        catch (Exception)
        {
            // Stop closed the socket.
        }
    }

    /// <summary>
    /// Answers one BOOTREQUEST: an OFFER to a DISCOVER, an ACK to a REQUEST; a DECLINE is reported.
    /// </summary>
    private async Task AnswerAsync(UdpClient socket, UdpReceiveResult received, CancellationToken stop)
    {
        var request = received.Buffer;
        if (request.Length < HeaderLength + 4 || request[0] != 1
            || !request.AsSpan(HeaderLength, 4).SequenceEqual(MagicCookie))
            return;

        DhcpPacketReceived?.Invoke(this, EventArgs.Empty);
        var options = ReadOptions(request);
        var config = _config;
        if (config == null || !options.TryGetValue(53, out var type) || type.Length != 1)
            return;

        if (type[0] == Decline)
        {
            IpDeclined?.Invoke(this, options.TryGetValue(50, out var declined) && declined.Length == 4
                ? new IPAddress(declined)
                : config.OfferedAddress);
            return;
        }

        if (type[0] is not (Discover or Request))
            return;

        var to = received.RemoteEndPoint.Address.Equals(IPAddress.Any)
            ? new IPEndPoint(IPAddress.Broadcast, received.RemoteEndPoint.Port)
            : received.RemoteEndPoint;
        await socket.SendAsync(Reply(request, config, type[0] == Discover ? Offer : Ack), to, stop);

        if (type[0] == Request)
            IpAcknowledged?.Invoke(this, config.OfferedAddress);
    }

    private static Dictionary<byte, byte[]> ReadOptions(byte[] packet)
    {
        var options = new Dictionary<byte, byte[]>();
        for (int i = HeaderLength + 4; i < packet.Length && packet[i] != 255;)
        {
            byte code = packet[i++];
            if (code == 0 || i >= packet.Length)
                continue;
            int length = Math.Min(packet[i++], packet.Length - i);
            options[code] = packet[i..(i + length)];
            i += length;
        }

        return options;
    }

    /// <summary>
    /// A BOOTREPLY of the given message type, offering the configured address.
    /// </summary>
    private static byte[] Reply(byte[] request, DhcpConfig config, byte messageType)
    {
        var reply = new List<byte>(request[..HeaderLength]);
        reply[0] = 2;
        reply[3] = 0;
        SetAddress(reply, 16, config.OfferedAddress);
        SetAddress(reply, 20, config.ServerAddress);
        reply.AddRange(MagicCookie);

        AddOption(reply, 53, messageType);
        AddOption(reply, 54, config.ServerAddress.GetAddressBytes());
        AddOption(reply, 51, BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)LeaseSeconds)));
        AddOption(reply, 1, config.Mask.GetAddressBytes());
        AddOption(reply, 3, config.Gateway.GetAddressBytes());
        AddOption(reply, 6, config.DnsServers
            .Where(dns => dns.AddressFamily == AddressFamily.InterNetwork)
            .SelectMany(dns => dns.GetAddressBytes())
            .ToArray());
        reply.Add(255);

        return reply.ToArray();
    }

    private static void SetAddress(List<byte> packet, int offset, IPAddress address)
    {
        var bytes = address.GetAddressBytes();
        for (int i = 0; i < 4; i++)
            packet[offset + i] = bytes[i];
    }

    private static void AddOption(List<byte> packet, byte code, params byte[] data)
    {
        packet.Add(code);
        packet.Add((byte)data.Length);
        packet.AddRange(data);
    }
}
