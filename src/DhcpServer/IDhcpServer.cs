/*
 * Contract for a DHCP server: pick interfaces, apply config, start and stop, and report
 * acknowledged IP addresses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace ConfigurationEditor.DeviceCommunication.DhcpServer
{
    public interface IDhcpServer
    {
        event EventHandler<IPAddress> IpAcknowledged;

        IEnumerable<NetworkInterface> GetAvailableNetworkInterfaces();

        DhcpServerProperties SetConfig(DhcpServerConfig config);

        void Start();

        void Stop();
    }
}
