// Stand-in for the maker's SDK (see README.md): the feature interfaces a driver implements and their model types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Drivers.Common.Model;

namespace Lantedor.DeviceIntegration.Drivers.Common.Model
{
    /// <summary>
    /// How a stream reaches the client.
    /// </summary>
    public enum ConnectionType
    {
        Udp,
        Tcp,
        TcpOverHttpWithTls,
        HttpUnicast,
        UdpMulticast,
        Rtsp,
        LantedorReliableTcp,
        LantedorReliableTcpMulticast,
        LantedorUnreliableMulticast,
        LantedorLowLatencyMulticast,
        LantedorUnreliableTcp,

        /// <summary>
        /// Secure streaming for playback. It is the same value as <see cref="LantedorReliableTcp"/>,
        /// so that the playback path sends it as that transport's protocol name.
        /// </summary>
        LantedorSecureStreaming = LantedorReliableTcp,
    }

    /// <summary>
    /// The parameters of a stream request.
    /// </summary>
    public sealed class StreamParameters
    {
        /// <summary>
        /// Creates the parameters of a stream over <paramref name="connectionType"/>.
        /// </summary>
        public StreamParameters(ConnectionType connectionType)
        {
            ConnectionType = connectionType;
        }

        /// <summary>
        /// How the stream reaches the client.
        /// </summary>
        public ConnectionType ConnectionType { get; }
    }

    /// <summary>
    /// The connection types over which a metadata stream can be received.
    /// </summary>
    public sealed class MetadataStreamingCapabilities
    {
        /// <summary>
        /// Creates the capabilities; the list is copied.
        /// </summary>
        public MetadataStreamingCapabilities(IEnumerable<ConnectionType> supportedConnectionTypes)
        {
            SupportedConnectionTypes = supportedConnectionTypes.ToList();
        }

        /// <summary>
        /// The connection types over which a metadata stream can be received.
        /// </summary>
        public IReadOnlyList<ConnectionType> SupportedConnectionTypes { get; }
    }

    /// <summary>
    /// What a device's PTZ patterns can do.
    /// </summary>
    public sealed class PatternCapabilities
    {
        /// <summary>
        /// Creates the capabilities from the given values.
        /// </summary>
        public PatternCapabilities(bool isRecordingSupported, bool isRunningSupported, bool isClearingSupported, uint numberOfPatterns, uint firstPatternNumber)
        {
            IsRecordingSupported = isRecordingSupported;
            IsRunningSupported = isRunningSupported;
            IsClearingSupported = isClearingSupported;
            NumberOfPatterns = numberOfPatterns;
            FirstPatternNumber = firstPatternNumber;
        }

        /// <summary>
        /// Whether patterns can be recorded.
        /// </summary>
        public bool IsRecordingSupported { get; }

        /// <summary>
        /// Whether patterns can be run.
        /// </summary>
        public bool IsRunningSupported { get; }

        /// <summary>
        /// Whether patterns can be cleared.
        /// </summary>
        public bool IsClearingSupported { get; }

        /// <summary>
        /// How many patterns the device offers.
        /// </summary>
        public uint NumberOfPatterns { get; }

        /// <summary>
        /// The number of the first pattern.
        /// </summary>
        public uint FirstPatternNumber { get; }
    }

    /// <summary>
    /// A PTZ pattern, by number.
    /// </summary>
    public sealed class Pattern
    {
        /// <summary>
        /// Names the pattern <paramref name="number"/>.
        /// </summary>
        public Pattern(uint number)
        {
            Number = number;
        }

        /// <summary>
        /// The pattern's number.
        /// </summary>
        public uint Number { get; }
    }

    /// <summary>
    /// A recorded span and the file name that stands for it.
    /// </summary>
    public sealed class Sequence
    {
        /// <summary>
        /// Creates a sequence from its span and its file name.
        /// </summary>
        public Sequence(DateTime startTime, DateTime endTime, string fileName)
        {
            StartTime = startTime;
            EndTime = endTime;
            FileName = fileName;
        }

        /// <summary>
        /// When the span starts.
        /// </summary>
        public DateTime StartTime { get; }

        /// <summary>
        /// When the span ends.
        /// </summary>
        public DateTime EndTime { get; }

        /// <summary>
        /// The file name that stands for the span.
        /// </summary>
        public string FileName { get; }
    }

    /// <summary>
    /// Time synchronisation protocols.
    /// </summary>
    public enum TimeServerProtocol
    {
        Ntp,
        Sntp,
        Ptp,
    }

    /// <summary>
    /// The time servers a device should use.
    /// </summary>
    public sealed class TimeServerConfiguration
    {
        /// <summary>
        /// Creates the settings; the list of servers, when given, is copied.
        /// </summary>
        public TimeServerConfiguration(TimeServerProtocol timeServerProtocol, IEnumerable<string> timeServers, bool fromDhcp, int? ntpServers)
        {
            TimeServerProtocol = timeServerProtocol;
            TimeServers = timeServers?.ToList();
            FromDhcp = fromDhcp;
            NtpServers = ntpServers;
        }

        /// <summary>
        /// The protocol that the time servers speak.
        /// </summary>
        public TimeServerProtocol TimeServerProtocol { get; }

        /// <summary>
        /// The time servers' addresses or host names, or null when none are given.
        /// </summary>
        public IReadOnlyList<string> TimeServers { get; }

        /// <summary>
        /// Whether the device takes its time servers from DHCP.
        /// </summary>
        public bool FromDhcp { get; }

        /// <summary>
        /// The most time servers the device holds.
        /// </summary>
        public int? NtpServers { get; }
    }

