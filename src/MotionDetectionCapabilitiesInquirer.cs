/*
 * Works out what hardware motion detection an ONVIF video source offers, as a
 * MotionDetectionCapabilities value. InquireAsync runs a chain of checks: an analytics
 * configuration token must be present, the Media service major version must be 2, and
 * MotionRegionDetector must be listed among the rule engine's supported rules. It returns one
 * shared unsupported instance as soon as any check fails. Only when all checks pass does it fetch
 * the rule options and the video source configuration, then derive the zone count, sensitivity
 * support and maximum zone size. Each device query opens its own client from the factory and
 * disposes it when done.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ConfigDescription = Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics.ConfigDescription;
using ConfigOptions = Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics.ConfigOptions;
using MotionRegionConfigOptions = Lantedor.DeviceIntegration.Protocol.Onvif.Rules.MotionRegionConfigOptions;
using VideoSourceConfiguration = Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2.VideoSourceConfiguration;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(IMotionDetectionCapabilitiesInquirer))]
    internal class MotionDetectionCapabilitiesInquirer : IMotionDetectionCapabilitiesInquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MotionDetectionCapabilitiesInquirer));

        /// <summary>
        /// This is the qualified name of the rule type treated as motion detection. It is used both
        /// to find the rule among the supported rules and to request that rule's options.
        /// </summary>
        private static readonly XmlQualifiedName s_motionRegionDetectorRule = new XmlQualifiedName("MotionRegionDetector", "http://www.onvif.org/ver10/schema");

        /// <summary>
        /// Returned for every negative outcome, with all flags false and all sizes and counts zero.
        /// </summary>
        private static readonly MotionDetectionCapabilities s_unsupportedMotionDetectionCapabilities = new MotionDetectionCapabilities(isSupported: false, 0u, new MotionZoneCapabilities(isSupported: false, hasCircularShapeSupport: false, hasRectangularShapeSupport: false, 0u, 0u));

        private readonly IXmlDeserializer<MotionRegionConfigOptions> m_deserializer;


        private readonly IMediaServiceVersionInquirer m_mediaServiceVersionInquirer;

        private readonly IOnvifClientFactory m_clientFactory;

        private readonly VideoSourceIdentity m_videoSourceIdentity;

        public MotionDetectionCapabilitiesInquirer(IXmlDeserializer<MotionRegionConfigOptions> deserializer, IMediaServiceVersionInquirer mediaServiceVersionInquirer, IOnvifClientFactory clientFactory, VideoSourceIdentity videoSourceIdentity)
        {
            Guard.ArgumentNotNull(deserializer, "deserializer");
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, "mediaServiceVersionInquirer");
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(videoSourceIdentity, "videoSourceIdentity");
            m_deserializer = deserializer;
            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            m_videoSourceIdentity = videoSourceIdentity;
        }

        public async Task<MotionDetectionCapabilities> InquireAsync(CancellationToken ct)
        {
            if (m_videoSourceIdentity.VideoAnalyticsConfigurationToken == null)
            {
                s_logger.Debug?.Trace($"No video analytics configuration token is associated to identity {m_videoSourceIdentity}. Motion detection will not be supported.");
                return s_unsupportedMotionDetectionCapabilities;
            }
            // The video source lookup later goes through the Media2 client, so a device reporting
            // any other major version is reported as unsupported instead of being queried.
            if ((await m_mediaServiceVersionInquirer.InquireAsync(ct).ConfigureAwait(false)).Major != 2)
            {
                s_logger.Debug?.Trace($"Media 2 service is not available. Motion detection will not be supported for identity {m_videoSourceIdentity}.", s_unsupportedMotionDetectionCapabilities);
                return s_unsupportedMotionDetectionCapabilities;
            }
            using IRuleEnginePortClient ruleEnginePortClient = await m_clientFactory.CreateAsync<IRuleEnginePortClient>().ConfigureAwait(false);
            ConfigDescription[] supportedRules = await ruleEnginePortClient.GetSupportedRulesAsync(m_videoSourceIdentity.VideoAnalyticsConfigurationToken.Token).ConfigureAwait(false);
            // Confirms that the rule type exists before GetMaximumNumberOfMotionZones calls First
            // on the same array, which would otherwise throw.
            if (!IsMotionDetectionSupported(supportedRules))
            {
                s_logger.Debug?.Trace($"Motion detection is not supported for identity {m_videoSourceIdentity}.", s_unsupportedMotionDetectionCapabilities);
                return s_unsupportedMotionDetectionCapabilities;
            }
            // Neither helper receives ct, so cancellation is not observed once the capability
            // checks are done. Both helpers throw DriverException when the device returns no
            // entry.
            ConfigOptions motionRuleConfigOptions = await GetMotionRuleConfigOptionsAsync().ConfigureAwait(false);
            VideoSourceConfiguration videoSourceConfiguration = await GetVideoSourceConfigurationAsync().ConfigureAwait(false);
            // Zone count, sensitivity support and size are derived locally from data already
            // fetched, without further device calls.
            uint maximumNumberOfMotionZones = GetMaximumNumberOfMotionZones(supportedRules);
            bool isSensibilitySupported = IsSensibilitySupported(motionRuleConfigOptions);
            uint motionZoneMaximumWidth = GetMotionZoneMaximumWidth(videoSourceConfiguration);
            uint motionZoneMaximumHeight = GetMotionZoneMaximumHeight(videoSourceConfiguration);
            MotionDetectionCapabilities motionDetectionCapabilities = new MotionDetectionCapabilities(isSupported: true, maximumNumberOfMotionZones, new MotionZoneCapabilities(isSensibilitySupported, hasCircularShapeSupport: false, hasRectangularShapeSupport: false, motionZoneMaximumWidth, motionZoneMaximumHeight));
            s_logger.Debug?.Trace($"Motion detection is supported for identity {m_videoSourceIdentity}.", motionDetectionCapabilities);
            return motionDetectionCapabilities;
        }

        private static uint GetMotionZoneMaximumWidth(VideoSourceConfiguration videoSourceConfiguration)
        {
            // The maximum is one less than the source size, so bounds 1920 wide yield 1919.
            return (uint)(videoSourceConfiguration.Bounds.width - 1);
        }

        private static uint GetMotionZoneMaximumHeight(VideoSourceConfiguration videoSourceConfiguration)
        {
            return (uint)(videoSourceConfiguration.Bounds.height - 1);
        }

        private static bool IsMotionDetectionSupported(IEnumerable<ConfigDescription> ruleConfigDescriptions)
        {
            // Matches on both local name and namespace, since XmlQualifiedName equality compares
            // the two.
            return ruleConfigDescriptions.Any(rule => rule.Name.Equals(s_motionRegionDetectorRule));
        }

        private static uint GetMaximumNumberOfMotionZones(IEnumerable<ConfigDescription> ruleConfigDescriptions)
        {
            // If the device lists the rule more than once, the first matching description supplies
            // maxInstances.
            return System.Convert.ToUInt32(ruleConfigDescriptions.First(rule => rule.Name.Equals(s_motionRegionDetectorRule)).maxInstances);
        }

        private bool IsSensibilitySupported(ConfigOptions motionRuleConfigOptions)
        {
            // The options carry their details as raw XML in Any, which is deserialized into
            // MotionRegionConfigOptions. Sensitivity counts as supported only when the device does
            // not claim single sensitivity support, so SingleSensitivitySupport true gives false.
            return !m_deserializer.Deserialize(motionRuleConfigOptions.Any.OuterXml).SingleSensitivitySupport;
        }

        private async Task<ConfigOptions> GetMotionRuleConfigOptionsAsync()
        {
            using IRuleEnginePortClient ruleEnginePortClient = await m_clientFactory.CreateAsync<IRuleEnginePortClient>().ConfigureAwait(false);
            // Only the first returned option set is used. An empty result yields null and leads to
            // the DriverException below.
            ConfigOptions configOptions = (await ruleEnginePortClient.GetRuleOptionsAsync(s_motionRegionDetectorRule, m_videoSourceIdentity.VideoAnalyticsConfigurationToken.Token).ConfigureAwait(false)).FirstOrDefault();
            if (configOptions == null)
            {
                string message = "Could not retrieve the motion region detector rule options for analytics configuration token " + m_videoSourceIdentity.VideoAnalyticsConfigurationToken.Token + ".";
                s_logger.Debug?.Trace(message);
                throw new DriverException(message);
            }
            return configOptions;
        }

        private async Task<VideoSourceConfiguration> GetVideoSourceConfigurationAsync()
        {
            using IMedia2Client media2Client = await m_clientFactory.CreateAsync<IMedia2Client>().ConfigureAwait(false);
            // The lookup is filtered by the video source configuration token, not the analytics
            // token, and the second argument is passed as null. Only the first configuration
            // returned is used.
            VideoSourceConfiguration videoSourceConfiguration = (await media2Client.GetVideoSourceConfigurationsAsync(m_videoSourceIdentity.VideoSourceConfigurationToken.Token, null).ConfigureAwait(false)).FirstOrDefault();
            if (videoSourceConfiguration == null)
            {
                string message = "Could not retrieve the video source configuration for video source configuration token " + m_videoSourceIdentity.VideoSourceConfigurationToken.Token;
                s_logger.Debug?.Trace(message);
                throw new DriverException(message);
            }
            return videoSourceConfiguration;
        }
    }
}
