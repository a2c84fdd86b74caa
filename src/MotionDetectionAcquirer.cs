/*
 * Reads the motion-detection setup currently stored on an ONVIF device for one video source and
 * turns it into a MotionDetectionConfiguration. AcquireAsync returns early when the source has no
 * analytics configuration token. Otherwise ExecuteAcquireAsync fetches all rule engine rules,
 * keeps those MotionRuleConverter recognises as motion rules, converts each to a MotionRule and
 * then to a numbered zone.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(IMotionDetectionAcquirer))]
    internal class MotionDetectionAcquirer : IMotionDetectionAcquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MotionDetectionAcquirer));
        private readonly IOnvifClientFactory m_clientFactory;
        private readonly VideoSourceIdentity m_videoSourceIdentity;

        public MotionDetectionAcquirer(IOnvifClientFactory clientFactory, VideoSourceIdentity videoSourceIdentity)
        {
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(videoSourceIdentity, "videoSourceIdentity");
            m_clientFactory = clientFactory;
            m_videoSourceIdentity = videoSourceIdentity;
        }

        public async Task<MotionDetectionConfiguration> AcquireAsync(CancellationToken ct)
        {
            // Without a token no device call is made, and the result is a disabled configuration
            // with zero zones rather than an error.
            if (m_videoSourceIdentity.VideoAnalyticsConfigurationToken == null)
            {
                s_logger.Verbose?.Trace("VideoAnalyticsConfigurationToken is null. Hardware motion configuration will not be supported.");
                return new MotionDetectionConfiguration(isEnabled: false, new MotionZoneConfiguration[0]);
            }
            // The exception filter lets DriverException, ProtocolException, NetworkException and
            // OperationCanceledException pass through unchanged. Anything else is wrapped in a
            // DriverException that keeps the original as its inner exception.
            try
            {
                return await ExecuteAcquireAsync(ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is DriverException) && !(ex is ProtocolException) && !(ex is NetworkException) && !(ex is OperationCanceledException))
            {
                throw new DriverException("An unhandled exception occurred.", ex);
            }
        }

        private async Task<MotionDetectionConfiguration> ExecuteAcquireAsync(CancellationToken ct)
        {
            using IRuleEnginePortClient client = await m_clientFactory.CreateAsync<IRuleEnginePortClient>().ConfigureAwait(false);
            // The token is not passed to GetRulesAsync, so cancellation is only observed before
            // and after the request.
            ct.ThrowIfCancellationRequested();
            Config[] rules = await client.GetRulesAsync(m_videoSourceIdentity.VideoAnalyticsConfigurationToken.Token).ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();
            IEnumerable<Config> motionRuleConfigs = rules.Where(c => MotionRuleConverter.IsMotionRule(c));
            List<MotionRule> motionRules = new List<MotionRule>();
            foreach (Config rule in motionRuleConfigs)
            {
                // A rule whose conversion throws ArgumentNullException is logged and dropped,
                // while any other exception still ends the whole acquisition.
                try
                {
                    motionRules.Add(MotionRuleConverter.ToMotionRule(rule));
                }
                catch (ArgumentNullException exception)
                {
                    s_logger.Verbose?.Trace(exception, "Motion rule has missing element(s), skipping rule.", rule);
                }
            }
            // Indices follow the surviving rules: with rules A, B (skipped) and C, A becomes zone
            // 0 and C zone 1. The configuration counts as enabled exactly when at least one zone
            // remains.
            List<MotionZoneConfiguration> motionZones = motionRules.Select((c, i) => MotionRuleConverter.ToConfig(c, i)).ToList();
            MotionDetectionConfiguration motionDetectionConfiguration = new MotionDetectionConfiguration(motionZones.Any(), motionZones);
            s_logger.Verbose?.Trace("Motion configuration", motionDetectionConfiguration);
            return motionDetectionConfiguration;
        }
    }
}
