using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Allows inquiring compatible connection related capabilities to metadata stream.
    /// </summary>
    internal sealed class Media2MetadataStreamingCapabilitiesInquirer : IMetadataStreamingCapabilitiesInquirer
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(Media2MetadataStreamingCapabilitiesInquirer));

        private readonly IOnvifClientFactory m_clientFactory;

        private readonly MetadataProfileIdentity m_metadataProfileIdentity;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientFactory">The client factory.</param>
        /// <param name="metadataProfileIdentity">The unique identity of a metadata profile</param>
        public Media2MetadataStreamingCapabilitiesInquirer(IOnvifClientFactory clientFactory,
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
            var supportedConnectionTypes = new List<ConnectionType>
            {
                ConnectionType.Tcp,
            };

            // The probe reuses the driver's protocol-string mapping, so it sends the tunnelled
            // value shared by TcpOverHttpWithTls and HttpUnicast.
            bool isRtspOverHttpTunneledSupported = await IsConnectionTypeSupportedAsync(ConnectionType.TcpOverHttpWithTls);
            if (isRtspOverHttpTunneledSupported)
            {
                // As RTSP over HTTP is not an official Onvif protocol, we need to check if the
                // camera supports this protocol. If the camera supports it, we add it to the list
                // of supported connection types.
                supportedConnectionTypes.Add(ConnectionType.TcpOverHttpWithTls);
                // Both types are added together because they map to the same protocol string that
                // was probed.
                supportedConnectionTypes.Add(ConnectionType.HttpUnicast);
            }

            s_logger.Debug?.Trace($"Retrieving the supported connection types for metadata profile {m_metadataProfileIdentity}", supportedConnectionTypes);

            return new MetadataStreamingCapabilities(supportedConnectionTypes);
        }

        /// <summary>
        /// Returns a value indicating if the given driver connection type is supported by attempting to retrieve the
        /// stream URI using the given connection type. 
        /// </summary>
        /// <param name="driverConnectionType">The connection type to use</param>
        /// <returns>A value indicating if the connection type is supported</returns>
        /// <remarks>
        /// Onvif does not have a protocol to indicate to a client if the device supports the RTSP over HTTP
        /// tunneling protocol. This method tries to retrieve the metadata stream URL using this protocol to
        /// check whether the device supports this protocol. If the attempt fails with a network error, the
        /// device is assumed to not support it.
        /// </remarks>
        private async Task<bool> IsConnectionTypeSupportedAsync(ConnectionType driverConnectionType)
        {
            bool isConnectionTypeSupported = false;
            try
            {
                using (var media2Client = await m_clientFactory.CreateAsync<IMedia2Client>())
                {
                    var connectionType = driverConnectionType.ToProtocolConnectionType();
                    // We only get the URI to verify if the device supports the protocol.
                    var mediaUri = await media2Client.GetStreamUriAsync(
                        connectionType,
                        m_metadataProfileIdentity.MediaProfileToken.Token);

                    s_logger.Debug?.Trace($"The device provided the following stream URI for the connection type {driverConnectionType}: {mediaUri}");
                    isConnectionTypeSupported = true;
                }
            }
            catch (NetworkException e)
            {
                s_logger.Debug?.Trace($"An error occurred while trying to retrieve the stream URI with the connection type {driverConnectionType}", e);
            }
            return isConnectionTypeSupported;
        }
    }
}
