/*
 * Converts a batch of search results into boundaries, keeping input order and dropping anything
 * that cannot be converted, so one bad result never aborts the batch.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System.Collections.Generic;
    using System.Linq;
    using Lantedor.DeviceIntegration.Logging;
    using Protocol.Onvif.Rules;
    using Protocol.Onvif.ServiceReference.Search;

    internal static class FindEventResultsToBoundariesExtension
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(FindEventResultsToBoundariesExtension));

        public static List<SequenceBoundary> ConvertToSequenceBoundaries(this List<FindEventResult> findEventResults)
        {
            var sequenceBoundaries = new List<SequenceBoundary>();

            // A null list and null entries are both filtered out, so a null input returns an empty
            // list rather than null.
            var usableFindEventResults = findEventResults
                ?.Where(findEvent => findEvent != null)
                .ToList()
                ?? new List<FindEventResult>();

            if (usableFindEventResults.Count == 0)
            {
                return sequenceBoundaries;
            }

            foreach (var findEventResult in usableFindEventResults)
            {
                try
                {
                    s_logger?.Verbose?.Trace("Trying to convert an event to a sequence boundary.", findEventResult);

                    var sequenceBoundary = findEventResult.ConvertToSequenceBoundary();

                    s_logger?.Verbose?.Trace($"Found boundary: RecordingToken={sequenceBoundary.SequenceKey.RecordingToken}, TrackToken={sequenceBoundary.SequenceKey.TrackToken}, Time={sequenceBoundary.Time}, IsStartSequence={sequenceBoundary.IsStartSequence}");

                    sequenceBoundaries.Add(sequenceBoundary);
                }
                catch (System.ArgumentException e)
                {
                    s_logger?.Verbose?.Trace($"FindEventResult is not a valid Recording boundary event. Skipping.", e.Message);
                }
                catch (System.Exception e)
                {
                    s_logger?.Warning?.Trace(e, "Unexpected error when converting FindEventResult. Skipping.");
                }
            }

            return sequenceBoundaries;
        }
    }
}
