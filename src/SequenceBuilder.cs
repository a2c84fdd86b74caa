/*
 * Accumulates the start and end of one recording track's sequence and produces an OnvifSequence
 * once both are set and in order.
 */
using System;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    public class SequenceBuilder
    {
        public SequenceBuilder(RecordingToken recordingToken,
                               TrackToken trackToken)
        {
            RecordingToken = recordingToken;
            TrackToken = trackToken;
        }

        public RecordingToken RecordingToken { get; }

        public TrackToken TrackToken { get; }

        /// <summary>
        /// Separate flags are needed because an unset DateTime holds its default value, which
        /// cannot be told apart from a real time set to that value.
        /// </summary>
        public bool StartTimeIsSet { get; private set; }

        public DateTime StartTime { get; private set; }

        public bool EndTimeIsSet { get; private set; }

        public DateTime EndTime { get; private set; }

        public OnvifSequence Build()
        {
            if (!IsReadyToBeBuilt())
            {
                // Thrown when either time is missing or the start is later than the end, for
                // example start 10:05 and end 10:00.
                throw new InvalidOperationException($"Sequence not ready to be build. Start time={StartTime}, End time={EndTime}.");
            }

            return new OnvifSequence(RecordingToken, TrackToken, StartTime, EndTime);
        }

        /// <summary>
        /// May be called repeatedly; the last value wins.
        /// </summary>
        public void WithStartTime(DateTime startTime)
        {
            StartTime = startTime;
            StartTimeIsSet = true;
        }

        public void WithEndTime(DateTime endTime)
        {
            EndTime = endTime;
            EndTimeIsSet = true;
        }

        public bool IsReadyToBeBuilt()
        {
            return HaveTimesBeenSet()
                && AreTimesValid();
        }

        private bool HaveTimesBeenSet()
        {
            return StartTimeIsSet
                && EndTimeIsSet;
        }

        private bool AreTimesValid()
        {
            // Equal times pass, so a zero-length sequence can be built.
            return StartTime <= EndTime;
        }
    }
}
