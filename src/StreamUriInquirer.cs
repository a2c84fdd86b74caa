using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// StreamUri inquirer that will use the proper <see cref="IStreamUriInquirer"/> depending on the <see cref="Identity"/> type.
    /// </summary>
    [FeatureImplementation(typeof(IStreamUriInquirer))]
    internal class StreamUriInquirer : IStreamUriInquirer
    {
        private readonly IStreamUriInquirer m_streamUriInquirer;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamUriInquirer"/> class.
        /// </summary>
        /// <param name="mediaServiceVersionInquirer">The feature to inquire the Media service version used by device.</param>
        /// <param name="clientFactory">To create an instance of client to query.</param>
        /// <param name="identity">The identity of the element for which we want the stream URI.</param>
        /// <exception cref="FeatureNotSupportedException">When there's no StreamUri mecanism for identity.</exception>
        public StreamUriInquirer(IMediaServiceVersionInquirer mediaServiceVersionInquirer, IOnvifClientFactory clientFactory, Identity identity)
        {
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, nameof(mediaServiceVersionInquirer));
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            Guard.ArgumentNotNull(identity, nameof(identity));

            // Order matters for pattern matching: the first case whose type fits wins, so a
            // subtype must be listed before its base type.
            switch (identity)
            {
                case AudioSourceIdentity audioSourceIdentity:
                    m_streamUriInquirer = new MediaStreamUriInquirer(mediaServiceVersionInquirer, clientFactory, audioSourceIdentity);
                    break;
                case AudioOutputIdentity audioOutputIdentity:
                    m_streamUriInquirer = new MediaStreamUriInquirer(mediaServiceVersionInquirer, clientFactory, audioOutputIdentity);
                    break;
                case MetadataProfileIdentity metadataProfileIdentity:
                    m_streamUriInquirer = new MediaStreamUriInquirer(mediaServiceVersionInquirer, clientFactory, metadataProfileIdentity);
                    break;
                case VideoEncodingProfileIdentity videoEncodingProfileIdentity:
                    m_streamUriInquirer = new MediaStreamUriInquirer(mediaServiceVersionInquirer, clientFactory, videoEncodingProfileIdentity);
                    break;
                // Recordings go through the playback inquirer, which does not need the Media
                // service version; the live source identities all use the media inquirer.
                case RecordingIdentity recordingIdentity:
                    m_streamUriInquirer = new PlaybackStreamUriInquirer(clientFactory, recordingIdentity);
                    break;
                // Any other identity fails at construction, so a created instance always has an
                // inquirer to delegate to.
                default:
                    throw new FeatureNotSupportedException($"{nameof(StreamUriInquirer)} not supported for {identity}.");
            }
        }

        public async Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct)
        {
            return await m_streamUriInquirer.InquireAsync(streamParameters, ct);
        }
    }
}
