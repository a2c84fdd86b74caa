/*
 * Routes stream URI requests to the Media 1 or Media 2 inquirer according to the media service
 * version. The four constructors accept an audio source, audio output, metadata profile or video
 * encoding profile identity, and each keeps only that identity's media profile token, so after
 * construction all instances behave alike. On each InquireAsync call the version is asked for
 * again, and a new version-specific inquirer is built from the stored factory and token. That
 * inquirer is then awaited with the same parameters and token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Inquires the stream URI that represents the identified video/audio/metadata source.
    /// </summary>
    internal class MediaStreamUriInquirer : IStreamUriInquirer
    {
        /// <summary>
        /// The version is not cached here, so each request uses whatever this inquirer returns at
        /// that moment.
        /// </summary>
        private readonly IMediaServiceVersionInquirer m_mediaServiceVersionInquirer;

        private readonly IOnvifClientFactory m_clientFactory;

        /// <summary>
        /// Shared by all four constructors; which kind of identity supplied it is not recorded.
        /// </summary>
        private readonly MediaProfileToken m_mediaProfileToken;

        public MediaStreamUriInquirer(IMediaServiceVersionInquirer mediaServiceVersionInquirer,
                                      IOnvifClientFactory clientFactory,
                                      AudioSourceIdentity audioSourceIdentity)
        {
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, "mediaServiceVersionInquirer");
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(audioSourceIdentity, "audioSourceIdentity");
            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            // Only the identity is checked for null. A null MediaProfileToken would be stored
            // as-is and rejected later by the Guard in the Media1 or Media2 inquirer's
            // constructor, at request time.
            m_mediaProfileToken = audioSourceIdentity.MediaProfileToken;
        }

        public MediaStreamUriInquirer(IMediaServiceVersionInquirer mediaServiceVersionInquirer,
                                      IOnvifClientFactory clientFactory,
                                      AudioOutputIdentity audioOutputIdentity)
        {
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, "mediaServiceVersionInquirer");
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(audioOutputIdentity, "audioOutputIdentity");
            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            m_mediaProfileToken = audioOutputIdentity.MediaProfileToken;
        }

        public MediaStreamUriInquirer(IMediaServiceVersionInquirer mediaServiceVersionInquirer,
                                      IOnvifClientFactory clientFactory,
                                      MetadataProfileIdentity metadataProfileIdentity)
        {
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, "mediaServiceVersionInquirer");
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(metadataProfileIdentity, "metadataProfileIdentity");
            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            m_mediaProfileToken = metadataProfileIdentity.MediaProfileToken;
        }

        public MediaStreamUriInquirer(IMediaServiceVersionInquirer mediaServiceVersionInquirer,
                                      IOnvifClientFactory clientFactory,
                                      VideoEncodingProfileIdentity videoEncodingProfileIdentity)
        {
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, "mediaServiceVersionInquirer");
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(videoEncodingProfileIdentity, "videoEncodingProfileIdentity");
            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            m_mediaProfileToken = videoEncodingProfileIdentity.MediaProfileToken;
        }

        public async Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct)
        {
            // ct is forwarded here, although the MediaServiceVersionInquirer shown does not read
            // it.
            var mediaServiceVersion = await m_mediaServiceVersionInquirer.InquireAsync(ct);
            IStreamUriInquirer specificInquirer;

            // Only the major part matters: any 1.x goes to Media 1 and any 2.x to Media 2.
            switch (mediaServiceVersion.Major)
            {
                case 1:
                    specificInquirer = new Media1StreamUriInquirer(m_clientFactory, m_mediaProfileToken);
                    break;
                case 2:
                    specificInquirer = new Media2StreamUriInquirer(m_clientFactory, m_mediaProfileToken);
                    break;
                default:
                    // Catches 0.0, which is returned when neither media service is allowed, and
                    // any other major number, before any client is created.
                    throw new FeatureNotSupportedException(
                        $"The feature {nameof(MediaStreamUriInquirer)} is not supported for media client version {mediaServiceVersion}.");
            }

            // Exceptions from the version-specific inquirer, such as InvalidParameterException for
            // an unmapped connection type, pass through unchanged.
            return await specificInquirer.InquireAsync(streamParameters, ct);
        }
    }
}
