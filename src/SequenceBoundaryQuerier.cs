/*
 * Collects recording event results from a device's ONVIF search service and turns them into
 * sequence boundaries. FindEvents starts a search over the given range and scope.
 * GetEventSearchResults is then polled with the returned token until the device reports
 * completion, returns nothing, or the caller cancels. If the device answers BadRequest while
 * source references are included, the search is restarted once with the same scope minus those
 * references. Errors are logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class SequenceBoundaryQuerier : ISequenceBoundaryQuerier
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(SequenceBoundaryQuerier));

        /// <summary>
        /// ISO 8601 durations: the search is kept alive for 10 seconds between requests, and each
        /// results request waits up to 5 seconds.
        /// </summary>
        private const string SearchEventsKeepAliveDuration = "PT10S";
        private const string RetrieveRecordingsWaitTime = "PT5S";

        private readonly IOnvifClientFactory m_clientFactory;

        public SequenceBoundaryQuerier(IOnvifClientFactory clientFactory)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            m_clientFactory = clientFactory;
        }

        public async Task<List<SequenceBoundary>> GetSequenceBoundariesAsync(TimeRange timeRangeToSeek,
                                                                         SearchScope scope,
                                                                         CancellationToken ct)
        {
            s_logger.Verbose?.Trace("Getting sequence boundaries from the camera.");

            var allResults = new List<FindEventResult>();

            try
            {
                using(var searchClient = await m_clientFactory.CreateAsync<ISearchClient>())
                {
                    var searchToken = await StartEventSearchAsync(timeRangeToSeek, scope, searchClient);
                    // An empty token skips polling, so the method returns the conversion of an
                    // empty result list.
                    if (!string.IsNullOrEmpty(searchToken.Token))
                    {
                        bool hasMoreEvents;
                        do
                        {
                            // Asks for at least 1 and at most 32 results per call, using the token
                            // from FindEvents.
                            FindEventResultList result = await searchClient.GetEventSearchResultsAsync(searchToken.Token, 1, 32, RetrieveRecordingsWaitTime);

                            s_logger.Verbose?.Trace("Received recording events.", result);
                            // A null reply ends the loop just as Completed does. Cancellation
                            // stops the loop after the current batch, and the batches gathered so
                            // far are still converted.
                            hasMoreEvents = result != null && result.SearchState != SearchState.Completed;
                            allResults.AddRange(GetEventResults(result));
                            s_logger.Info?.Trace($"GetEventSearchResults returned {result?.Result?.Count()} events. SearchState={result?.SearchState}.");
                        } while (hasMoreEvents && !ct.IsCancellationRequested);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.Warning?.Trace(ex, "Could not get event search.");
                // The using block has already disposed the search client by the time the exception
                // leaves.
                throw;
            }
            return allResults.ConvertToSequenceBoundaries();
        }

        private static IEnumerable<FindEventResult> GetEventResults(FindEventResultList eventResultList)
        {
            return eventResultList?.Result ?? Enumerable.Empty<FindEventResult>();
        }

        private static bool HasAnyIncludedSource(SearchScope scope)
        {
            // False for a null scope, null sources or an empty array, because the lifted
            // comparison with null yields false.
            return scope?.IncludedSources?.Length > 0 == true;
        }

        private async Task<SearchToken> StartEventSearchAsync(TimeRange timeRangeToSeek, SearchScope scope, ISearchClient searchClient)
        {
            string searchToken;
            var searchFilter = new EventFilter();
            try
            {
                searchToken = await searchClient.FindEventsAsync(timeRangeToSeek.Start, timeRangeToSeek.End, scope, filter: searchFilter, includeStartState: true, keepAliveTime: SearchEventsKeepAliveDuration);
            }
            catch (NetworkException ex) when (ex.ExceptionCode == NetworkStatusCode.BadRequest && HasAnyIncludedSource(scope))
            {
                // A BadRequest with IncludedSources configured is retried without them.
                s_logger.Warning?.Trace("StartEventSearchAsync returned a 400 - Bad Request. Retrying again without the IncludedSources.", scope.IncludedSources);
                // The clone keeps the video-track filter and only IncludedSources is cleared. A
                // second failure propagates to the caller.
                var newScope = ScopeBuilder.Clone(scope);
                newScope.IncludedSources = null;
                searchToken = await searchClient.FindEventsAsync(timeRangeToSeek.Start, timeRangeToSeek.End, newScope, filter: searchFilter, includeStartState: true, keepAliveTime: SearchEventsKeepAliveDuration);
            }

            s_logger.Info?.Trace($"FindEvents returned SearchToken={searchToken}");
            return new SearchToken(searchToken);
        }
    }
}
