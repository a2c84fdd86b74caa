/*
 * Sets the unit's IPv6 default gateway to one address while keeping its IPv4 gateways, and skips
 * the call when the address is already listed. Unlike the IPv4 strategy it makes a single attempt
 * with no reduced retry, and a failure only logs a warning.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Strategy used for configuring Ipv6 gateway address.
    /// </summary>
    internal class Ipv6GatewayConfigurationStrategy : GatewayConfigurationStrategy
    {
        public Ipv6GatewayConfigurationStrategy(ILogger logger, IDeviceClient deviceClient) : base(logger, deviceClient)
        {
        }

        public override async Task ConfigureAsync(string addressToSet, NetworkGateway networkDefaultGateway)
        {
            if (IsAddressAlreadySet(addressToSet, networkDefaultGateway))
            {
                Logger.Debug?.Trace($"IPv6 gateway address {addressToSet} is already set on unit. It will not be sent to unit.");
                return;
            }
            Logger.Info?.Trace($"IPv6 gateway address {addressToSet} is new.");

            // The current IPv4 gateways are sent back unchanged, while the IPv6 list becomes just
            // the new address, dropping any other IPv6 gateways.
            var ipv4Addresses = networkDefaultGateway.IPv4Address;
            var ipv6Addresses = new[] { addressToSet };

            var isSetSucceeded = await TrySendNetworkDefaultGatewayAsync(ipv4Addresses, ipv6Addresses);
            if (!isSetSucceeded)
            {
                Logger.Warning?.Trace($"Could not set IPv6 gateway address {addressToSet} on unit.");
            }
        }

        public override bool IsValidAddress(string addressToSet)
        {
            var isAddressValid = IPAddress.TryParse(addressToSet, out var parsedIp) && parsedIp.AddressFamily == AddressFamily.InterNetworkV6;

            if (!isAddressValid)
            {
                Logger.Debug?.Trace($"{addressToSet} is not a valid IPv6 address.");
            }

            return isAddressValid;
        }

        private static bool IsAddressAlreadySet(string addressToSet, NetworkGateway networkDefaultGateway)
        {
            // A null IPv6 list counts as not set; otherwise an exact string match decides.
            return networkDefaultGateway.IPv6Address?.Contains(addressToSet) == true;
        }
    }
}
