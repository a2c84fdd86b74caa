/*
 * Sets the unit's IPv4 default gateway to one address while keeping its IPv6 gateways. The call is
 * skipped if the address is already listed, and it is retried once with a single IPv6 gateway if
 * the unit rejects the first attempt. A failure ends in a warning, not an exception.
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
    /// Strategy used for configuring Ipv4 gateway address.
    /// </summary>
    internal class Ipv4GatewayConfigurationStrategy : GatewayConfigurationStrategy
    {
        public Ipv4GatewayConfigurationStrategy(ILogger logger, IDeviceClient deviceClient) : base(logger, deviceClient)
        {
        }

        public async override Task ConfigureAsync(string addressToSet, NetworkGateway networkDefaultGateway)
        {
            if (IsAddressAlreadySet(addressToSet, networkDefaultGateway))
            {
                Logger.Debug?.Trace($"IPv4 gateway address {addressToSet} is already set on unit. It will not be sent to unit.");
                return;
            }
            Logger.Info?.Trace($"IPv4 gateway address {addressToSet} is new.");

            // The IPv4 list is replaced, not extended: a unit holding [g1, g2] ends up with only
            // the new address.
            var ipv4Addresses = new[] { addressToSet };
            // The current IPv6 gateways are sent back unchanged; this may be null if the unit
            // reported none.
            var ipv6Addresses = networkDefaultGateway.IPv6Address;

            var isSetSucceeded = await TrySendNetworkDefaultGatewayAsync(ipv4Addresses, ipv6Addresses);

            // If the unit rejects the call and holds more than one IPv6 gateway, it is tried once
            // more with only the first one. Example: [a, b] is retried as [a].
            if (!isSetSucceeded && networkDefaultGateway.IPv6Address?.Length > 1)
            {
                ipv6Addresses = new[] { networkDefaultGateway.IPv6Address[0] };
                isSetSucceeded = await TrySendNetworkDefaultGatewayAsync(ipv4Addresses, ipv6Addresses);
            }

            if (!isSetSucceeded)
            {
                Logger.Warning?.Trace($"Could not set IPv4 gateway address {addressToSet} on unit.");
            }
        }

        public override bool IsValidAddress(string addressToSet)
        {
            // The family check rejects strings that parse as IPv6, such as "::1".
            var isAddressValid = IPAddress.TryParse(addressToSet, out var parsedIp) && parsedIp.AddressFamily == AddressFamily.InterNetwork;

            if (!isAddressValid)
            {
                Logger.Debug?.Trace($"{addressToSet} is not a valid IPv4 address.");
            }

            return isAddressValid;
        }

        private static bool IsAddressAlreadySet(string addressToSet, NetworkGateway networkDefaultGateway)
        {
            // An exact string match in the current list decides; a null list counts as not set, so
            // the address is sent.
            return networkDefaultGateway.IPv4Address?.Contains(addressToSet) == true;
        }
    }
}
