/*
 * Applies a requested MotionDetectionConfiguration to an ONVIF device by comparing rule sets.
 * ConfigureAsync reads the device's current motion rules and builds the wanted rules from the
 * requested zones. It then hands both lists, together with the analytics configuration token, to
 * the injected IMotionRulesConfigurator.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(IMotionDetectionConfigurator))]
    internal class MotionDetectionConfigurator : IMotionDetectionConfigurator
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MotionDetectionConfigurator));
        private readonly IOnvifClientFactory m_clientFactory;
        private readonly VideoSourceIdentity m_videoSourceIdentity;
        private readonly IMotionRulesConfigurator m_rulesConfigurator;

        public MotionDetectionConfigurator(IOnvifClientFactory clientFactory, VideoSourceIdentity videoSourceIdentity, IMotionRulesConfigurator rulesConfigurator)
        {
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(videoSourceIdentity, "videoSourceIdentity");
            Guard.ArgumentNotNull(rulesConfigurator, "rulesConfigurator");
            m_clientFactory = clientFactory;
            m_videoSourceIdentity = videoSourceIdentity;
            m_rulesConfigurator = rulesConfigurator;
        }

        public async Task ConfigureAsync(MotionDetectionConfiguration configuration, CancellationToken ct)
        {
            // Unlike the acquirer, this rejects a missing analytics token instead of treating it
            // as no motion detection, and the token is checked before the configuration argument.
            Guard.ArgumentNotNull(m_videoSourceIdentity.VideoAnalyticsConfigurationToken, "VideoAnalyticsConfigurationToken");
            Guard.ArgumentNotNull(configuration, "configuration");
            s_logger.Info?.Trace($"Configuring motion detection. IsEnabled={configuration.IsEnabled}", configuration);
            // Current state is fetched from the device on every call rather than cached.
            IReadOnlyCollection<MotionRule> currentRules = await GetCurrentRulesAsync(ct).ConfigureAwait(false);
            IReadOnlyCollection<MotionRule> wantedRules = GetWantedRules(configuration);
            await m_rulesConfigurator.ConfigureAsync(currentRules, wantedRules, m_videoSourceIdentity.VideoAnalyticsConfigurationToken, ct).ConfigureAwait(false);
        }

        private IReadOnlyCollection<MotionRule> GetWantedRules(MotionDetectionConfiguration configuration)
        {
            // A disabled configuration maps to an empty wanted list even if it still carries
            // zones, so those zones are ignored.
            if (!configuration.IsEnabled)
            {
                return new List<MotionRule>();
            }
            // Zones are converted in their listed order, and any exception from ToMotionRule ends
            // the whole call.
            return (from config in configuration.MotionZoneConfigs
                select MotionRuleConverter.ToMotionRule(config)).ToList();
        }

        private async Task<IReadOnlyCollection<MotionRule>> GetCurrentRulesAsync(CancellationToken ct)
        {
            using IRuleEnginePortClient client = await m_clientFactory.CreateAsync<IRuleEnginePortClient>().ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            Config[] rules = await client.GetRulesAsync(m_videoSourceIdentity.VideoAnalyticsConfigurationToken.Token).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            s_logger.Info?.Trace("Received current rules from device", rules);
            // There is no per-rule catch here as in the acquirer, so one motion rule that fails
            // conversion aborts the call rather than being skipped. Cancellation is only checked
            // around the request, since ct is not passed to GetRulesAsync.
            return rules.Where(rule => MotionRuleConverter.IsMotionRule(rule)).Select(rule => MotionRuleConverter.ToMotionRule(rule)).ToList();
        }
    }
}
