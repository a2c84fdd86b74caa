/*
 * Turns a stream of start and end boundaries into complete sequences, pairing them by recording
 * and track key. Boundaries go through Convert in list order. A start opens a SequenceBuilder in
 * m_ongoingSequences. An end closes the matching builder and, if it can be built, moves the result
 * to m_completedSequences. CompleteOngoingSequences closes whatever is still open at a given time,
 * and DequeueConvertedSequences hands out and empties the completed list. Open builders persist
 * between calls, so a start seen in one batch can be closed by an end in a later one.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using System.Collections.Generic;
    using Logging;

    internal class BoundariesToSequencesConverter
    {
        private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(BoundariesToSequencesConverter));

        /// <summary>
        /// Holds at most one open builder per key; an entry is removed as soon as its sequence is
        /// closed, whether it was built or dropped.
        /// </summary>
        private readonly Dictionary<SequenceKey, SequenceBuilder> m_ongoingSequences = new Dictionary<SequenceKey, SequenceBuilder>();

        /// <summary>
        /// Built sequences wait here until DequeueConvertedSequences takes them.
        /// </summary>
        private readonly List<OnvifSequence> m_completedSequences = new List<OnvifSequence>();

        /// <summary>
        /// Runs the whole cycle in one call and also returns anything completed earlier but not yet
        /// dequeued. Example for one key: a start at 10:00, an end at 10:20 and a start at 10:30,
        /// with 11:00 as the end time, yield the sequences 10:00 to 10:20 and 10:30 to 11:00.
        /// </summary>
        public IEnumerable<OnvifSequence> ConvertBoundariesAndCompleteSequences(List<SequenceBoundary> boundariesToConvert, DateTime timeToEndOngoingSequences)
        {
            s_logger.Verbose?.Trace("Converting boundaries into sequences.");

            AddBoundariesToConvert(boundariesToConvert);
            CompleteOngoingSequences(timeToEndOngoingSequences);

            return DequeueConvertedSequences();
        }

        public IEnumerable<OnvifSequence> DequeueConvertedSequences()
        {
            // Copying before clearing means each completed sequence is handed out exactly once,
            // and the returned list is unaffected by later conversions.
            var convertedSequences = new List<OnvifSequence>(m_completedSequences);

            m_completedSequences.Clear();

            return convertedSequences;
        }

        public void AddBoundariesToConvert(List<SequenceBoundary> sequenceBoundaries)
        {
            foreach (var sequenceBoundary in sequenceBoundaries)
            {
                Convert(sequenceBoundary);
            }
        }

        public void CompleteOngoingSequences(DateTime timeToEndOngoingSequences)
        {
            // End boundaries are gathered first because CloseSequence removes entries from
            // m_ongoingSequences, and removing entries while enumerating the dictionary would
            // throw InvalidOperationException.
            var sequenceBoundaries = new List<SequenceBoundary>();

            foreach (var ongoingSequence in m_ongoingSequences)
            {
                sequenceBoundaries.Add(new SequenceBoundary(ongoingSequence.Key, timeToEndOngoingSequences, false));
            }

            foreach (var sequenceBoundary in sequenceBoundaries)
            {
                CloseSequence(sequenceBoundary);
            }

            if (m_ongoingSequences.Count != 0)
            {
                s_logger.Warning?.Trace($"Some sequences could not be completed. Clearing map of ongoing sequences.");

                m_ongoingSequences.Clear();
            }
        }

        private void Convert(SequenceBoundary sequenceBoundary)
        {
            if (sequenceBoundary.IsStartSequence)
            {
                OpenSequence(sequenceBoundary);
            }
            else
            {
                CloseSequence(sequenceBoundary);
            }
        }

        private void OpenSequence(SequenceBoundary sequenceBoundary)
        {
            // A second start for a key that is already open is only logged; the earlier start time
            // is kept and the new one is discarded.
            if (m_ongoingSequences.ContainsKey(sequenceBoundary.SequenceKey))
            {
                var ongoingSequence = m_ongoingSequences[sequenceBoundary.SequenceKey];

                s_logger.Warning?.Trace(
                    $"Received a Start={sequenceBoundary.Time} sequence but already had an ongoing sequence: RecordingToken={ongoingSequence.RecordingToken}, TrackToken={ongoingSequence.TrackToken}, StartTime={ongoingSequence.StartTime}.");
            }
            else
            {
                var sequenceKey = sequenceBoundary.SequenceKey;
                var sequenceBuilder = new SequenceBuilder(sequenceKey.RecordingToken, sequenceKey.TrackToken);

                sequenceBuilder.WithStartTime(sequenceBoundary.Time);

                m_ongoingSequences[sequenceKey] = sequenceBuilder;

                s_logger.Verbose?.Trace($"Opening new sequence with RecordingToken={sequenceKey.RecordingToken}, TrackToken={sequenceKey.TrackToken} and start time={sequenceBoundary.Time}.");
            }
        }

        private void CloseSequence(SequenceBoundary sequenceBoundary)
        {
            if (m_ongoingSequences.ContainsKey(sequenceBoundary.SequenceKey))
            {
                var sequenceBuilder = m_ongoingSequences[sequenceBoundary.SequenceKey];

                sequenceBuilder.WithEndTime(sequenceBoundary.Time);

                // A builder that is not ready is dropped with a warning but is still removed
                // below, so its key can be opened again.
                if (sequenceBuilder.IsReadyToBeBuilt())
                {
                    m_completedSequences.Add(sequenceBuilder.Build());

                    s_logger.Verbose?.Trace($"Closing sequence with RecordingToken: {sequenceBuilder.RecordingToken}, TrackToken: {sequenceBuilder.TrackToken}, start time: {sequenceBuilder.StartTime}, end time: {sequenceBuilder.EndTime}.");
                }
                else
                {
                    s_logger.Warning?.Trace($"Received an end sequence but resulting sequence is invalid. Dropping sequence: RecordingToken={sequenceBuilder.RecordingToken}, TrackToken={sequenceBuilder.TrackToken}, StartTime={sequenceBuilder.StartTime}, EndTime={sequenceBuilder.EndTime}.");
                }

                m_ongoingSequences.Remove(sequenceBoundary.SequenceKey);
            }
            else
            {
                // An end with no open start produces no sequence and changes no state.
                var sequenceKey = sequenceBoundary.SequenceKey;
                s_logger.Warning?.Trace($"Received an end sequence boundary for which no start sequence was found: RecordingToken={sequenceKey.RecordingToken}, TrackToken={sequenceKey.TrackToken}, UTC time={sequenceBoundary.Time}.");
            }
        }
    }
}
