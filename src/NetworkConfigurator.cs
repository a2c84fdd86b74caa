/*
 * Sets the default gateway on one unit: it picks the IPv4 or IPv6 strategy, checks the address
 * with it, reads the unit's current gateways, and then lets the strategy send the new lists. The
 * logger and device client are created once and shared by every strategy instance this class
 * makes; the strategies do not dispose them, and Dispose here releases both. Failures of the
 * device calls are logged as warnings rather than thrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Network configurator class used for configuring all network elements. 
    /// </summary>
    public sealed class NetworkConfigurator : INetworkConfigurator
    {
        #region Fields

        private readonly ILogger m_logger;
        private readonly IDeviceClient m_deviceClient;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="unitGuid">Unique ID of the unit to configure.</param>
        /// <param name="clientFactory">Onvif client factory to use.</param>
        public NetworkConfigurator(Guid unitGuid, IOnvifClientFactory clientFactory)
        {
            // The logger is tagged with the unit's ID, and one device client is made here and
            // reused for every call.
            m_logger = LoggerFactory.CreateInstanceLogger(this, unitGuid.ToString());
            m_deviceClient = clientFactory.CreateDeviceClient();
        }

        #region IDisposable
        /// <summary>
        /// Disposes object resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes the client made in the constructor, which the strategies also used.
            m_logger.Dispose();
            m_deviceClient.Dispose();
        }
        #endregion

        #region INetworkConfigurator methods

        /// <summary>
        /// Sets the gateway address asynchronously.
        /// </summary>
        /// <param name="isIpv4Address"> Indicates if the address is an IPv4 (true) or an Ipv6 (false). </param>
        /// <param name="addressToSet"> Gateway address to set (v4 or v6). </param>
        public async Task ConfigureGatewayAsync(bool isIpv4Address, string addressToSet)
        {
            m_logger.Debug?.Trace($"Entering {nameof(ConfigureGatewayAsync)} to set address: {addressToSet}.");

            GatewayConfigurationStrategy strategyToUse = CreateGatewayConfigurationStrategy(isIpv4Address);

            // Validation happens before any device call, so a malformed or wrong-family address,
            // such as an IPv6 string with isIpv4Address true, costs no round trip.
            if (!strategyToUse.IsValidAddress(addressToSet))
            {
                m_logger.Warning?.Trace($"Exiting {nameof(ConfigureGatewayAsync)} for address {addressToSet}. Address is invalid and will not be set.");
                return;
            }

            NetworkGateway networkDefaultGateway = await GetNetworkDefaultGatewayCurrentlyConfiguredAsync();
            // Null means the read failed or the unit returned nothing; without the current lists
            // the strategy could not keep the other family, so nothing is sent.
            if (networkDefaultGateway == null)
            {
                m_logger.Warning?.Trace($"Exiting {nameof(ConfigureGatewayAsync)}. Cannot get currently configured gateway addresses from unit. {addressToSet} will not be set.");
                return;
            }

            await strategyToUse.ConfigureAsync(addressToSet, networkDefaultGateway);

            m_logger.Debug?.Trace($"Exiting {nameof(ConfigureGatewayAsync)} for address {addressToSet}.");
        }
        #endregion

        #region Private methods
        private GatewayConfigurationStrategy CreateGatewayConfigurationStrategy(bool isIpv4Address)
        {
            GatewayConfigurationStrategy strategy;

            if (isIpv4Address)
            {
                strategy = new Ipv4GatewayConfigurationStrategy(m_logger, m_deviceClient);
            }
            else
            {
                strategy = new Ipv6GatewayConfigurationStrategy(m_logger, m_deviceClient);
            }

            return strategy;
        }

        private async Task<NetworkGateway> GetNetworkDefaultGatewayCurrentlyConfiguredAsync()
        {
            NetworkGateway result;

            // Any exception from the read is logged and mapped to null, which the caller treats as
            // a signal to stop.
            try
            {
                result = await m_deviceClient.GetNetworkDefaultGatewayAsync();
            }
            catch (Exception ex)
            {
                m_logger.Warning?.Trace("GetNeworkDefaultGateway failed. Exception will stop here.", $"{ex.Message}, {ex.StackTrace}");
                result = null;
            }

            return result;
        }
        #endregion
    }
}
