// Stand-in camera (see README.md): recordings, their recorded spans, and the search and replay services
// computed from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Stubs
{
    /// <summary>
    /// A recording of one media profile: its tracks and the spans it recorded (in UTC; an open
    /// span has no end yet).
    /// </summary>
    public sealed class StandInRecording
    {
        /// <summary>
        /// A recording of <paramref name="profileToken"/> with the given tracks and no span yet.
        /// </summary>
        public StandInRecording(string token, string profileToken, params string[] tracks)
        {
            Token = token;
            ProfileToken = profileToken;
            Tracks = tracks.ToList();
        }

        /// <summary>
        /// The recording token.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// The media profile that the recording records; the event search filters on it.
        /// </summary>
        public string ProfileToken { get; }

        /// <summary>
        /// The track tokens; each recorded span is recorded on every track.
        /// </summary>
        public List<string> Tracks { get; }

        /// <summary>
        /// The recorded spans in UTC; a null end means the span is still being recorded.
        /// </summary>
        public List<(DateTime Start, DateTime? End)> Spans { get; } = new List<(DateTime Start, DateTime? End)>();
    }

    public sealed partial class StandInCamera
    {
        private readonly Dictionary<string, Queue<object>> m_searches = new Dictionary<string, Queue<object>>();

        private int m_searchCount;

        /// <summary>
        /// The recordings, from which the summary, the searches and the replay addresses are computed.
        /// </summary>
        public List<StandInRecording> Recordings { get; } = new List<StandInRecording>();

        /// <summary>
        /// The recording of that token; an unknown token is refused.
        /// </summary>
        internal StandInRecording Recording(string recordingToken)
        {
            return Recordings.FirstOrDefault(recording => recording.Token == recordingToken)
                   ?? throw BadRequest($"The camera has no recording {recordingToken}.");
        }

        /// <summary>
        /// Starts a search over <paramref name="results"/> and returns its token.
        /// </summary>
        internal string StartSearch(IEnumerable<object> results)
        {
            string searchToken = $"search{++m_searchCount}";
            m_searches[searchToken] = new Queue<object>(results);
            return searchToken;
        }

        /// <summary>
        /// Takes the next page of a search; the search ends with its last page.
        /// </summary>
        internal List<T> NextPage<T>(string searchToken, int maxResults, out SearchState state)
        {
            if (!m_searches.TryGetValue(searchToken, out Queue<object> results))
            {
                throw BadRequest($"The camera has no search {searchToken}.");
            }
            var page = new List<T>();
            while (page.Count < maxResults && results.Count > 0)
            {
                page.Add((T)results.Dequeue());
            }
            state = results.Count == 0 ? SearchState.Completed : SearchState.Searching;
            if (state == SearchState.Completed)
            {
                m_searches.Remove(searchToken);
            }
            return page;
        }

        /// <summary>
        /// The recorded data events of every track of the recordings, between the two points.
        /// </summary>
        internal IEnumerable<FindEventResult> FindEvents(IEnumerable<StandInRecording> recordings, DateTime start, DateTime end, bool includeStartState)
        {
            foreach (StandInRecording recording in recordings)
            {
                foreach (string track in recording.Tracks)
                {
                    foreach ((DateTime spanStart, DateTime? spanEnd) in recording.Spans)
                    {
                        if (spanStart >= start && spanStart <= end)
                        {
                            yield return DataEvent(recording, track, spanStart, true);
                        }
                        else if (includeStartState && spanStart < start && (spanEnd == null || spanEnd > start))
                        {
                            yield return DataEvent(recording, track, start, true);
                        }
                        if (spanEnd >= start && spanEnd <= end)
                        {
                            yield return DataEvent(recording, track, spanEnd.Value, false);
                        }
                    }
                }
            }
        }

        private static FindEventResult DataEvent(StandInRecording recording, string track, DateTime time, bool isDataPresent)
        {
            var message = new Message
            {
                Data = new ItemList { SimpleItem = new[] { new ItemListSimpleItem { Name = "IsDataPresent", Value = isDataPresent ? "true" : "false" } } },
            };
            return new FindEventResult
            {
                RecordingToken = recording.Token,
                TrackToken = track,
                Time = time,
                Event = new NotificationMessageHolderType { Message = StandInClient.ToElement(message) },
            };
        }
    }

    internal sealed partial class StandInClient : ISearchClient, IReplayClient
    {
        public Task<RecordingSummary> GetRecordingSummaryAsync()
        {
            return Answer("GetRecordingSummary", camera =>
            {
                List<(DateTime Start, DateTime? End)> spans = camera.Recordings.SelectMany(recording => recording.Spans).ToList();
                return new RecordingSummary
                {
                    NumberRecordings = camera.Recordings.Count,
                    DataFrom = spans.Count == 0 ? default : spans.Min(span => span.Start),
                    DataUntil = spans.Count == 0 ? default : spans.Max(span => span.End ?? DateTime.UtcNow),
                };
            });
        }

        public Task<string> FindEventsAsync(DateTime startPoint, DateTime endPoint, SearchScope scope, EventFilter filter, bool includeStartState, string keepAliveTime)
        {
            return Answer("FindEvents", camera =>
            {
                string[] sources = scope?.IncludedSources?.Select(source => source.Token).ToArray() ?? new string[0];
                string unknownSource = sources.FirstOrDefault(source => camera.Profiles.All(profile => profile.token != source));
                if (unknownSource != null)
                {
                    throw StandInCamera.BadRequest($"The camera has no source {unknownSource}.");
                }
                IEnumerable<StandInRecording> recordings = camera.Recordings.Where(recording => sources.Length == 0 || sources.Contains(recording.ProfileToken));
                return camera.StartSearch(camera.FindEvents(recordings, startPoint.ToUniversalTime(), endPoint.ToUniversalTime(), includeStartState).OrderBy(result => result.Time));
            });
        }

        public Task<FindEventResultList> GetEventSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime)
        {
            return Answer("GetEventSearchResults", camera =>
            {
                FindEventResult[] page = camera.NextPage<FindEventResult>(searchToken, maxResults, out SearchState state).ToArray();
                return new FindEventResultList { Result = page, SearchState = state };
            });
        }

        public Task<string> FindRecordingsAsync(SearchScope scope, int maxMatches, string keepAliveTime)
        {
            return Answer("FindRecordings", camera => camera.StartSearch(camera.Recordings.Take(maxMatches).Select(recording => new RecordingInformation { RecordingToken = recording.Token })));
        }

        public Task<FindRecordingResultList> GetRecordingSearchResultsAsync(string searchToken, int minResults, int maxResults, string waitTime)
        {
            return Answer("GetRecordingSearchResults", camera =>
            {
                RecordingInformation[] page = camera.NextPage<RecordingInformation>(searchToken, maxResults, out SearchState state).ToArray();
                return new FindRecordingResultList { RecordingInformation = page, SearchState = state };
            });
        }

        public Task<string> GetReplayUriAsync(Protocol.Onvif.ServiceReference.Replay.StreamSetup streamSetup, string recordingToken)
        {
            return Answer("GetReplayUri", camera =>
            {
                if (streamSetup.Transport.Protocol != Protocol.Onvif.ServiceReference.Replay.TransportProtocol.RTSP)
                {
                    throw StandInCamera.BadRequest("The camera replays over RTSP only.");
                }
                return $"rtsp://{camera.Host}/recordings/{camera.Recording(recordingToken).Token}?stream={streamSetup.Stream}";
            });
        }

        public Task<Uri> GetSecureReplayUriAsync(string connectionType, string recordingToken)
        {
            return Answer("GetSecureReplayUri", camera => new Uri($"rtsps://{camera.Host}/recordings/{camera.Recording(recordingToken).Token}?transport={SecureTransport(connectionType)}"));
        }
    }
}
