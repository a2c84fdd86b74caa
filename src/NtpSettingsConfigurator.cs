/*
 * Brings the unit's manual NTP server list and DHCP flag in line with a TimeServerConfiguration.
 * ConfigureAsync reads the unit's NTP information and asks IsModificationNeeded whether anything
 * differs; if so, it sends the DHCP flag together with a merged list from GetHostsToSet. Both turn
 * the configured strings into NetworkHost objects through CreateHosts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class NtpSettingsConfigurator : INtpSettingsConfigurator
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(NtpSettingsConfigurator));

        private readonly IOnvifClientFactory m_clientFactory;

        public NtpSettingsConfigurator(IOnvifClientFactory clientFactory)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));

            m_clientFactory = clientFactory;
        }

        public async Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct)
        {
            s_logger.Debug?.Trace($"Setting NTP settings (fromDhcp: {timeServerConfiguration.FromDhcp}, maxSupportedNtpServers: {timeServerConfiguration.NtpServers})", timeServerConfiguration.TimeServers);

            using (var deviceClient = await m_clientFactory.CreateAsync<IDeviceClient>())
            {
                var ntpInformation = await deviceClient.GetNtpAsync();

                if (IsModificationNeeded(ntpInformation, timeServerConfiguration))
                {
                    var hostsToSet = GetHostsToSet(ntpInformation.NTPManual, timeServerConfiguration).ToArray();

                    // The DHCP flag is sent together with the merged hosts, even when only the
                    // flag changed.
                    await deviceClient.SetNtpAsync(timeServerConfiguration.FromDhcp, hostsToSet);
                }
                else
                {
                    s_logger.Debug?.Trace("NTP settings aren't set on the device because they are already set.");
                }
            }
        }

        private bool IsModificationNeeded(NTPInformation ntpInformation, TimeServerConfiguration timeServerConfiguration)
        {
            // A null manual list on the unit forces a write.
            var isNtpManualEmpty = ntpInformation.NTPManual == null;
            var newHosts = CreateHosts(timeServerConfiguration.TimeServers).ToList();
            // Only hosts that are wanted but missing count, so extra servers already on the unit
            // do not trigger a write. Except compares NetworkHost objects, so the result depends
            // on how that type defines equality.
            var isOneServerNotExists = isNtpManualEmpty || newHosts.Except(ntpInformation.NTPManual).Any();
            var isFromDhcpChanged = ntpInformation.FromDHCP != timeServerConfiguration.FromDhcp;

            var isModificationNeeded = isNtpManualEmpty || isOneServerNotExists || isFromDhcpChanged;

            // The log text and the XML dumps are built only when debug logging is on.
            if (s_logger.Debug != null)
            {
                var logLine = isModificationNeeded
                    ? $"A modification is needed because {(isNtpManualEmpty ? "- no configured server on unit " : string.Empty)}{(isOneServerNotExists ? "- at least one server is not configured on unit " : string.Empty)}{(isFromDhcpChanged ? "- dhcp value is different." : string.Empty)}"
                    : "NTP settings are already configured. ";

                var addedDetails =
                    $"ntpInformation: {XmlToStringSerializer.SerializeToString(ntpInformation, true)}," +
                    $"newHosts: {XmlToStringSerializer.SerializeEnumerableToString(newHosts)}, fromDhcp: {timeServerConfiguration.FromDhcp}" +
                    $"NtpServers: {timeServerConfiguration.NtpServers}";

                s_logger.Debug.Trace(logLine, addedDetails);
            }

            return isModificationNeeded;
        }

        private IEnumerable<NetworkHost> GetHostsToSet(NetworkHost[] currentNetworkHosts, TimeServerConfiguration timeServerConfiguration)
        {
            var newHosts = CreateHosts(timeServerConfiguration.TimeServers).ToList();
            // The configured hosts go first and the unit's other hosts follow, then the list is
            // cut to NtpServers, which must have a value. Example: unit [A, B, C], configured [B,
            // D] and NtpServers 3 give [B, D, A, C], cut to [B, D, A], provided the hosts compare
            // equal.
            var hostsToSet = (currentNetworkHosts == null ? newHosts : InsertFirstInExistingNtpServers(currentNetworkHosts, newHosts)).Take(timeServerConfiguration.NtpServers.Value);

            return hostsToSet;
        }

        private IEnumerable<NetworkHost> CreateHosts(IEnumerable<string> ntpAddresses)
        {
            // A null server list gives an empty list instead of null, so the Except and
            // InsertRange calls downstream need no null check.
            var networkHosts = ntpAddresses?.Select(NetworkHostConverter.ConvertToNetworkHost).ToList();

            if (networkHosts == null)
            {
                networkHosts = new List<NetworkHost>();
            }

            return networkHosts;
        }

        private IEnumerable<NetworkHost> InsertFirstInExistingNtpServers(NetworkHost[] currentNetworkHosts, IEnumerable<NetworkHost> newHosts)
        {
            // Existing hosts equal to a configured one are removed first, so the merged list does
            // not hold them twice.
            var result = currentNetworkHosts.Except(newHosts).ToList();

            result.InsertRange(0, newHosts);

            return result;
        }
    }
}
