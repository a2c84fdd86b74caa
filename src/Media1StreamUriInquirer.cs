/*
 * Resolves the stream URI for one media profile, using one of two device calls depending on the
 * connection type. Types that IsSrtp reports as secure are converted with ToProtocolConnectionType
 * and sent to the secure streaming client. Every other type is turned into a Media 1 StreamSetup
 * by BuildStreamSetupRequest and sent to the Media 1 client's GetStreamUriAsync. Each call creates
 * its own client through the factory and disposes it once the URI is read, so no connection is
 * kept between calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Extensions;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Inquires the stream URI that represents the identified video/audio/metadata source.
    /// </summary>
    internal class Media1StreamUriInquirer : IStreamUriInquirer
    {
        /// <summary>
        /// Used to create one client per InquireAsync call; the inquirer holds no client itself.
        /// </summary>
        private readonly IOnvifClientFactory m_clientFactory;

        /// <summary>
        /// Its Token value is the profile argument of both the secure and the Media 1 request.
        /// </summary>
        private readonly MediaProfileToken m_mediaProfileToken;

        public Media1StreamUriInquirer(IOnvifClientFactory clientFactory,
                                       MediaProfileToken mediaProfileToken)
        {
            // Both arguments are checked before any field is set, so a constructed instance always
            // has a factory and a profile token.
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(mediaProfileToken, "mediaProfileToken");
            m_clientFactory = clientFactory;
            m_mediaProfileToken = mediaProfileToken;
        }

        public async Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct)
        {
            // The branch chooses both the client and the request format. The secure path never
            // reaches BuildStreamSetupRequest, so the types it accepts are limited only by
            // ToProtocolConnectionType.
            if (streamParameters.ConnectionType.IsSrtp())
            {
                using (var secureStreamingClient = await m_clientFactory.CreateAsync<ILantedorSecureStreamingClient>())
                {
                    // Gives the string from ConnectionTypeExtensions; for example,
                    // LantedorReliableTcp becomes the RTPS_Reliable_RTP enum name. A type with no
                    // mapping throws InvalidParameterException before any request is sent.
                    var connectionType = streamParameters.ConnectionType.ToProtocolConnectionType();
                    var secureStreamUri = await secureStreamingClient.GetSecureStreamUriAsync(
                        connectionType,
                        m_mediaProfileToken.Token);

                    // The secure client's result is returned directly, without the string-to-Uri
                    // step used on the Media 1 path.
                    return secureStreamUri;
                }
            }
            else
            {
                using (var media1Client = await m_clientFactory.CreateAsync<IMedia1Client>())
                {
                    // Throws InvalidParameterException for types absent from the switch, including
                    // the Lantedor types when they are not SRTP.
                    var streamSetupParameter = BuildStreamSetupRequest(streamParameters.ConnectionType);
                    var mediaUri = await media1Client.GetStreamUriAsync(
                        streamSetupParameter,
                        m_mediaProfileToken.Token);

                    // The device answers with a string, which the Uri constructor parses; a
                    // malformed or relative value throws UriFormatException.
                    return new Uri(mediaUri.Uri);
                }
            }
        }

        /// <summary>
        /// Builds a stream setup request from the given connectionType.
        /// </summary>
        /// <param name="connectionType">The connectionType desired by the client</param>
        /// <returns>A StreamSetup</returns>
        private static StreamSetup BuildStreamSetupRequest(ConnectionType connectionType)
        {
            StreamSetup streamSetup;

            // Only UdpMulticast asks for RTPMulticast and every other mapped type asks for
            // RTPUnicast; the transport protocol then selects UDP, RTSP or HTTP.
            switch (connectionType)
            {
                case ConnectionType.Udp:
                    streamSetup = new StreamSetup
                    {
                        Stream = StreamType.RTPUnicast,
                        Transport = new Transport
                        {
                            Protocol = TransportProtocol.UDP
                        }
                    };
                    break;
                case ConnectionType.Tcp:
                    streamSetup = new StreamSetup
                    {
                        Stream = StreamType.RTPUnicast,
                        Transport = new Transport
                        {
                            Protocol = TransportProtocol.RTSP
                        }
                    };
                    break;
                // TcpOverHttpWithTls and HttpUnicast build identical requests, both asking for
                // RTSP carried over HTTP; the StreamSetup has no field that tells them apart.
                case ConnectionType.TcpOverHttpWithTls:
                    streamSetup = new StreamSetup
                    {
                        Stream = StreamType.RTPUnicast,
                        Transport = new Transport
                        {
                            Protocol = TransportProtocol.HTTP
                        }
                    };
                    break;
                case ConnectionType.HttpUnicast:
                    streamSetup = new StreamSetup
                    {
                        Stream = StreamType.RTPUnicast,
                        Transport = new Transport
                        {
                            Protocol = TransportProtocol.HTTP
                        }
                    };
                    break;
                // Differs from Udp only in the stream type; both use UDP transport.
                case ConnectionType.UdpMulticast:
                    streamSetup = new StreamSetup
                    {
                        Stream = StreamType.RTPMulticast,
                        Transport = new Transport { Protocol = TransportProtocol.UDP }
                    };
                    break;
                // Reached by every Lantedor type and any other unmapped value. Its message differs
                // from the one thrown by ToProtocolConnectionType, which shows which of the two
                // conversions failed.
                default:
                    throw new InvalidParameterException(string.Format("The connection type {0} is not supported by the Onvif protocol.", connectionType));
            }
            return streamSetup;
        }
    }
}
