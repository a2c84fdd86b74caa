/*
 * Lists the recorded video sequences on an ONVIF device for one video source between two times.
 * InquireAsync may first log recording information. It then narrows the requested window through
 * the time-range finder and builds a search scope from the source's media profile references. Next
 * it queries event boundaries and pairs them into sequences. Each private step checks the
 * cancellation token first and returns an empty or unchanged value instead of throwing, so a call
 * cancelled early yields an empty list. Failures leave as protocol or network exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(IRecordingSequenceInquirer))]
    internal class RecordingSequenceInquirer : IRecordingSequenceInquirer
    {
        /// <summary>
        /// Created once per inquirer and reused by every InquireAsync call.
        /// </summary>
        private readonly BoundariesToSequencesConverter m_boundariesConverter = new BoundariesToSequencesConverter();
        private readonly VideoSourceIdentity m_videoSourceIdentity;
        private readonly ISourceReferenceFinder m_sourceReferenceFinder;
        private readonly ITimeRangeFinder m_timeRangeFinder;
        private readonly ISequenceBoundaryQuerier m_boundaryQuerier;
        private readonly IRecordingInformationLogger m_recordingInformationLogger;
        private readonly DriverConfiguration m_driverConfiguration;

        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(RecordingSequenceInquirer));

        public RecordingSequenceInquirer(VideoSourceIdentity videoSourceIdentity,
                                         ISourceReferenceFinder sourceReferencesFinder,
                                         ITimeRangeFinder timeRangeFinder,
                                         ISequenceBoundaryQuerier recordingEventsQuerier,
                                         IRecordingInformationLogger recordingInformationLogger,
                                         DriverConfiguration driverConfiguration)
        {
            // Each dependency is checked here, so InquireAsync can use the fields without null
            // checks.
            Guard.ArgumentNotNull(videoSourceIdentity, nameof(videoSourceIdentity));
            Guard.ArgumentNotNull(sourceReferencesFinder, nameof(sourceReferencesFinder));
            Guard.ArgumentNotNull(timeRangeFinder, nameof(timeRangeFinder));
            Guard.ArgumentNotNull(recordingEventsQuerier, nameof(recordingEventsQuerier));
            Guard.ArgumentNotNull(recordingInformationLogger, nameof(recordingInformationLogger));
            Guard.ArgumentNotNull(driverConfiguration, nameof(driverConfiguration));

            m_videoSourceIdentity = videoSourceIdentity;
            m_sourceReferenceFinder = sourceReferencesFinder;
            m_timeRangeFinder = timeRangeFinder;
            m_boundaryQuerier = recordingEventsQuerier;
            m_recordingInformationLogger = recordingInformationLogger;
            m_driverConfiguration = driverConfiguration;
        }

        public async Task<IReadOnlyCollection<Sequence>> InquireAsync(DateTime startTime, DateTime endTime, CancellationToken ct)
        {
            try
            {
                // Recording information is logged only in ONVIF conformant mode, and before any
                // search begins.
                if (m_driverConfiguration.IsOnvifConformantMode)
                {
                    await m_recordingInformationLogger.LogAsync(ct);
                }

                // The caller's window is replaced by whatever range the finder returns. A null
                // result is treated as nothing to search, and an empty list is returned without
                // further device calls.
                var timeRange = await GetSearchTimeRangeAsync(new TimeRange(startTime, endTime), ct);
                if (timeRange == null)
                {
                    s_logger.Debug?.Trace("No video available on device.");
                    return new List<Sequence>();
                }

                var scope = await GetScopeAsync(m_videoSourceIdentity, ct);
                var boundaries = await GetBoundariesAsync(timeRange, scope, ct);
                // timeRange.End, the narrowed end rather than the caller's endTime, is passed as
                // the time used to complete incomplete sequences.
                return ConvertBoundariesToSequence(boundaries, timeRange.End, ct);
            }
            catch (Protocol.Common.Exception.InvalidResponseException ex)
            {
                // Malformed device replies surface as ProtocolException, with the original
                // exception kept as the inner cause.
                throw new ProtocolException("Invalid response from the device while getting sequences.", ex);
            }
            catch (Exception exception) when (!(exception is ProtocolException)
                                           && !(exception is DriverException)
                                           && !(exception is NetworkException)
                                           && !(exception is OperationCanceledException))
            {
                // Protocol, driver and network exceptions and cancellations pass through
                // unchanged. Anything else is logged and rewrapped as a communication-problem
                // NetworkException.
                s_logger.Warning?.Trace(exception, "Unknown error while getting sequences.");
                throw new NetworkException(Protocol.Common.Exception.NetworkStatusCode.CommunicationProblem, "Unknown error while getting sequences.", exception);
            }
        }

        private static List<Sequence> ConvertToFeatureSequences(IEnumerable<OnvifSequence> onvifSequences)
        {
            // Each sequence keeps the ONVIF start and end times and gets a file name generated
            // from the whole ONVIF sequence.
            return onvifSequences.Select(onvifSequence => new Sequence(onvifSequence.StartTime, onvifSequence.EndTime, SequenceFileNameGenerator.Generate(onvifSequence))).ToList();
        }

        private IReadOnlyCollection<Sequence> ConvertBoundariesToSequence(List<SequenceBoundary> boundaries, DateTime timeToEndIncompleteSequences, CancellationToken ct)
        {
            // Cancellation is checked both before and after the conversion, so a cancelled call
            // returns an empty list rather than partial results.
            if (ct.IsCancellationRequested)
            {
                return new List<Sequence>();
            }

            var onvifSequences = m_boundariesConverter.ConvertBoundariesAndCompleteSequences(boundaries, timeToEndIncompleteSequences);

            if (ct.IsCancellationRequested)
            {
                return new List<Sequence>();
            }

            return ConvertToFeatureSequences(onvifSequences);
        }

        private async Task<Protocol.Onvif.ServiceReference.Search.SearchScope> GetScopeAsync(VideoSourceIdentity videoSourceIdentity, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                // On cancellation an empty scope is returned without reading profiles. The
                // boundary step then sees the same token and returns nothing.
                return new Protocol.Onvif.ServiceReference.Search.SearchScope();
            }

            // The token is not passed to the finder, so a cancellation during profile lookup is
            // only noticed by the next step.
            var sourceReferences = await m_sourceReferenceFinder.FindAsync(videoSourceIdentity);
            return ScopeBuilder.Build(sourceReferences);
        }

        private async Task<TimeRange> GetSearchTimeRangeAsync(TimeRange targetTimeRange, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                // Returning the unchanged target rather than null on cancellation keeps
                // InquireAsync off its no-video branch. Later steps then produce the empty result.
                return targetTimeRange;
            }

            var overlappingTimeRange = await m_timeRangeFinder.GetRealTimeRangeAsync(targetTimeRange);
            return overlappingTimeRange;
        }

        private async Task<List<SequenceBoundary>> GetBoundariesAsync(TimeRange timeRange, Protocol.Onvif.ServiceReference.Search.SearchScope scope, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return new List<SequenceBoundary>();
            }

            var boundaries = await m_boundaryQuerier.GetSequenceBoundariesAsync(timeRange, scope, ct);
            return boundaries;
        }
    }
}
