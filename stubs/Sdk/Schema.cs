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
        /// <summary>
        /// The namespace of the ONVIF schema types.
        /// </summary>
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.Rules
{
    using Lantedor.DeviceIntegration.Protocol.Onvif;

    /// <summary>
    /// A point or vector in two dimensions.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class Vector
    {
        /// <summary>
        /// The horizontal coordinate.
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }

        /// <summary>
        /// Whether <see cref="x"/> is sent.
        /// </summary>
        [XmlIgnore]
        public bool xSpecified { get; set; }

        /// <summary>
        /// The vertical coordinate.
        /// </summary>
        [XmlAttribute]
        public float y { get; set; }

        /// <summary>
        /// Whether <see cref="y"/> is sent.
        /// </summary>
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
        /// <summary>
        /// The corners of the motion region.
        /// </summary>
        [XmlArrayItem("Point")]
        public Vector[] Polygon { get; set; }

        /// <summary>
        /// Whether the region is armed.
        /// </summary>
        public bool Armed { get; set; }

        /// <summary>
        /// Whether <see cref="Armed"/> is sent.
        /// </summary>
        [XmlIgnore]
        public bool ArmedSpecified { get; set; }

        /// <summary>
        /// The region's motion sensitivity.
        /// </summary>
        public float Sensitivity { get; set; }

        /// <summary>
        /// Whether <see cref="Sensitivity"/> is sent.
        /// </summary>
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
        /// <summary>
        /// Whether the device takes one sensitivity for all regions.
        /// </summary>
        [XmlAttribute]
        public bool SingleSensitivitySupport { get; set; }
    }

    /// <summary>
    /// A named simple value of an item list.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemListSimpleItem
    {
        /// <summary>
        /// The item's name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The item's value, as text.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// A named XML element of an item list.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemListElementItem
    {
        /// <summary>
        /// The item's XML content.
        /// </summary>
        [XmlAnyElement]
        public XmlElement Any { get; set; }

        /// <summary>
        /// The item's name.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }

    /// <summary>
    /// A list of named items: simple values and XML elements.
    /// </summary>
    [XmlType(Namespace = OnvifNamespaces.Schema)]
    public class ItemList
    {
        /// <summary>
        /// The simple items.
        /// </summary>
        [XmlElement("SimpleItem")]
        public ItemListSimpleItem[] SimpleItem { get; set; }

        /// <summary>
        /// The element items.
        /// </summary>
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
        /// <summary>
        /// The message's data items.
        /// </summary>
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
        /// <summary>
        /// The rule's parameters.
        /// </summary>
        public ItemList Parameters { get; set; }

        /// <summary>
        /// The rule's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The rule's type, as a qualified XML name.
        /// </summary>
        public XmlQualifiedName Type { get; set; }
    }

    /// <summary>
    /// A rule type that a device supports, and how many rules of it it takes.
    /// </summary>
    public class ConfigDescription
    {
        /// <summary>
        /// The rule type's qualified XML name.
        /// </summary>
        public XmlQualifiedName Name { get; set; }

        /// <summary>
        /// The most rules of this type that the device takes.
        /// </summary>
        public int maxInstances { get; set; }
    }

    /// <summary>
    /// The options of a rule type, as an element of the ONVIF schema.
    /// </summary>
    public class ConfigOptions
    {
        /// <summary>
        /// The options, as an XML element.
        /// </summary>
        public XmlElement Any { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media
{
    /// <summary>
    /// How a media stream is addressed: unicast or multicast.
    /// </summary>
    public enum StreamType
    {
        RTPUnicast,
        RTPMulticast,
    }

    /// <summary>
    /// The transport that carries a media stream.
    /// </summary>
    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }

    /// <summary>
    /// The transport of a stream setup.
    /// </summary>
    public class Transport
    {
        /// <summary>
        /// The transport protocol.
        /// </summary>
        public TransportProtocol Protocol { get; set; }
    }

    /// <summary>
    /// How a stream is asked for: its addressing and its transport.
    /// </summary>
    public class StreamSetup
    {
        /// <summary>
        /// Whether the stream is unicast or multicast.
        /// </summary>
        public StreamType Stream { get; set; }

        /// <summary>
        /// The transport that carries the stream.
        /// </summary>
        public Transport Transport { get; set; }
    }

    /// <summary>
    /// A stream address given by the media service.
    /// </summary>
    public class MediaUri
    {
        /// <summary>
        /// The address.
        /// </summary>
        public string Uri { get; set; }
    }

    /// <summary>
    /// The video source configuration of a media profile.
    /// </summary>
    public class VideoSourceConfiguration
    {
        /// <summary>
        /// The token of the video source that the configuration uses.
        /// </summary>
        public string SourceToken { get; set; }
    }

    /// <summary>
    /// A media profile.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// The profile's token.
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// The profile's video source configuration.
        /// </summary>
        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Replay
{
    /// <summary>
    /// How a replay stream is addressed: unicast or multicast.
    /// </summary>
    public enum StreamType
    {
        RTPUnicast,
        RTPMulticast,
    }

    /// <summary>
    /// The transport that carries a replay stream.
    /// </summary>
    public enum TransportProtocol
    {
        UDP,
        TCP,
        RTSP,
        HTTP,
    }

    /// <summary>
    /// The transport of a stream setup.
    /// </summary>
    public class Transport
    {
        /// <summary>
        /// The transport protocol.
        /// </summary>
        public TransportProtocol Protocol { get; set; }
    }

    /// <summary>
    /// How a replay stream is asked for: its addressing and its transport.
    /// </summary>
    public class StreamSetup
    {
        /// <summary>
        /// Whether the stream is unicast or multicast.
        /// </summary>
        public StreamType Stream { get; set; }

        /// <summary>
        /// The transport that carries the stream.
        /// </summary>
        public Transport Transport { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2
{
    /// <summary>
    /// A rectangle, by its width and height.
    /// </summary>
    public class IntRectangle
    {
        /// <summary>
        /// The rectangle's width.
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// The rectangle's height.
        /// </summary>
        public int height { get; set; }
    }

    /// <summary>
    /// A video source configuration of the media service (version 2).
    /// </summary>
    public class VideoSourceConfiguration
    {
        /// <summary>
        /// The configuration's token.
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// The capturing area within the video source.
        /// </summary>
        public IntRectangle Bounds { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device
{
    /// <summary>
    /// How a network host is given: IPv4 address, IPv6 address or DNS name.
    /// </summary>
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
        /// <summary>
        /// How the host is given.
        /// </summary>
        public NetworkHostType Type { get; set; }

        /// <summary>
        /// The IPv4 address, when <see cref="Type"/> is IPv4.
        /// </summary>
        public string IPv4Address { get; set; }

        /// <summary>
        /// The IPv6 address, when <see cref="Type"/> is IPv6.
        /// </summary>
        public string IPv6Address { get; set; }

        /// <summary>
        /// The DNS name, when <see cref="Type"/> is DNS.
        /// </summary>
        public string DNSname { get; set; }

        /// <summary>
        /// True when every field is equal.
        /// </summary>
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

    /// <summary>
    /// The NTP settings of a device.
    /// </summary>
    public class NTPInformation
    {
        /// <summary>
        /// Whether the NTP servers come from DHCP.
        /// </summary>
        public bool FromDHCP { get; set; }

        /// <summary>
        /// The NTP servers set by hand.
        /// </summary>
        public NetworkHost[] NTPManual { get; set; }
    }

    /// <summary>
    /// How a device keeps its time: set by hand or through NTP.
    /// </summary>
    public enum SetDateTimeType
    {
        Manual,
        NTP,
    }

    /// <summary>
    /// The date and time settings of a device.
    /// </summary>
    public class SystemDateTime
    {
        /// <summary>
        /// How the device keeps its time.
        /// </summary>
        public SetDateTimeType DateTimeType { get; set; }

        /// <summary>
        /// Whether daylight saving time applies.
        /// </summary>
        public bool DaylightSavings { get; set; }
    }

    /// <summary>
    /// The default gateways of a device.
    /// </summary>
    public class NetworkGateway
    {
        /// <summary>
        /// The IPv4 gateway addresses.
        /// </summary>
        public string[] IPv4Address { get; set; }

        /// <summary>
        /// The IPv6 gateway addresses.
        /// </summary>
        public string[] IPv6Address { get; set; }
    }

    /// <summary>
    /// The authentication abilities of a device service.
    /// </summary>
    public class SecurityCapabilities
    {
        /// <summary>
        /// Whether HTTP digest authentication is supported.
        /// </summary>
        public bool HttpDigest { get; set; }

        /// <summary>
        /// Whether WS-Security username token authentication is supported.
        /// </summary>
        public bool UsernameToken { get; set; }
    }

    /// <summary>
    /// The capabilities of the device service.
    /// </summary>
    public class DeviceServiceCapabilities
    {
        /// <summary>
        /// The security capabilities.
        /// </summary>
        public SecurityCapabilities Security { get; set; }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search
{
    /// <summary>
    /// The state of a search.
    /// </summary>
    public enum SearchState
    {
        Queued,
        Searching,
        Completed,
        Unknown,
    }

    /// <summary>
    /// A source, by token.
    /// </summary>
    public class SourceReference
    {
        /// <summary>
        /// The source's token.
        /// </summary>
        public string Token { get; set; }
    }

    /// <summary>
    /// What a search covers.
    /// </summary>
    public class SearchScope
    {
        /// <summary>
        /// The sources that the search covers; null or empty means every source.
        /// </summary>
        public SourceReference[] IncludedSources { get; set; }

        /// <summary>
        /// An XPath expression that the recordings' information must match.
        /// </summary>
        public string RecordingInformationFilter { get; set; }
    }

    /// <summary>
    /// An event search filter; empty, it lets every event through.
    /// </summary>
    public class EventFilter
    {
    }

    /// <summary>
    /// A summary of the recordings of a device.
    /// </summary>
    public class RecordingSummary
    {
        /// <summary>
        /// When the earliest recorded data starts.
        /// </summary>
        public DateTime DataFrom { get; set; }

        /// <summary>
        /// When the latest recorded data ends.
        /// </summary>
        public DateTime DataUntil { get; set; }

        /// <summary>
        /// How many recordings the device holds.
        /// </summary>
        public int NumberRecordings { get; set; }
    }

    /// <summary>
    /// An event notification.
    /// </summary>
    public class NotificationMessageHolderType
    {
        /// <summary>
        /// The event message, as an XML element.
        /// </summary>
        public XmlElement Message { get; set; }
    }

    /// <summary>
    /// An event found by an event search.
    /// </summary>
    public class FindEventResult
    {
        /// <summary>
        /// The token of the recording that holds the event.
        /// </summary>
        public string RecordingToken { get; set; }

        /// <summary>
        /// The token of the track that holds the event.
        /// </summary>
        public string TrackToken { get; set; }

        /// <summary>
        /// When the event happened.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The event notification.
        /// </summary>
        public NotificationMessageHolderType Event { get; set; }
    }

    /// <summary>
    /// A page of event search results.
    /// </summary>
    public class FindEventResultList
    {
        /// <summary>
        /// The state of the search.
        /// </summary>
        public SearchState SearchState { get; set; }

        /// <summary>
        /// The events found.
        /// </summary>
        public FindEventResult[] Result { get; set; }
    }

    /// <summary>
    /// A recording found by a recording search.
    /// </summary>
    public class RecordingInformation
    {
        /// <summary>
        /// The recording's token.
        /// </summary>
        public string RecordingToken { get; set; }
    }

    /// <summary>
    /// A page of recording search results.
    /// </summary>
    public class FindRecordingResultList
    {
        /// <summary>
        /// The state of the search.
        /// </summary>
        public SearchState SearchState { get; set; }

        /// <summary>
        /// The recordings found.
        /// </summary>
        public RecordingInformation[] RecordingInformation { get; set; }
    }
}
