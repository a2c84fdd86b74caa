// Stand-in for the maker's SDK (see README.md): the ONVIF schema and service types the driver reads and
// writes, named as in the ONVIF schema and ready for XmlSerializer.
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Lantedor.DeviceIntegration.Protocol.Onvif
{
    /// <summary>
    /// The transports of secure streaming; their names are sent as they are.
    /// </summary>
    public enum LantedorTransportProtocol
    {
        RTPS_Reliable_RTP,
        RTPS_Reliable_UDP,
        RTPS_Unreliable_UDP,
        RTPS_LowLatency_UDP,
        RTPS_Unreliable_RTP,
    }

    /// <summary>
    /// XML namespaces of the ONVIF schema.
    /// </summary>
    public static class OnvifNamespaces
    {
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.Rules
{
    using Lantedor.DeviceIntegration.Protocol.Onvif;

    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class Vector
    {
        [XmlAttribute]
        public float x { get; set; }

        [XmlIgnore]
        public bool xSpecified { get; set; }

        [XmlAttribute]
        public float y { get; set; }

        [XmlIgnore]
        public bool ySpecified { get; set; }
    }

    /// <summary>
    /// The parameters of a MotionRegionDetector rule.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    [XmlRoot(Namespace = OnvifNamespaces.Schema)]
    public class MotionRegionConfig
    {
        [XmlArrayItem("Point")]
        public Vector[] Polygon { get; set; }

        public bool Armed { get; set; }

        [XmlIgnore]
        public bool ArmedSpecified { get; set; }

        public float Sensitivity { get; set; }

        [XmlIgnore]
        public bool SensitivitySpecified { get; set; }
    }

    /// <summary>
    /// The options of a MotionRegionDetector rule.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    [XmlRoot(Namespace = OnvifNamespaces.Schema)]
    public class MotionRegionConfigOptions
    {
        [XmlAttribute]
        public bool SingleSensitivitySupport { get; set; }
    }

    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemListSimpleItem
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemListElementItem
    {
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }

    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemList
    {
        [XmlElement("SimpleItem")]
        public ItemListSimpleItem[] SimpleItem { get; set; }

        [XmlElement("ElementItem")]
        public ItemListElementItem[] ElementItem { get; set; }
    }

    /// <summary>
    /// An event message.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    [XmlRoot(Namespace = OnvifNamespaces.Schema)]
    public class Message
    {
        public ItemList Data { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics
{
    using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;

    /// <summary>
    /// An analytics rule: its name, its type and its parameters.
    /// </summary>
    public class Config
    {
        public ItemList Parameters { get; set; }

        public string Name { get; set; }

        public XmlQualifiedName Type { get; set; }
    }

    /// <summary>
    /// A rule type that a device supports, and how many rules of it it takes.
    /// </summary>
    public class ConfigDescription
    {
        public XmlQualifiedName Name { get; set; }

        public int maxInstances { get; set; }
    }

    /// <summary>
    /// The options of a rule type, as an element of the ONVIF schema.
    /// </summary>
    public class ConfigOptions
    {
        public XmlElement Any { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media
{
    public enum StreamType
    {
        RTPUnicast,
        RTPMulticast,
    }

    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }

    public class Transport
    {
        public TransportProtocol Protocol { get; set; }
    }

    public class StreamSetup
    {
        public StreamType Stream { get; set; }

        public Transport Transport { get; set; }
    }

    public class MediaUri
    {
        public string Uri { get; set; }
    }

    public class VideoSourceConfiguration
    {
        public string SourceToken { get; set; }
    }

    public class Profile
    {
        public string token { get; set; }

        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Replay
{
    public enum StreamType
    {
        RTPUnicast,
        RTPMulticast,
    }

    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }

    public class Transport
    {
        public TransportProtocol Protocol { get; set; }
    }

    public class StreamSetup
    {
        public StreamType Stream { get; set; }

        public Transport Transport { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2
{
    public class IntRectangle
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class VideoSourceConfiguration
    {
        public string token { get; set; }

        public IntRectangle Bounds { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device
{
    public enum NetworkHostType
    {
        IPv4,
        IPv6,
        DNS,
    }

    /// <summary>
    /// A host by address or name; equal when every field is.
    /// </summary>
    public class NetworkHost : IEquatable<NetworkHost>
    {
        public NetworkHostType Type { get; set; }

        public string IPv4Address { get; set; }

        public string IPv6Address { get; set; }

        public string DNSname { get; set; }

        public bool Equals(NetworkHost other)
        {
            return other != null && Type == other.Type && IPv4Address == other.IPv4Address && IPv6Address == other.IPv6Address && DNSname == other.DNSname;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkHost);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, IPv4Address, IPv6Address, DNSname);
        }

        public override string ToString()
        {
            return IPv4Address ?? IPv6Address ?? DNSname;
        }
    }

    public class NTPInformation
    {
        public bool FromDHCP { get; set; }

        public NetworkHost[] NTPManual { get; set; }
    }

    public enum SetDateTimeType
    {
        Manual,
        NTP,
    }

    public class SystemDateTime
    {
        public SetDateTimeType DateTimeType { get; set; }

        public bool DaylightSavings { get; set; }
    }

    public class NetworkGateway
    {
        public string[] IPv4Address { get; set; }

        public string[] IPv6Address { get; set; }
    }

    public class SecurityCapabilities
    {
        public bool HttpDigest { get; set; }

        public bool UsernameToken { get; set; }
    }

    public class DeviceServiceCapabilities
    {
        public SecurityCapabilities Security { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search
{
    public enum SearchState
    {
        Queued,
        Searching,
        Completed,
        Unknown,
    }

    public class SourceReference
    {
        public string Token { get; set; }
    }

    public class SearchScope
    {
        public SourceReference[] IncludedSources { get; set; }

        public string RecordingInformationFilter { get; set; }
    }

    /// <summary>
    /// An event search filter; empty, it lets every event through.
    /// </summary>
    public class EventFilter
    {
    }

    public class RecordingSummary
    {
        public DateTime DataFrom { get; set; }

        public DateTime DataUntil { get; set; }

        public int NumberRecordings { get; set; }
    }

    public class NotificationMessageHolderType
    {
        public XmlElement Message { get; set; }
    }

    public class FindEventResult
    {
        public string RecordingToken { get; set; }

        public string TrackToken { get; set; }

        public DateTime Time { get; set; }

        public NotificationMessageHolderType Event { get; set; }
    }

    public class FindEventResultList
    {
        public SearchState SearchState { get; set; }

        public FindEventResult[] Result { get; set; }
    }

    public class RecordingInformation
    {
        public string RecordingToken { get; set; }
    }

    public class FindRecordingResultList
    {
        public SearchState SearchState { get; set; }

        public RecordingInformation[] RecordingInformation { get; set; }
    }
}
