using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Allows inquiring compatible connection related capabilities to metadata stream.
    /// </summary>
    internal sealed class Media1MetadataStreamingCapabilitiesInquirer : IMetadataStreamingCapabilitiesInquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(Media1MetadataStreamingCapabilitiesInquirer));

        private readonly IOnvifClientFactory m_clientFactory;

        private readonly MetadataProfileIdentity m_metadataProfileIdentity;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientFactory">The client factory.</param>
        /// <param name="metadataProfileIdentity">The unique identity of a metadata profile</param>
        public Media1MetadataStreamingCapabilitiesInquirer(IOnvifClientFactory clientFactory,
                                                          MetadataProfileIdentity metadataProfileIdentity)
        {
            Guard.ArgumentNotNull(clientFactory, "clientFactory");
            Guard.ArgumentNotNull(metadataProfileIdentity, "metadataProfileIdentity");

            m_clientFactory = clientFactory;
            m_metadataProfileIdentity = metadataProfileIdentity;
        }

        /// <inheritdoc />
        public async Task<MetadataStreamingCapabilities> InquireAsync(CancellationToken ct)
        {
            // Plain RTSP is always reported without asking the device; only the tunnelled types
            // are probed.
            var supportedConnectionTypes = new List<ConnectionType>
            {
                ConnectionType.Tcp
            };

            // Costs one round trip to the device on every call; the result is not cached.
            bool isRtspOverHttpTunneledSupported = await IsRtspOverHttpTunneledSupportedAsync();
            if (isRtspOverHttpTunneledSupported)
            {
                // As RTSP over HTTP is not an official Onvif protocol, we need to check if the
                // camera supports this protocol. If the camera supports it, we add it to the list
                // of supported connection types.
                supportedConnectionTypes.Add(ConnectionType.TcpOverHttpWithTls);
                // HttpUnicast is added alongside TcpOverHttpWithTls because both map to the same
                // HTTP transport request.
                supportedConnectionTypes.Add(ConnectionType.HttpUnicast);
            }

            s_logger.Debug?.Trace($"Retrieving the supported connection types for metadata profile {m_metadataProfileIdentity}", supportedConnectionTypes);

            return new MetadataStreamingCapabilities(supportedConnectionTypes);
        }

        /// <summary>
        /// Returns a value indicating if the RTSP over HTTP is supported by attempting to retrieve the
        /// stream URI using the RTSP over HTTP connection type. 
        /// </summary>
        /// <remarks>
        /// Onvif does not have a protocol to indicate to a client if the device supports the RTSP over HTTP
        /// tunneling protocol. This method tries to retrieve the metadata stream URL using this protocol to
        /// check whether the device supports this protocol. If the attempt fails with a network error, the
        /// device is assumed to not support it and the method returns false.
        /// </remarks>
        private async Task<bool> IsRtspOverHttpTunneledSupportedAsync()
        {
            bool isConnectionTypeSupported = false;
            try
            {
                // A new client is created and disposed per probe.
                using (var media1Client = await m_clientFactory.CreateAsync<IMedia1Client>())
                {
                    var streamSetupParameter = new StreamSetup
                    {
                        Stream = StreamType.RTPUnicast,
                        Transport = new Transport()
                        {
                            // Override the Onvif RTSP default protocol to request
                            // RTSP over HTTP
                            Protocol = TransportProtocol.HTTP
                        }
                    };
                    // Only a returned URI counts as success; its content is logged and not
                    // otherwise checked.
                    var mediaUri = await media1Client.GetStreamUriAsync(
                        streamSetupParameter,
                        m_metadataProfileIdentity.MediaProfileToken.Token);

                    s_logger.Debug?.Trace($"The device provided the following stream URI for the connection type {ConnectionType.TcpOverHttpWithTls}: {mediaUri.Uri}");
                    isConnectionTypeSupported = true;
                }
            }
            catch (NetworkException e)
            {
                s_logger.Debug?.Trace($"An error occurred while trying to retrieve the stream URI with the connection type {ConnectionType.TcpOverHttpWithTls}", e);
            }
            return isConnectionTypeSupported;
        }
    }
}
