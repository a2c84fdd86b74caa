/*
 * Switches the unit's date and time source to NTP. It reads the current settings and writes NTP
 * back only when the type is not already NTP, passing the unit's current daylight-savings flag so
 * that flag is kept. The device client lives only for this call and is disposed by the using
 * block.
 */
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class NtpActivator : INtpActivator
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(NtpActivator));

        private readonly IOnvifClientFactory m_onvifClientFactory;

        public NtpActivator(IOnvifClientFactory onvifClientFactory)
        {
            Guard.ArgumentNotNull(onvifClientFactory, nameof(onvifClientFactory));

            m_onvifClientFactory = onvifClientFactory;
        }

        public async Task ActivateAsync()
        {
            using (var deviceClient = await m_onvifClientFactory.CreateAsync<IDeviceClient>())
            {
                var systemDateTime = await deviceClient.GetSystemDateAndTimeAsync();

                if (systemDateTime.DateTimeType != SetDateTimeType.NTP)
                {
                    s_logger.Debug?.Trace("Setting the DateTimeType to NTP on the unit.");
                    await deviceClient.SetSystemDateAndTimeAsync(SetDateTimeType.NTP, systemDateTime.DaylightSavings);
                }
            }
        }
    }
}
