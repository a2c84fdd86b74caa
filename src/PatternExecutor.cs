/*
 * Drives the device's PTZ patterns for one media profile: it clears a pattern, runs it, and starts
 * or ends recording it. Each of the four operations creates its own patterns client from the
 * injected factory, sends the profile token taken from the PTZ identity together with the pattern
 * number, and disposes the client when the call completes or fails. The instance shares no state
 * between calls beyond these two injected values, so the operations can be called in any order the
 * device accepts.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Executes the Pattern.
    /// </summary>
    [FeatureImplementation(typeof(IPatternExecutor))]
    internal class PatternExecutor : IPatternExecutor
    {
        private readonly IOnvifClientFactory m_clientFactory;
        /// <summary>
        /// Its MediaProfileToken.Token identifies the profile whose patterns every call addresses.
        /// </summary>
        private readonly PtzIdentity m_ptzIdentity;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatternExecutor"/> class.
        /// </summary>
        /// <param name="clientFactory">The ONVIF client factory.</param>
        /// <param name="ptzIdentity">The PTZ identity.</param>
        public PatternExecutor(IOnvifClientFactory clientFactory, PtzIdentity ptzIdentity)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            Guard.ArgumentNotNull(ptzIdentity, nameof(ptzIdentity));

            m_clientFactory = clientFactory;
            m_ptzIdentity = ptzIdentity;
        }

        public async Task ClearAsync(Pattern pattern, CancellationToken ct)
        {
            using (var ptzPatternClient = await m_clientFactory.CreateAsync<ILantedorPtzPatternsClient>())
            {
                // The device receives the pattern number as an int, so Pattern.Number is cast
                // before every call here and in the other three methods.
                await ptzPatternClient.ClearPatternAsync(m_ptzIdentity.MediaProfileToken.Token, (int)pattern.Number);
            }
        }

        public async Task RunAsync(Pattern pattern, CancellationToken ct)
        {
            using (var ptzPatternClient = await m_clientFactory.CreateAsync<ILantedorPtzPatternsClient>())
            {
                await ptzPatternClient.RunPatternAsync(m_ptzIdentity.MediaProfileToken.Token, (int)pattern.Number);
            }
        }

        public async Task StartRecordingAsync(Pattern pattern, CancellationToken ct)
        {
            using (var ptzPatternClient = await m_clientFactory.CreateAsync<ILantedorPtzPatternsClient>())
            {
                // Starting and ending a recording are separate calls, each with a fresh client, so
                // the device must keep the recording state between them.
                await ptzPatternClient.StartPatternRecordingAsync(m_ptzIdentity.MediaProfileToken.Token, (int)pattern.Number);
            }
        }

        public async Task StopRecordingAsync(Pattern pattern, CancellationToken ct)
        {
            using (var ptzPatternClient = await m_clientFactory.CreateAsync<ILantedorPtzPatternsClient>())
            {
                await ptzPatternClient.EndPatternRecordingAsync(m_ptzIdentity.MediaProfileToken.Token, (int)pattern.Number);
            }
        }
    }
}
