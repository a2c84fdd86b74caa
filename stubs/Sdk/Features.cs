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
        public StreamParameters(ConnectionType connectionType)
        {
            ConnectionType = connectionType;
        }

        public ConnectionType ConnectionType { get; }
    }

    /// <summary>
    /// The connection types over which a metadata stream can be received.
    /// </summary>
    public sealed class MetadataStreamingCapabilities
    {
        public MetadataStreamingCapabilities(IEnumerable<ConnectionType> supportedConnectionTypes)
        {
            SupportedConnectionTypes = supportedConnectionTypes.ToList();
        }

        public IReadOnlyList<ConnectionType> SupportedConnectionTypes { get; }
    }

    /// <summary>
    /// What a device's PTZ patterns can do.
    /// </summary>
    public sealed class PatternCapabilities
    {
        public PatternCapabilities(bool isRecordingSupported, bool isRunningSupported, bool isClearingSupported, uint numberOfPatterns, uint firstPatternNumber)
        {
            IsRecordingSupported = isRecordingSupported;
            IsRunningSupported = isRunningSupported;
            IsClearingSupported = isClearingSupported;
            NumberOfPatterns = numberOfPatterns;
            FirstPatternNumber = firstPatternNumber;
        }

        public bool IsRecordingSupported { get; }

        public bool IsRunningSupported { get; }

        public bool IsClearingSupported { get; }

        public uint NumberOfPatterns { get; }

        public uint FirstPatternNumber { get; }
    }

    /// <summary>
    /// A PTZ pattern, by number.
    /// </summary>
    public sealed class Pattern
    {
        public Pattern(uint number)
        {
            Number = number;
        }

        public uint Number { get; }
    }

    /// <summary>
    /// A recorded span and the file name that stands for it.
    /// </summary>
    public sealed class Sequence
    {
        public Sequence(DateTime startTime, DateTime endTime, string fileName)
        {
            StartTime = startTime;
            EndTime = endTime;
            FileName = fileName;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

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
        public TimeServerConfiguration(TimeServerProtocol timeServerProtocol, IEnumerable<string> timeServers, bool fromDhcp, int? ntpServers)
        {
            TimeServerProtocol = timeServerProtocol;
            TimeServers = timeServers?.ToList();
            FromDhcp = fromDhcp;
            NtpServers = ntpServers;
        }

        public TimeServerProtocol TimeServerProtocol { get; }

        public IReadOnlyList<string> TimeServers { get; }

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
        public DeviceDiscoveryCapabilities(bool isUnicastSupported, bool isMulticastSupported, bool isBroadcastSupported, bool isWsDiscoverySupported, bool isUpnpSupported, bool isZeroconfSupported)
        {
            IsUnicastSupported = isUnicastSupported;
            IsMulticastSupported = isMulticastSupported;
            IsBroadcastSupported = isBroadcastSupported;
            IsWsDiscoverySupported = isWsDiscoverySupported;
            IsUpnpSupported = isUpnpSupported;
            IsZeroconfSupported = isZeroconfSupported;
        }

        public bool IsUnicastSupported { get; }

        public bool IsMulticastSupported { get; }

        public bool IsBroadcastSupported { get; }

        public bool IsWsDiscoverySupported { get; }

        public bool IsUpnpSupported { get; }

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
        Task<TIFeature> CreateAsync<TIFeature>(CancellationToken token) where TIFeature : IFeature;

        Task<TIFeature> CreateAsync<TIFeature>(Identity identity, CancellationToken token) where TIFeature : IFeature;
    }

    public interface IStreamUriInquirer : IFeature
    {
        Task<Uri> InquireAsync(StreamParameters streamParameters, CancellationToken ct);
    }

    public interface IMetadataStreamingCapabilitiesInquirer : IFeature
    {
        Task<MetadataStreamingCapabilities> InquireAsync(CancellationToken ct);
    }

    public interface IPatternCapabilitiesInquirer : IFeature
    {
        Task<PatternCapabilities> InquireAsync(CancellationToken ct);
    }

    public interface IPatternExecutor : IFeature
    {
        Task StartRecordingAsync(Pattern pattern, CancellationToken ct);

        Task StopRecordingAsync(Pattern pattern, CancellationToken ct);

        Task RunAsync(Pattern pattern, CancellationToken ct);

        Task ClearAsync(Pattern pattern, CancellationToken ct);
    }

    public interface IRecordingSequenceInquirer : IFeature
    {
        Task<IReadOnlyCollection<Sequence>> InquireAsync(DateTime startTime, DateTime endTime, CancellationToken ct);
    }

    public interface ITimeServerConfigurator : IFeature
    {
        Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct);
    }

    /// <summary>
    /// Writes time server settings to a device.
    /// </summary>
    public interface INtpSettingsConfigurator
    {
        Task ConfigureAsync(TimeServerConfiguration timeServerConfiguration, CancellationToken ct);
    }

    public interface IAuthenticationSchemeAcquirer : IFeature
    {
        Task<AuthenticationScheme> AcquireAsync(CancellationToken ct);
    }
}
