using System.Net;
using System.Net.Sockets;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal static class NetworkHostConverter
    {
        public static NetworkHost ConvertToNetworkHost(string host)
        {
            var fallbackNetworkHost = new NetworkHost
            {
                DNSname = host,
                Type = NetworkHostType.DNS
            };

            if (!IPAddress.TryParse(host, out var parsedIp))
            {
                return fallbackNetworkHost;
            }

            switch (parsedIp.AddressFamily)
            {
                case AddressFamily.InterNetwork:
                    return new NetworkHost
                    {
                        IPv4Address = host,
                        Type = NetworkHostType.IPv4
                    };
                case AddressFamily.InterNetworkV6:
                    return new NetworkHost
                    {
                        IPv6Address = host,
                        Type = NetworkHostType.IPv6
                    };
                // Any other address family also falls back to a DNS host.
                default:
                    return fallbackNetworkHost;
            }
        }
    }
}