    /// <summary>
    /// How a client authenticates to a device.
    /// </summary>
    public enum AuthenticationScheme
    {
        HttpDigest,
        WsUsernameToken,
    }

    /// <summary>
    /// The discovery abilities of a driver.
    /// </summary>
    public sealed class DeviceDiscoveryCapabilities
    {
        /// <summary>
        /// Creates the capabilities from the given values.
        /// </summary>
        public DeviceDiscoveryCapabilities(bool isUnicastSupported, bool isMulticastSupported, bool isBroadcastSupported, bool isWsDiscoverySupported, bool isUpnpSupported, bool isZeroconfSupported)
        {
            IsUnicastSupported = isUnicastSupported;
            IsMulticastSupported = isMulticastSupported;
            IsBroadcastSupported = isBroadcastSupported;
            IsWsDiscoverySupported = isWsDiscoverySupported;
            IsUpnpSupported = isUpnpSupported;
            IsZeroconfSupported = isZeroconfSupported;
        }

        /// <summary>
        /// Whether devices can be discovered by unicast.
        /// </summary>
        public bool IsUnicastSupported { get; }

        /// <summary>
        /// Whether devices can be discovered by multicast.
        /// </summary>
        public bool IsMulticastSupported { get; }

        /// <summary>
        /// Whether devices can be discovered by broadcast.
        /// </summary>
        public bool IsBroadcastSupported { get; }

        /// <summary>
        /// Whether devices can be discovered by WS-Discovery.
        /// </summary>
        public bool IsWsDiscoverySupported { get; }

        /// <summary>
        /// Whether devices can be discovered by UPnP.
        /// </summary>
        public bool IsUpnpSupported { get; }

        /// <summary>
        /// Whether devices can be discovered by Zeroconf.
        /// </summary>
        public bool IsZeroconfSupported { get; }
    }
}

namespace Lantedor.DeviceIntegration.Drivers.Common.Features
{
    /// <summary>
    /// Creates the features of one device connection.
    /// </summary>
    public interface IFeatureFactory : IDisposable
    {
        /// <summary>
        /// Creates the feature <typeparamref name="TIFeature"/> of the device.
        /// </summary>
        Task<TIFeature> CreateAsync<TIFeature>(CancellationToken token) where TIFeature : IFeature;

        /// <summary>
        /// Creates the feature of the device part named by <paramref name="identity"/>.
        /// </summary>
        Task<TIFeature> CreateAsync<TIFeature>(Identity identity, CancellationToken token) where TIFeature : IFeature;
    }

    /// <summary>
    /// Inquires the address of a live stream.
    /// </summary>
    public interface IStreamUriInquirer : IFeature
    {
        /// <summary>
        /// Returns the address of the stream asked for by <paramref name="streamParameters"/>.
        /// </summary>
        Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct);
    }

    /// <summary>
    /// Inquires how a metadata stream can be received.
    /// </summary>
    public interface IMetadataStreamingCapabilitiesInquirer : IFeature
    {
        /// <summary>
        /// Returns the metadata streaming capabilities.
        /// </summary>
        Task<MetadataStreamingCapabilities> InquireAsync(CancellationToken ct);
    }

    /// <summary>
    /// Inquires what a device's PTZ patterns can do.
    /// </summary>
    public interface IPatternCapabilitiesInquirer : IFeature
    {
        /// <summary>
        /// Returns the PTZ pattern capabilities.
        /// </summary>
        Task<PatternCapabilities> InquireAsync(CancellationToken ct);
    }

    /// <summary>
    /// Records, runs and clears PTZ patterns.
    /// </summary>
    public interface IPatternExecutor : IFeature
    {
        /// <summary>
        /// Starts recording <paramref name="pattern"/>.
        /// </summary>
        Task StartRecordingAsync(Pattern pattern, CancellationToken ct);

        /// <summary>
        /// Stops recording <paramref name="pattern"/>.
        /// </summary>
        Task StopRecordingAsync(Pattern pattern, CancellationToken ct);

        /// <summary>
        /// Runs <paramref name="pattern"/>.
        /// </summary>
        Task RunAsync(Pattern pattern, CancellationToken ct);

        /// <summary>
        /// Clears <paramref name="pattern"/>.
        /// </summary>
        Task ClearAsync(Pattern pattern, CancellationToken ct);
    }

    /// <summary>
    /// Inquires the recorded sequences of a device.
    /// </summary>
    public interface IRecordingSequenceInquirer : IFeature
    {
        /// <summary>
        /// Returns the sequences recorded from <paramref name="startTime"/> to <paramref name="endTime"/>.
        /// </summary>
        Task<IReadOnlyCollection<Sequence>> InquireAsync(DateTime startTime, DateTime endTime, CancellationToken ct);
    }

    /// <summary>
    /// Writes time server settings to a device.
    /// </summary>
    public interface ITimeServerConfigurator : IFeature
    {
        /// <summary>
        /// Applies <paramref name="timeServerConfiguration"/> to the device.
        /// </summary>
        Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct);
    }

    /// <summary>
    /// Writes time server settings to a device.
    /// </summary>
    public interface INtpSettingsConfigurator
    {
        /// <summary>
        /// Applies <paramref name="timeServerConfiguration"/> to the device.
        /// </summary>
        Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct);
    }

    /// <summary>
    /// Reads how a client authenticates to a device.
    /// </summary>
    public interface IAuthenticationSchemeAcquirer : IFeature
    {
        /// <summary>
        /// Returns the device's authentication scheme.
        /// </summary>
        Task<AuthenticationScheme> AcquireAsync(CancellationToken ct);
    }
}
