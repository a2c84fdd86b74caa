// Stand-in for the maker's SDK (see README.md): the ONVIF protocol entry point and the service clients.
// The clients talk to the stand-in camera of stubs/Camera, not to a network.
using System;
using System.Threading.Tasks;
using System.Xml;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;
using Lantedor.DeviceIntegration.Stubs;

namespace Lantedor.DeviceIntegration.Protocol.Onvif
{
    /// <summary>
    /// The ONVIF protocol: creates the client factory of one device.
    /// </summary>
    public class OnvifProtocol
    {
        /// <summary>
        /// The stand-in camera is reached without HTTP, so the transport settings are not used.
        /// </summary>
        public OnvifProtocol(HttpClientConfiguration httpClientConfiguration, SessionConfiguration sessionConfiguration, ServicePointConfiguration servicePointConfiguration, NetworkBindingConfiguration networkBindingConfiguration)
        {
        }

        /// <summary>
        /// Returns the client factory of the device at <see cref="ConnectionParameters.Address"/>.
        /// </summary>
        public virtual IOnvifClientFactory Create(ConnectionParameters connectionParameters)
        {
            Guard.ArgumentNotNull(connectionParameters, nameof(connectionParameters));

            return new StandInClientFactory(connectionParameters.Address);
        }
    }

    /// <summary>
    /// Creates the service clients of one device.
    /// </summary>
    public interface IOnvifClientFactory
    {
        /// <summary>
        /// Creates a service client of type <typeparamref name="TClient"/>.
        /// </summary>
        Task<TClient> CreateAsync<TClient>() where TClient : class, IDisposable;

        /// <summary>
        /// Creates a client of the device service.
        /// </summary>
        IDeviceClient CreateDeviceClient();
    }

    /// <summary>
    /// A client of the ONVIF device service.
    /// </summary>
    public interface IDeviceClient : IDisposable
    {
        /// <summary>
        /// Returns the device's NTP settings.
        /// </summary>
        Task<NTPInformation> GetNtpAsync();

        /// <summary>
        /// Sets the NTP servers: from DHCP, or else those in <paramref name="ntpManual"/>.
        /// </summary>
        Task SetNtpAsync(bool fromDhcp, NetworkHost[] ntpManual);

        /// <summary>
        /// Returns the device's date and time settings.
        /// </summary>
        Task<SystemDateTime> GetSystemDateAndTimeAsync();

        /// <summary>
        /// Sets how the device keeps its time and whether daylight saving time applies.
        /// </summary>
        Task SetSystemDateAndTimeAsync(SetDateTimeType dateTimeType, bool daylightSavings);

        /// <summary>
        /// Returns the device's default gateways.
        /// </summary>
        Task<NetworkGateway> GetNetworkDefaultGatewayAsync();

        /// <summary>
        /// Sets the device's IPv4 and IPv6 default gateways.
        /// </summary>
        Task SetNetworkDefaultGatewayAsync(string[] ipv4Addresses, string[] ipv6Addresses);

        /// <summary>
        /// Returns the capabilities of the device service.
        /// </summary>
        Task<DeviceServiceCapabilities> GetServiceCapabilitiesAsync();
    }

    /// <summary>
    /// A client of the ONVIF media service (version 1).
    /// </summary>
    public interface IMedia1Client : IDisposable
    {
        /// <summary>
        /// Returns the stream address of a media profile for the given stream setup.
        /// </summary>
        Task<ServiceReference.Media.MediaUri> GetStreamUriAsync(ServiceReference.Media.StreamSetup streamSetup, string profileToken);

        /// <summary>
        /// Returns the media profiles.
        /// </summary>
        Task<ServiceReference.Media.Profile[]> GetProfilesAsync();
    }

    /// <summary>
    /// A client of the ONVIF media service (version 2).
    /// </summary>
    public interface IMedia2Client : IDisposable
    {
        /// <summary>
        /// Returns the stream address of a media profile for the named stream protocol.
        /// </summary>
        Task<string> GetStreamUriAsync(string protocol, string profileToken);

        /// <summary>
        /// Returns the video source configurations that match the given configuration and profile tokens.
        /// </summary>
        Task<ServiceReference.Media2.VideoSourceConfiguration[]> GetVideoSourceConfigurationsAsync(string configurationToken, string profileToken);
    }

