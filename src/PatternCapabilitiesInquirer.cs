/*
 * Reports the PTZ pattern capabilities of one media profile by asking the device how many patterns
 * it holds. InquireAsync calls GetNumberOfPatternsAsync, which opens a patterns client built by
 * the injected factory, queries it with the profile token from the PTZ identity, and disposes it.
 * Failures are logged and rethrown unchanged.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Inquires the Pattern capabilities of the device.
    /// </summary>
    [FeatureImplementation(typeof(IPatternCapabilitiesInquirer))]
    internal class PatternCapabilitiesInquirer : IPatternCapabilitiesInquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(PatternCapabilitiesInquirer));

        private readonly IOnvifClientFactory m_clientFactory;
        /// <summary>
        /// Supplies the media profile token that scopes the pattern query on the device.
        /// </summary>
        private readonly PtzIdentity m_ptzIdentity;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternCapabilitiesInquirer"/> class.
        /// </summary>
        /// <param name="clientFactory">The ONVIF client factory.</param>
        /// <param name="ptzIdentity">The PTZ identity.</param>
        public PatternCapabilitiesInquirer(IOnvifClientFactory clientFactory, PtzIdentity ptzIdentity)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            Guard.ArgumentNotNull(ptzIdentity, nameof(ptzIdentity));

            m_clientFactory = clientFactory;
            m_ptzIdentity = ptzIdentity;
        }

        public async Task<PatternCapabilities> InquireAsync(CancellationToken ct)
        {
            var numberOfPatterns = await GetNumberOfPatternsAsync();

            // Only the pattern count comes from the device; the three flags and the final 1 are
            // always passed as these fixed values.
            return new PatternCapabilities(true, true, true, numberOfPatterns, 1);
        }

        private async Task<uint> GetNumberOfPatternsAsync()
        {
            try
            {
                using (var ptzPatternsClient = await m_clientFactory.CreateAsync<ILantedorPtzPatternsClient>())
                {
                    // Any negative count is raised to 0 before the cast, so for example -1 yields
                    // 0 rather than a huge unsigned number.
                    return (uint)Math.Max(await ptzPatternsClient.GetNumberOfPatternsAsync(m_ptzIdentity.MediaProfileToken.Token), 0);
                }
            }
            catch (Exception ex)
            {
                s_logger.Debug?.Trace("An error occurred while trying to inquirer pattern capabilities.", ex);
                // The bare throw keeps the original exception and stack trace for the caller; the
                // client has already been disposed by the using block.
                throw;
            }
        }
    }
}
