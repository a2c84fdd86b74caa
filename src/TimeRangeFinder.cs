using System;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Provides methods to compute the real time range between the available time range on device and the target time range.
    /// </summary>
    public class TimeRangeFinder : ITimeRangeFinder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRangeFinder"/> class.
        /// </summary>
        /// <param name="clientFactory">The ONVIF client factory.</param>
        public TimeRangeFinder(IOnvifClientFactory clientFactory)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));

            m_clientFactory = clientFactory;
        }

        /// <summary>
        /// Returns null when the device reports no recording, reports an unusable summary, or
        /// shares no whole second with the target. Failures talking to the device are logged and
        /// rethrown, never turned into null.
        /// </summary>
        public async Task<TimeRange> GetRealTimeRangeAsync(TimeRange targetTimeRange)
        {
            TimeRange realTimeRange = null;

            var availableTimeRangeOnDevice = await GetAvailableTimeRangeOnDeviceAsync();

            if (availableTimeRangeOnDevice != null)
            {
                // Both ranges are compared in UTC, so a target given in local time lines up with
                // the device summary, which BuildTimeRange also converts to UTC.
                var utcTargetTimeRange = new TimeRange(targetTimeRange.Start.ToUniversalTime(), targetTimeRange.End.ToUniversalTime());

                realTimeRange = ComputeRealTimeRange(utcTargetTimeRange, availableTimeRangeOnDevice);
            }


            return realTimeRange;
        }

        /// <summary>
        /// Gets the available time range on device.
        /// </summary>
        private async Task<TimeRange> GetAvailableTimeRangeOnDeviceAsync()
        {
            TimeRange timeRange = null;

            try
            {
                using (var searchClient = await m_clientFactory.CreateAsync<ISearchClient>())
                {
                    RecordingSummary recordingSummary = await searchClient.GetRecordingSummaryAsync();

                    // A missing summary or a count below one counts as no recording, because a
                    // lifted comparison against null is false.
                    if (!HasAnyRecording(recordingSummary))
                    {
                        s_logger.Debug?.Trace("No recording summary found.");
                        return null;
                    }

                    // Both bounds must be present and strictly ordered; an empty or inverted span
                    // is refused rather than passed on.
                    if (!IsRecordingSummaryValid(recordingSummary))
                    {
                        s_logger.Debug?.Trace($"Recording summary is not valid: DataFrom={recordingSummary?.DataFrom}, DataUntil={recordingSummary?.DataUntil}, NumberRecordings={recordingSummary?.NumberRecordings}.");
                        return null;
                    }

                    timeRange = BuildTimeRange(recordingSummary);

                    s_logger.Verbose?.Trace($"Device had the following time range: Start={timeRange.Start}, End={timeRange.End}.");
                }
            }
            catch (Exception ex)
            {
                s_logger.Info?.Trace(ex, "Could not get recording summary.");
                // Rethrown after logging so the caller can tell a communication failure from a
                // device with nothing recorded.
                throw;
            }

            return timeRange;
        }

        /// <summary>
        /// Checks if the recording summary has a valid time range.
        /// </summary>
        private bool IsRecordingSummaryValid(RecordingSummary recordingSummary)
        {
            DateTime? recordingSummaryTimeRangeStart = recordingSummary?.DataFrom;
            DateTime? recordingSummaryTimeRangeEnd = recordingSummary?.DataUntil;

            if (!recordingSummaryTimeRangeStart.HasValue || !recordingSummaryTimeRangeEnd.HasValue)
                return false;

            return recordingSummaryTimeRangeStart.GetValueOrDefault() < recordingSummaryTimeRangeEnd.GetValueOrDefault();
        }

        /// <summary>
        /// Checks if the recording summary has recordings.
        /// </summary>
        private bool HasAnyRecording(RecordingSummary recordingSummary)
        {
            return (recordingSummary?.NumberRecordings >= 1);
        }

        /// <summary>
        /// Builds a time range from the time range start and end of the recording summary.
        /// </summary>
        private TimeRange BuildTimeRange(RecordingSummary recordingSummary)
        {
            return new TimeRange(recordingSummary.DataFrom.ToUniversalTime(), recordingSummary.DataUntil.ToUniversalTime());
        }

        /// <summary>
        /// Computes the available time range of interest from the target and the available time range on device.
        /// </summary>
        /// <param name="targetTimeRange">The target time range.</param>
        /// <param name="availableTimeRange">The available time range on device.</param>
        /// <returns>The time range of interest.</returns>
        private TimeRange ComputeRealTimeRange(TimeRange targetTimeRange, TimeRange availableTimeRange)
        {
            // The intersection is the later of the two starts and the earlier of the two ends.
            // Example: target 10:00–12:00 and device 11:00–13:00 give 11:00–12:00.
            DateTime availableStart = (targetTimeRange.Start > availableTimeRange.Start) ? targetTimeRange.Start : availableTimeRange.Start;
            DateTime availableEnd = (targetTimeRange.End < availableTimeRange.End) ? targetTimeRange.End : availableTimeRange.End;

            // Produces time range of interest without milliseconds
            DateTime adjustedAvailableStart = availableStart.TrimMilliseconds();
            DateTime adjustedAvailableEnd = availableEnd.TrimMilliseconds();

            // Trimming can close a short overlap. Example: 10:00:00.200 to 10:00:00.900 trims to
            // 10:00:00 for both ends, so null is returned. Disjoint ranges end here too, since
            // start then is not before end.
            if (adjustedAvailableStart < adjustedAvailableEnd)
            {
                s_logger.Verbose?.Trace($"Available time range of interest: Start={adjustedAvailableStart}, End={adjustedAvailableEnd}.");
                return new TimeRange(adjustedAvailableStart, adjustedAvailableEnd);
            }

            return null;
        }

        // Injected dependencies
        private readonly IOnvifClientFactory m_clientFactory;

        // Private fields
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(TimeRangeFinder));
    }
}
