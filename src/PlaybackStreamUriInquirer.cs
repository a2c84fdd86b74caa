/*
 * Provides the playback URI for a recording, choosing the protocol from the requested connection
 * type. RTSP requests go to the ONVIF Replay service with an RTP unicast over RTSP setup. Lantedor
 * secure streaming requests go to a separate client, which receives the connection type converted
 * to its protocol form. In both cases a client is created per call and disposed once the URI is
 * returned, and the recording token comes from the identity given at construction.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Lantedor.DeviceIntegration.Drivers.Common.Features;
    using Lantedor.DeviceIntegration.Drivers.Common.Model;
    using Lantedor.DeviceIntegration.Protocol.Onvif;
    using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Replay;

    internal class PlaybackStreamUriInquirer : IStreamUriInquirer
    {
        private readonly IOnvifClientFactory m_clientFactory;

        private readonly RecordingIdentity m_recordingIdentity;

        public PlaybackStreamUriInquirer(IOnvifClientFactory clientFactory, RecordingIdentity recordingIdentity)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            Guard.ArgumentNotNull(recordingIdentity, nameof(recordingIdentity));

            m_clientFactory = clientFactory;
            m_recordingIdentity = recordingIdentity;
        }

        public async Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct)
        {
            // Any connection type other than these two raises NotSupportedException rather than
            // falling back to RTSP.
            switch (streamParameters.ConnectionType)
            {
                case ConnectionType.Rtsp:
                    return await InquireProfileGStreamUriAsync();
                case ConnectionType.LantedorSecureStreaming:
                    return await InquireLantedorSecureStreamUriAsync(streamParameters);
                default:
                    throw new NotSupportedException($"Not supported connection type {streamParameters.ConnectionType}.");
            }
        }

        // Set the stream protocol to RTSP and select a playback stream
        // https://www.onvif.org/specs/srv/replay/ONVIF-Replay-Service-Spec.pdf Section 5.2.2.3
        private static StreamSetup GetRtpUnicastRtspStreamSetup()
        {
            return new StreamSetup { Stream = StreamType.RTPUnicast, Transport = new Transport { Protocol = TransportProtocol.RTSP } };
        }

        private async Task<Uri> InquireProfileGStreamUriAsync()
        {
            using (var client = await m_clientFactory.CreateAsync<IReplayClient>())
            {
                // The Replay service returns the URI as a string, so it is parsed into a Uri here;
                // a malformed string throws UriFormatException.
                return new Uri(await client.GetReplayUriAsync(
                    GetRtpUnicastRtspStreamSetup(),
                    m_recordingIdentity.RecordingToken.Token));
            }
        }

        private async Task<Uri> InquireLantedorSecureStreamUriAsync(StreamParameters streamParameters)
        {
            using (var lantedorSecureStreamingClient = await m_clientFactory.CreateAsync<ILantedorSecureStreamingClient>())
            {
                // Unlike the RTSP path, this client needs the connection type itself, translated
                // to the protocol-level type.
                var protocolConnectionType = streamParameters.ConnectionType.ToProtocolConnectionType();
                return await lantedorSecureStreamingClient.GetSecureReplayUriAsync(protocolConnectionType, m_recordingIdentity.RecordingToken.Token);
            }
        }
    }
}
