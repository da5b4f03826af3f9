// Stand-in for DHCPLibrary, the DHCP server library: what the server offers to a device.
using System.Net;

namespace DHCPLibrary;

public record DhcpConfig(
    IPAddress OfferedAddress,
    IPAddress Mask,
    IPAddress Gateway,
    IList<IPAddress> DnsServers,
    IPAddress ServerAddress);
