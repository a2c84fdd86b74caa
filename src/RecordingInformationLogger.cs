/*
 * Queries the device's search service for recordings and writes each page of results to the
 * verbose log; nothing is returned or stored. It starts a FindRecordings search with an empty
 * scope. It then polls GetRecordingSearchResults until the search reports Completed, a null result
 * arrives, or cancellation is requested.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System.Threading;
    using System.Threading.Tasks;

    using Lantedor.DeviceIntegration.Logging;
    using Lantedor.DeviceIntegration.Protocol.Onvif;
    using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

    internal class RecordingInformationLogger : IRecordingInformationLogger
    {
        private const int MaximumNumberOfRecordings = 32;

        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(RecordingInformationLogger));

        /// <summary>
        /// These are ISO 8601 durations: the search session is kept alive for 10 seconds between
        /// requests, and each results request waits up to 5 seconds.
        /// </summary>
        private const string FindRecordingKeepAliveDuration = "PT10S";

        private const string RetrieveRecordingsWaitTime = "PT5S";

        private readonly IOnvifClientFactory m_clientFactory;

        public RecordingInformationLogger(IOnvifClientFactory clientFactory)
        {
            m_clientFactory = clientFactory;
        }

        public async Task LogAsync(CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }

            using (var searchClient = await m_clientFactory.CreateAsync<ISearchClient>())
            {
                var searchToken = await searchClient.FindRecordingsAsync(new SearchScope(), MaximumNumberOfRecordings, FindRecordingKeepAliveDuration);

                // A null or empty search token means no search was started, so polling is skipped.
                if (!string.IsNullOrEmpty(searchToken))
                {
                    while (!ct.IsCancellationRequested)
                    {
                        var recordingSearchResult = await searchClient.GetRecordingSearchResultsAsync(searchToken, 1, MaximumNumberOfRecordings, RetrieveRecordingsWaitTime);

                        s_logger.Verbose?.Trace("Received recordings.", recordingSearchResult);

                        if (recordingSearchResult == null || recordingSearchResult.SearchState == SearchState.Completed)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
