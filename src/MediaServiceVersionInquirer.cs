/*
 * Decides which media service version the driver uses from the unit configuration alone, without
 * contacting the device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Provides the version number of the media service supported by the server.
    /// </summary>
    [FeatureImplementation(typeof(IMediaServiceVersionInquirer))]
    internal class MediaServiceVersionInquirer : IMediaServiceVersionInquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MediaServiceVersionInquirer));

        private readonly UnitConfiguration m_unitConfiguration;

        public MediaServiceVersionInquirer(UnitConfiguration unitConfiguration)
        {
            Guard.ArgumentNotNull(unitConfiguration, "unitConfiguration");

            m_unitConfiguration = unitConfiguration;
        }

        /// <summary>
        /// Completes synchronously, and ct is not consulted because no I/O happens.
        /// </summary>
        public Task<Version> InquireAsync(CancellationToken ct)
        {
            var mediaConfiguration = m_unitConfiguration.MediaConfiguration;
            // Media 2 is checked first, so when both are allowed the result is 2.0; with only
            // Media 1 allowed it is 1.0.
            if (mediaConfiguration.IsMedia2Allowed)
            {
                return Task.FromResult(new Version(2, 0));
            }
            if (mediaConfiguration.IsMedia1Allowed)
            {
                return Task.FromResult(new Version(1, 0));
            }
            // When neither flag is set, the 0.0 returned below is rejected by
            // MediaStreamUriInquirer with FeatureNotSupportedException, because its major number
            // is neither 1 nor 2.
            s_logger.Warning?.Trace("Media services 1 and 2 are not supported.");
            // We return a version of 0.0 instead of -1.-1 because the feature would be shared
            // everywhere like {0.0};{1.0};{2.0};...
            return Task.FromResult(new Version(0, 0));
        }
    }
}
