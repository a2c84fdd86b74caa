// Stand-in camera (see README.md): time, network and security settings of the device.
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Stubs
{
    public sealed partial class StandInCamera
    {
        /// <summary>
        /// Whether the camera takes its NTP servers from DHCP.
        /// </summary>
        public bool NtpFromDhcp { get; set; }

        /// <summary>
        /// The manually set NTP servers; null when none were ever set.
        /// </summary>
        public NetworkHost[] NtpManual { get; set; }

        /// <summary>
        /// How the camera sets its clock.
        /// </summary>
        public SetDateTimeType DateTimeType { get; set; } = SetDateTimeType.Manual;

        /// <summary>
        /// Whether the camera's clock keeps daylight savings.
        /// </summary>
        public bool DaylightSavings { get; set; }

        /// <summary>
        /// The IPv4 default gateways.
        /// </summary>
        public List<string> Ipv4Gateways { get; } = new List<string>();

        /// <summary>
        /// The IPv6 default gateways.
        /// </summary>
        public List<string> Ipv6Gateways { get; } = new List<string>();

        /// <summary>
        /// The most IPv6 gateways the camera takes in one request; null for no limit.
        /// </summary>
        public int? MaximumIpv6Gateways { get; set; }

        /// <summary>
        /// Whether the camera offers HTTP digest authentication.
        /// </summary>
        public bool OffersHttpDigest { get; set; }

        /// <summary>
        /// Whether the camera offers WS username token authentication.
        /// </summary>
        public bool OffersUsernameToken { get; set; } = true;
    }

    internal sealed partial class StandInClient : IDeviceClient
    {
        public Task<NTPInformation> GetNtpAsync()
        {
            return Answer("GetNTP", camera => new NTPInformation { FromDHCP = camera.NtpFromDhcp, NTPManual = (NetworkHost[])camera.NtpManual?.Clone() });
        }

        public Task SetNtpAsync(bool fromDhcp, NetworkHost[] ntpManual)
        {
            return Answer("SetNTP", camera =>
            {
                camera.NtpFromDhcp = fromDhcp;
                camera.NtpManual = ntpManual;
            });
        }

        public Task<SystemDateTime> GetSystemDateAndTimeAsync()
        {
            return Answer("GetSystemDateAndTime", camera => new SystemDateTime { DateTimeType = camera.DateTimeType, DaylightSavings = camera.DaylightSavings });
        }

        public Task SetSystemDateAndTimeAsync(SetDateTimeType dateTimeType, bool daylightSavings)
        {
            return Answer("SetSystemDateAndTime", camera =>
            {
                camera.DateTimeType = dateTimeType;
                camera.DaylightSavings = daylightSavings;
            });
        }

        public Task<NetworkGateway> GetNetworkDefaultGatewayAsync()
        {
            return Answer("GetNetworkDefaultGateway", camera => new NetworkGateway { IPv4Address = camera.Ipv4Gateways.ToArray(), IPv6Address = camera.Ipv6Gateways.ToArray() });
        }

        public Task SetNetworkDefaultGatewayAsync(string[] ipv4Addresses, string[] ipv6Addresses)
        {
            return Answer("SetNetworkDefaultGateway", camera =>
            {
                if (ipv6Addresses?.Length > camera.MaximumIpv6Gateways)
                {
                    throw StandInCamera.BadRequest($"The camera takes at most {camera.MaximumIpv6Gateways} IPv6 gateways.");
                }
                camera.Ipv4Gateways.Clear();
                camera.Ipv4Gateways.AddRange(ipv4Addresses ?? new string[0]);
                camera.Ipv6Gateways.Clear();
                camera.Ipv6Gateways.AddRange(ipv6Addresses ?? new string[0]);
            });
        }

        public Task<DeviceServiceCapabilities> GetServiceCapabilitiesAsync()
        {
            return Answer("GetServiceCapabilities", camera => new DeviceServiceCapabilities
            {
                Security = new SecurityCapabilities { HttpDigest = camera.OffersHttpDigest, UsernameToken = camera.OffersUsernameToken },
            });
        }
    }
}
