using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Helper methods to convert ConnectionType.
    /// </summary>
    public static class ConnectionTypeExtensions
    {
        /// <summary>
        /// Converts a given connectionType into a string.
        /// </summary>
        /// <param name="connectionType">The connection type</param>
        /// <returns>The string representation of the given connectionType.</returns>
        public static string ToProtocolConnectionType(this ConnectionType connectionType)
        {
            // The returned strings are the wire values sent to the device, so their spelling must
            // stay as written.
            switch (connectionType)
            {
                case ConnectionType.Udp:
                    return "RtspUnicast";
                // Both connection types map to the same tunnelled protocol, so the device cannot
                // tell them apart from this value.
                case ConnectionType.TcpOverHttpWithTls:
                case ConnectionType.HttpUnicast:
                    return "RtspOverHttp";
                case ConnectionType.Tcp:
                    return "RTSP";
                case ConnectionType.UdpMulticast:
                    return "RtspMulticast";
                // The Lantedor types map to enum names through ToString, so renaming those enum
                // members changes what is sent.
                case ConnectionType.LantedorReliableTcp:
                    return LantedorTransportProtocol.RTPS_Reliable_RTP.ToString();
                case ConnectionType.LantedorReliableTcpMulticast:
                    return LantedorTransportProtocol.RTPS_Reliable_UDP.ToString();
                case ConnectionType.LantedorUnreliableMulticast:
                    return LantedorTransportProtocol.RTPS_Unreliable_UDP.ToString();
                case ConnectionType.LantedorLowLatencyMulticast:
                    return LantedorTransportProtocol.RTPS_LowLatency_UDP.ToString();
                case ConnectionType.LantedorUnreliableTcp:
                    return LantedorTransportProtocol.RTPS_Unreliable_RTP.ToString();
                // Any connection type not listed, including values added to the enum later, fails
                // here rather than falling back to a default.
                default:
                    throw new InvalidParameterException(string.Format("The connection type {0} has no equivalent in the Onvif protocol.", connectionType));
            }
        }
    }
}
