/*
 * Runs a DHCP service on one chosen network adapter through a controller and passes the
 * controller's events on to a log agent. SetConfig reads the adapter's first IPv4 address, gateway
 * and DNS. It stores that address as the server address and gives the controller an address to
 * offer. Start must come after it, because Start binds the controller to the stored address, which
 * is IPAddress.None until SetConfig succeeds. Acknowledged addresses are collected, so the public
 * IpAcknowledged event fires once per address until Stop.
 */
using AgentModel.Contract;
using DHCPLibrary;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ConfigurationEditor.DeviceCommunication.DhcpServer
{
    /// <summary>
    /// Input to SetConfig; when IpAddress is null, SetConfig offers an address next to the
    /// adapter's own.
    /// </summary>
    public record DhcpServerConfig(
    NetworkInterface Interface,
    IPAddress IpAddress,
    IPAddress Mask,
    IList<IPAddress> AdditionalDnsServers);

    public record DhcpServerProperties(
    string IpAddress,
    string DefaultGateway,
    string PreferredDns);

    public class DhcpServer : IDhcpServer
    {
        private IAgent<LogMessage> _logAgent;
        private readonly DhcpController _controller;
        /// <summary>
        /// Addresses already reported through IpAcknowledged in this run; Stop clears the set, so a
        /// restart reports them again.
        /// </summary>
        private readonly HashSet<IPAddress> _acknowledgedIps;
        private bool _isServerStarted;
        /// <summary>
        /// The address the controller binds to in Start; it is IPAddress.None until SetConfig finds
        /// an IPv4 address.
        /// </summary>
        private IPAddress _serverIp;

        public event EventHandler<IPAddress>? IpAcknowledged;

        public DhcpServer(IAgent<LogMessage> logAgent)
        {
            _logAgent = logAgent;
            _controller = new DhcpController();
            _acknowledgedIps = new HashSet<IPAddress>();
            _serverIp = IPAddress.None;
        }
        /// <summary>
        /// Keeps only adapters that are up, are of Ethernet or Wi-Fi type, and hold at least one
        /// IPv4 address.
        /// </summary>
        public IEnumerable<NetworkInterface> GetAvailableNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni is { OperationalStatus: OperationalStatus.Up } && ni.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
            .Where(ni => ni.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork))
            .ToList();
        }

        /// <summary>
        /// Returns null and changes nothing when the adapter has no IPv4 address; otherwise it
        /// configures the controller before returning what was applied.
        /// </summary>
        public DhcpServerProperties? SetConfig(DhcpServerConfig config)
        {
            var ipProps = config.Interface.GetIPProperties();

            var unicast = ipProps.UnicastAddresses
                .FirstOrDefault(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork);

            if (unicast == null)
                return null;

            // A missing gateway or DNS becomes IPAddress.None and is reported in that form; a missing
            // gateway is passed on in that form too, a missing DNS is left out.
            var gateway = ipProps.GatewayAddresses
                .FirstOrDefault(ga => ga.Address.AddressFamily == AddressFamily.InterNetwork)?.Address
                ?? IPAddress.None;

            var primaryDns = ipProps.DnsAddresses
                .FirstOrDefault(d => d.AddressFamily == AddressFamily.InterNetwork)
                ?? IPAddress.None;

            _serverIp = unicast.Address;
            byte[] bytes = _serverIp.GetAddressBytes();
            bytes[3] = (byte)(bytes[3] < 254 ? bytes[3] + 1 : bytes[3] - 1);
            var recommendedAddress = new IPAddress(bytes);

            // The adapter's own DNS, if it has one, comes first, ahead of the caller's extra servers.
            var dnsServers = primaryDns.Equals(IPAddress.None) ? new List<IPAddress>() : new List<IPAddress> { primaryDns };
            dnsServers.AddRange(config.AdditionalDnsServers);

            var ctrlConfig = new DhcpConfig(
            config.IpAddress ?? recommendedAddress,
            config.Mask,
            gateway,
            dnsServers,
            _serverIp);

            _controller.SetConfig(ctrlConfig);

            // Reports the address applied: the supplied one, else the suggested one.
            return new DhcpServerProperties(
            (config.IpAddress ?? recommendedAddress).ToString(),
            gateway.ToString(),
            primaryDns.ToString());
        }

        public void Start()
        {
            _logAgent.Send(new LogMessage("[START]    Запуск DHCP-сервера"));

            // Each Start adds one subscription per handler and Stop removes one, so the calls
            // should alternate, or every event would be handled more than once.
            _controller.IpAcknowledged += OnIpAcknowledged;
            _controller.IpDeclined += OnIpDeclined;
            _controller.DhcpPacketReceived += OnDhcpPacketReceived;
            _controller.ConnectionLost += OnConnectionLost;
            _controller.ServerStoped += OnServerStopped;

            var endpoint = new IPEndPoint(_serverIp, 50067);
            // Only a successful start is confirmed in the log.
            _isServerStarted = _controller.Start(endpoint);

            if (_isServerStarted)
            {
                _logAgent.Send(new LogMessage("[START]    DHCP-сервер запущен"));
            }
        }

        private void OnIpAcknowledged(object? sender, IPAddress ip)
        {
            _logAgent.Send(new LogMessage($"[ACK]     Устройство приняло IP: {ip}"));
            // HashSet.Add returns false for an address already present, so a repeat
            // acknowledgement is logged but not raised again.
            if (!_acknowledgedIps.Add(ip))
            {
                _logAgent.Send(new LogMessage($"[ACK]     IP {ip} уже был назначен, событие пропущено"));
                return;
            }

            IpAcknowledged?.Invoke(this, ip);
        }

        private void OnIpDeclined(object? sender, IPAddress ip)
        {
            _logAgent.Send(new LogMessage($"[DECLINE] Устройство отклонило IP: {ip}"));
        }

        private void OnDhcpPacketReceived(object? sender, EventArgs e)
        {
            // The time shown is the local clock time at which the handler runs.
            _logAgent.Send(new LogMessage($"[PACKET]  DHCP-пакет получен ({DateTime.Now:HH:mm:ss})"));
        }

        private void OnConnectionLost(object? sender, IPAddress ip)
        {
            _logAgent.Send(new LogMessage($"[TIMEOUT] Соединение потеряно (IP: {ip})"));
        }

        private void OnServerStopped(object? sender, string msg)
        {
            _logAgent.Send(new LogMessage("[STOP]    DHCP-сервер остановлен: " + msg));
        }


        public void Stop()
        {
            _logAgent.Send(new LogMessage("[STOP]    Остановка DHCP-сервера"));

            _controller.IpAcknowledged -= OnIpAcknowledged;
            _controller.IpDeclined -= OnIpDeclined;
            _controller.DhcpPacketReceived -= OnDhcpPacketReceived;
            _controller.ConnectionLost -= OnConnectionLost;
            _controller.ServerStoped -= OnServerStopped;
            _acknowledgedIps.Clear();

            _controller.Stop();
        }
    }
}
