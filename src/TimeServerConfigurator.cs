/*
 * Applies a time-server configuration by writing the NTP settings and then switching the unit to
 * NTP. Only the NTP protocol is accepted; any other value throws DriverException before the unit
 * is contacted.
 */
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(ITimeServerConfigurator))]
    internal sealed class TimeServerConfigurator : ITimeServerConfigurator
    {
        private readonly INtpSettingsConfigurator m_configurator;

        private readonly INtpActivator m_activator;

        public TimeServerConfigurator(INtpSettingsConfigurator configurator, INtpActivator activator)
        {
            Guard.ArgumentNotNull(configurator, nameof(configurator));
            Guard.ArgumentNotNull(activator, nameof(activator));

            m_configurator = configurator;
            m_activator = activator;
        }

        public async Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct)
        {
            if (timeServerConfiguration.TimeServerProtocol != TimeServerProtocol.Ntp)
            {
                throw new DriverException($"Unsupported time protocol {timeServerConfiguration.TimeServerProtocol}");
            }

            // The settings are written before activation; if writing throws, the exception
            // propagates and this call leaves the unit's time source unchanged. The token is
            // passed to the settings step only.
            await m_configurator.ConfigureAsync(timeServerConfiguration, ct);
            await m_activator.ActivateAsync();
        }
    }
}
