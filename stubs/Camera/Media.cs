// Stand-in camera (see README.md): media profiles, video source configurations and live stream addresses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media;

namespace Lantedor.DeviceIntegration.Stubs
{
    public sealed partial class StandInCamera
    {
        /// <summary>
        /// The media profiles, each with the video source it shows.
        /// </summary>
        public List<Profile> Profiles { get; } = new List<Profile>();

        /// <summary>
        /// The video source configurations, with their bounds.
        /// </summary>
        public List<Protocol.Onvif.ServiceReference.Media2.VideoSourceConfiguration> VideoSourceConfigurations { get; } = new List<Protocol.Onvif.ServiceReference.Media2.VideoSourceConfiguration>();

        /// <summary>
        /// Whether the camera tunnels RTSP over HTTP.
        /// </summary>
        public bool OffersRtspOverHttp { get; set; }

        /// <summary>
        /// Adds a profile showing <paramref name="videoSourceToken"/>.
        /// </summary>
        public StandInCamera WithProfile(string profileToken, string videoSourceToken)
        {
            Profiles.Add(new Profile { token = profileToken, VideoSourceConfiguration = new VideoSourceConfiguration { SourceToken = videoSourceToken } });
            return this;
        }

        /// <summary>
        /// An address of the profile's stream; an unknown profile, or a tunnel the camera does not offer,
        /// is refused.
        /// </summary>
        internal string StreamUri(string profileToken, string query, bool isTunnelled)
        {
            if (!Profiles.Any(profile => profile.token == profileToken))
            {
                throw BadRequest($"The camera has no profile {profileToken}.");
            }
            if (isTunnelled && !OffersRtspOverHttp)
            {
                throw BadRequest("The camera does not tunnel RTSP over HTTP.");
            }
            return $"{(isTunnelled ? "http" : "rtsp")}://{Host}/profiles/{profileToken}?{query}";
        }
    }

    internal sealed partial class StandInClient : IMedia1Client, IMedia2Client, ILantedorSecureStreamingClient
    {
        private static readonly string[] s_media2Protocols = { "RtspUnicast", "RtspMulticast", "RTSP", "RtspOverHttp" };

        public Task<MediaUri> GetStreamUriAsync(StreamSetup streamSetup, string profileToken)
        {
            return Answer("GetStreamUri", camera => new MediaUri
            {
                Uri = camera.StreamUri(profileToken, $"stream={streamSetup.Stream}&transport={streamSetup.Transport.Protocol}", streamSetup.Transport.Protocol == TransportProtocol.HTTP),
            });
        }

        public Task<Profile[]> GetProfilesAsync()
        {
            return Answer("GetProfiles", camera => camera.Profiles.ToArray());
        }

        public Task<string> GetStreamUriAsync(string protocol, string profileToken)
        {
            return Answer("GetStreamUri", camera =>
            {
                // A camera that streams securely also takes the secure transport names here.
                bool isSecure = IsSecureTransport(protocol);
                if (!isSecure && !s_media2Protocols.Contains(protocol))
                {
                    throw StandInCamera.BadRequest($"Unknown stream protocol {protocol}.");
                }
                string uri = camera.StreamUri(profileToken, $"protocol={protocol}", protocol == "RtspOverHttp");
                return isSecure ? uri.Replace("rtsp://", "rtsps://") : uri;
            });
        }

        /// <summary>
        /// ONVIF Media2 returns every video source configuration when no configuration token is
        /// given. This stub instead refuses a missing or unknown configuration token, and it
        /// ignores the profile token.
        /// </summary>
        public Task<Protocol.Onvif.ServiceReference.Media2.VideoSourceConfiguration[]> GetVideoSourceConfigurationsAsync(string configurationToken, string profileToken)
        {
            return Answer("GetVideoSourceConfigurations", camera => new[]
            {
                camera.VideoSourceConfigurations.FirstOrDefault(configuration => configuration.token == configurationToken)
                    ?? throw StandInCamera.BadRequest($"The camera has no video source configuration {configurationToken}."),
            });
        }

        public Task<Uri> GetSecureStreamUriAsync(string connectionType, string profileToken)
        {
            return Answer("GetSecureStreamUri", camera => new Uri(camera.StreamUri(profileToken, $"transport={SecureTransport(connectionType)}", false).Replace("rtsp://", "rtsps://")));
        }

        private static bool IsSecureTransport(string name)
        {
            return Enum.GetNames(typeof(LantedorTransportProtocol)).Contains(name);
        }

        private static string SecureTransport(string connectionType)
        {
            if (!IsSecureTransport(connectionType))
            {
                throw StandInCamera.BadRequest($"Unknown secure transport {connectionType}.");
            }
            return connectionType;
        }
    }
}