    /// <summary>
    /// A client of the Lantedor secure streaming service.
    /// </summary>
    public interface ILantedorSecureStreamingClient : IDisposable
    {
        /// <summary>
        /// Returns the secure live stream address of a media profile over the named transport.
        /// </summary>
        Task<Uri> GetSecureStreamUriAsync(string connectionType, string profileToken);

        /// <summary>
        /// Returns the secure playback address of a recording over the named transport.
        /// </summary>
        Task<Uri> GetSecureReplayUriAsync(string connectionType, string recordingToken);
    }

    /// <summary>
    /// A client of the Lantedor PTZ patterns service.
    /// </summary>
    public interface ILantedorPtzPatternsClient : IDisposable
    {
        /// <summary>
        /// Returns how many patterns the media profile offers.
        /// </summary>
        Task<int> GetNumberOfPatternsAsync(string profileToken);

        /// <summary>
        /// Starts recording a pattern of the media profile.
        /// </summary>
        Task StartPatternRecordingAsync(string profileToken, int patternNumber);

        /// <summary>
        /// Ends the recording of a pattern of the media profile.
        /// </summary>
        Task EndPatternRecordingAsync(string profileToken, int patternNumber);

        /// <summary>
        /// Runs a pattern of the media profile.
        /// </summary>
        Task RunPatternAsync(string profileToken, int patternNumber);

        /// <summary>
        /// Clears a pattern of the media profile.
        /// </summary>
        Task ClearPatternAsync(string profileToken, int patternNumber);
    }

    /// <summary>
    /// A client of the ONVIF replay service.
    /// </summary>
    public interface IReplayClient : IDisposable
    {
        /// <summary>
        /// Returns the playback address of a recording for the given stream setup.
        /// </summary>
        Task<string> GetReplayUriAsync(ServiceReference.Replay.StreamSetup streamSetup, string recordingToken);
    }

    /// <summary>
    /// A client of the ONVIF analytics rule engine.
    /// </summary>
    public interface IRuleEnginePortClient : IDisposable
    {
        /// <summary>
        /// Returns the rule types that an analytics configuration supports.
        /// </summary>
        Task<ConfigDescription[]> GetSupportedRulesAsync(string configurationToken);

        /// <summary>
        /// Returns the options of <paramref name="ruleType"/> in an analytics configuration.
        /// </summary>
        Task<ConfigOptions[]> GetRuleOptionsAsync(XmlQualifiedName ruleType, string configurationToken);

        /// <summary>
        /// Returns the rules of an analytics configuration.
        /// </summary>
        Task<Config[]> GetRulesAsync(string configurationToken);

        /// <summary>
        /// Adds <paramref name="rules"/> to an analytics configuration.
        /// </summary>
        Task CreateRulesAsync(string configurationToken, Config[] rules);

        /// <summary>
        /// Updates the rules of an analytics configuration that have the names of <paramref name="rules"/>.
        /// </summary>
        Task ModifyRulesAsync(string configurationToken, Config[] rules);

        /// <summary>
        /// Removes the named rules from an analytics configuration.
        /// </summary>
        Task DeleteRulesAsync(string configurationToken, string[] ruleNames);
    }

    /// <summary>
    /// A client of the ONVIF search service.
    /// </summary>
    public interface ISearchClient : IDisposable
    {
        /// <summary>
        /// Returns a summary of the device's recordings.
        /// </summary>
        Task<RecordingSummary> GetRecordingSummaryAsync();

        /// <summary>
        /// Starts a search for events between the two points and returns its search token.
        /// </summary>
        Task<string> FindEventsAsync(DateTime startPoint, DateTime endPoint, SearchScope scope, EventFilter filter, bool includeStartState, string keepAliveTime);

        /// <summary>
        /// Returns the next results of an event search, with the state of the search.
        /// </summary>
        Task<FindEventResultList> GetEventSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime);

        /// <summary>
        /// Starts a search for recordings and returns its search token.
        /// </summary>
        Task<string> FindRecordingsAsync(SearchScope scope, int maxMatches, string keepAliveTime);

        /// <summary>
        /// Returns the next results of a recording search, with the state of the search.
        /// </summary>
        Task<FindRecordingResultList> GetRecordingSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime);
    }
}
