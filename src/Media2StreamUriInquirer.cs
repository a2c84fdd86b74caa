/*
 * Resolves a stream URI through the Media 2 client, which takes the connection type as a string
 * instead of a StreamSetup. The driver type is converted with ToProtocolConnectionType before the
 * client is created, so an unmapped type throws InvalidParameterException without any device call.
 * The client is disposed once the URI is read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Inquires the stream URI that represents the identified video/audio/metadata source.
    /// </summary>
    internal class Media2StreamUriInquirer : IStreamUriInquirer
    {
        private readonly IOnvifClientFactory m_clientFactory;

        private readonly MediaProfileToken m_mediaProfileToken;

        public Media2StreamUriInquirer(IOnvifClientFactory clientFactory,
                                       MediaProfileToken mediaProfileToken)
        {
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(mediaProfileToken, "mediaProfileToken");
            m_clientFactory = clientFactory;
            m_mediaProfileToken = mediaProfileToken;
        }

        public async Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct)
        {
            var connectionType = streamParameters.ConnectionType.ToProtocolConnectionType();

            using (var media2Client = await m_clientFactory.CreateAsync<IMedia2Client>())
            {
                // The returned string is parsed into a Uri; a malformed or relative value throws
                // UriFormatException.
                return new Uri(await media2Client.GetStreamUriAsync(connectionType, m_mediaProfileToken.Token));
            }
        }
    }
}
