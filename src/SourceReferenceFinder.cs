/*
 * Finds the media profiles belonging to one video source and returns them as search source
 * references. Profiles are read through the Media1 service. When the profiles name fewer than two
 * distinct video sources, or cannot be read, an empty list is returned and no source filtering is
 * attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class SourceReferenceFinder : ISourceReferenceFinder
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(SourceReferenceFinder));
        private readonly IOnvifClientFactory m_clientFactory;

        public SourceReferenceFinder(IOnvifClientFactory clientFactory)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            m_clientFactory = clientFactory;
        }

        public async Task<IReadOnlyCollection<SourceReference>> FindAsync(VideoSourceIdentity videoSourceIdentity)
        {
            s_logger.Verbose?.Trace($"Searching media profiles for Source={videoSourceIdentity.VideoSourceToken.Token}.");
            var sourceReferences = new List<SourceReference>();
            var profiles = await GetProfilesAsync();
            // References are collected only when the profiles name two or more sources; otherwise
            // the list stays empty.
            if (HasMoreThanOneVideoSource(profiles))
            {
                sourceReferences = ExtractSourceReferences(profiles, videoSourceIdentity.VideoSourceToken);
            }

            return sourceReferences;
        }

        private static bool HasMoreThanOneVideoSource(Profile[] profiles)
        {
            if (profiles == null)
            {
                return false;
            }

            // Example: tokens A, A, B, null become distinct A, B, null, then filter to A, B; the
            // count is 2, so the result is true. Tokens A, A, null give 1, so the result is false.
            return profiles.Select(profile => profile?.VideoSourceConfiguration?.SourceToken)
                           .Distinct()
                           .Where(token => !string.IsNullOrEmpty(token))
                           .Count() > 1;
        }

        private static List<SourceReference> ExtractSourceReferences(Profile[] profiles, VideoSourceToken videoSourceToken)
        {
            var sourceReferences = new List<SourceReference>();

            s_logger.Verbose?.Trace($"ExtractSourceReferences for Source={videoSourceToken.Token}.");
            // Null profiles or configurations never match. One reference is added per matching
            // profile, carrying the profile token rather than the source token.
            foreach (var profile in profiles.Where(profile => profile?.VideoSourceConfiguration?.SourceToken == videoSourceToken.Token))
            {
                s_logger.Verbose?.Trace($"Found Media Profile={profile.token} for Source={videoSourceToken.Token}.");
                sourceReferences.Add(new SourceReference { Token = profile.token });
            }

            return sourceReferences;
        }

        private async Task<Profile[]> GetProfilesAsync()
        {
            Profile[] profiles = null;
            try
            {
                using (var media1Client = await m_clientFactory.CreateAsync<IMedia1Client>())
                {
                    profiles = await media1Client.GetProfilesAsync();
                }
            }
            catch (Exception exception)
            {
                // The failure is logged at Info and swallowed. The null result makes FindAsync
                // return an empty list.
                s_logger.Info?.Trace(exception, "Failed to retrieve profiles using Media1.GetProfiles.");
            }

            return profiles;
        }
    }
}
