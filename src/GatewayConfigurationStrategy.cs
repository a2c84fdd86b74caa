/*
 * Base for the IPv4 and IPv6 gateway strategies: each subclass validates an address and decides
 * which lists to send, while this class sends those lists to the unit and turns any failure into a
 * false result.
 */
using System;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Strategy used for configuring IPv4 or IPv6 gateway address.
    /// </summary>
    internal abstract class GatewayConfigurationStrategy
    {
        private readonly IDeviceClient m_deviceClient;

        protected GatewayConfigurationStrategy(ILogger logger, IDeviceClient deviceClient)
        {
            Logger = logger;
            m_deviceClient = deviceClient;
        }

        protected ILogger Logger { get; }

        public abstract Task ConfigureAsync(string addressToSet, NetworkGateway networkDefaultGateway);

        public abstract bool IsValidAddress(string addressToSet);

        protected async Task<bool> TrySendNetworkDefaultGatewayAsync(string[] ipv4Addresses, string[] ipv6Addresses)
        {
            var hasSetSucceeded = true;

            // Both lists go out in one call, so subclasses pass the other family's current
            // addresses along. Any exception is logged and swallowed, and callers see only false.
            try
            {
                await m_deviceClient.SetNetworkDefaultGatewayAsync(ipv4Addresses, ipv6Addresses);
            }
            catch (Exception ex)
            {
                Logger.Warning?.Trace("SetNeworkDefaultGateway failed. Address has not been set. Exception will stop here.", $"{ex.Message}, {ex.StackTrace}");
                hasSetSucceeded = false;
            }

            return hasSetSucceeded;
        }
    }
}
