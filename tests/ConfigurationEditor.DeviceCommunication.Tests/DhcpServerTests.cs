/*
 * Runs DhcpServer on the loopback interface and talks to it with hand-built BOOTREQUEST packets
 * from a UdpClient. The tests check the address SetConfig reports, the message types of the
 * replies, the IpAcknowledged event and the log lines sent to a recording IAgent. Exchange builds
 * one request and waits up to five seconds for the reply, and MessageType walks the reply's
 * options to find option 53.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using AgentModel.Contract;
using Dhcp = ConfigurationEditor.DeviceCommunication.DhcpServer;

namespace ConfigurationEditor.DeviceCommunication.Tests;

public class DhcpServerTests
{
    private sealed class RecordingAgent : IAgent<LogMessage>
    {
        public ConcurrentQueue<string> Lines { get; } = new();
        public void Send(LogMessage message) => Lines.Enqueue(message.Text);
    }

    private static readonly NetworkInterface Loopback = NetworkInterface.GetAllNetworkInterfaces()
        .First(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Loopback);

    private static readonly IPAddress Offered = IPAddress.Parse("127.0.0.9");

    [Fact]
    public void SetConfigReportsTheSuggestedOrTheSuppliedAddress()
    {
        var server = new Dhcp.DhcpServer(new RecordingAgent());
        var mask = IPAddress.Parse("255.0.0.0");

        Assert.Equal("127.0.0.2", server.SetConfig(new Dhcp.DhcpServerConfig(Loopback, null!, mask, []))!.IpAddress);
        Assert.Equal("127.0.0.9", server.SetConfig(new Dhcp.DhcpServerConfig(Loopback, Offered, mask, []))!.IpAddress);
    }

    [Fact]
    public async Task ServerOffersAndAcknowledgesTheConfiguredAddressOnce()
    {
        var agent = new RecordingAgent();
        var server = new Dhcp.DhcpServer(agent);
        var acknowledged = new ConcurrentQueue<IPAddress>();
        server.IpAcknowledged += (_, ip) => acknowledged.Enqueue(ip);
        server.SetConfig(new Dhcp.DhcpServerConfig(Loopback, Offered, IPAddress.Parse("255.0.0.0"), []));
        server.Start();
        try
        {
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var offer = await Exchange(client, 1);
            // A DISCOVER (1) gets an OFFER (2) carrying the offered address in yiaddr, bytes 16 to
            // 19.
            Assert.Equal((2, Offered), (MessageType(offer), new IPAddress(offer[16..20])));
            Assert.Equal(5, MessageType(await Exchange(client, 3)));
            // A second REQUEST is still answered with an ACK (5), but the event below must have
            // fired only once. The server marks the repeat with its own text in the "[ACK]" log
            // line.
            Assert.Equal(5, MessageType(await Exchange(client, 3)));

            // SpinUntil polls for up to five seconds, since a log line may arrive after the reply
            // has been read.
            Assert.True(SpinWait.SpinUntil(() => agent.Lines.Any(l => l.StartsWith("[ACK]") && l.Contains("уже")), 5000));
            Assert.Equal([Offered], acknowledged);
        }
        finally
        {
            server.Stop();
        }

        // Stop must leave a "[STOP]" line as the agent's last message.
        Assert.StartsWith("[STOP]", agent.Lines.Last());
    }

    /// <summary>
    /// Sends a BOOTREQUEST of the given DHCP message type to the server and returns its reply.
    /// </summary>
    private static async Task<byte[]> Exchange(UdpClient client, byte type)
    {
        // 236 header bytes plus 8 option bytes: the magic cookie, option 53 with one byte and the
        // end marker 255. op 1 is BOOTREQUEST; htype 1 and hlen 6 describe an Ethernet address.
        var request = new byte[244];
        (request[0], request[1], request[2]) = (1, 1, 6);
        new byte[] { 99, 130, 83, 99, 53, 1, type, 255 }.CopyTo(request, 236);
        // The test expects the server to listen on loopback port 50067.
        await client.SendAsync(request, new IPEndPoint(IPAddress.Loopback, 50067));
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        // If no reply arrives within five seconds, the token cancels ReceiveAsync and the test
        // fails with an exception.
        return (await client.ReceiveAsync(timeout.Token)).Buffer;
    }

    private static int MessageType(byte[] reply)
    {
        // Options start at 240, right after the cookie. Each step skips code, length and data
        // (length + 2) until it reaches the end marker 255. Returns 0 when option 53 is absent.
        for (int i = 240; reply[i] != 255; i += reply[i + 1] + 2)
            if (reply[i] == 53)
                return reply[i + 2];
        return 0;
    }
}
