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
        Task<TClient> CreateAsync<TClient>() where TClient : class, IDisposable;

        IDeviceClient CreateDeviceClient();
    }

    public interface IDeviceClient : IDisposable
    {
        Task<NTPInformation> GetNtpAsync();

        Task SetNtpAsync(bool fromDhcp, NetworkHost[] ntpManual);

        Task<SystemDateTime> GetSystemDateAndTimeAsync();

        Task SetSystemDateAndTimeAsync(SetDateTimeType dateTimeType, bool daylightSavings);

        Task<NetworkGateway> GetNetworkDefaultGatewayAsync();

        Task SetNetworkDefaultGatewayAsync(string[] ipv4Addresses, string[] ipv6Addresses);

        Task<DeviceServiceCapabilities> GetServiceCapabilitiesAsync();
    }

    public interface IMedia1Client : IDisposable
    {
        Task<ServiceReference.Media.MediaUri> GetStreamUriAsync(ServiceReference.Media.StreamSetup streamSetup, string profileToken);

        Task<ServiceReference.Media.Profile[]> GetProfilesAsync();
    }

    public interface IMedia2Client : IDisposable
    {
        Task<string> GetStreamUriAsync(string protocol, string profileToken);

        Task<ServiceReference.Media2.VideoSourceConfiguration[]> GetVideoSourceConfigurationsAsync(string configurationToken, string profileToken);
    }

    public interface ILantedorSecureStreamingClient : IDisposable
    {
        Task<Uri> GetSecureStreamUriAsync(string connectionType, string profileToken);

        Task<Uri> GetSecureReplayUriAsync(string connectionType, string recordingToken);
    }

    public interface ILantedorPtzPatternsClient : IDisposable
    {
        Task<int> GetNumberOfPatternsAsync(string profileToken);

        Task StartPatternRecordingAsync(string profileToken, int patternNumber);

        Task EndPatternRecordingAsync(string profileToken, int patternNumber);

        Task RunPatternAsync(string profileToken, int patternNumber);

        Task ClearPatternAsync(string profileToken, int patternNumber);
    }

    public interface IReplayClient : IDisposable
    {
        Task<string> GetReplayUriAsync(ServiceReference.Replay.StreamSetup streamSetup, string recordingToken);
    }

    public interface IRuleEnginePortClient : IDisposable
    {
        Task<ConfigDescription[]> GetSupportedRulesAsync(string configurationToken);

        Task<ConfigOptions[]> GetRuleOptionsAsync(XmlQualifiedName ruleType, string configurationToken);

        Task<Config[]> GetRulesAsync(string configurationToken);

        Task CreateRulesAsync(string configurationToken, Config[] rules);

        Task ModifyRulesAsync(string configurationToken, Config[] rules);

        Task DeleteRulesAsync(string configurationToken, string[] ruleNames);
    }

    public interface ISearchClient : IDisposable
    {
        Task<RecordingSummary> GetRecordingSummaryAsync();

        Task<string> FindEventsAsync(DateTime startPoint, DateTime endPoint, SearchScope scope, EventFilter filter, bool includeStartState, string keepAliveTime);

        Task<FindEventResultList> GetEventSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime);

        Task<string> FindRecordingsAsync(SearchScope scope, int maxMatches, string keepAliveTime);

        Task<FindRecordingResultList> GetRecordingSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime);
    }
}
