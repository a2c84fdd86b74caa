/*
 * Immutable record of one finished recording sequence, as built by the boundary converter: the
 * recording and track it belongs to and its start and end times, stored without any validation.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using Lantedor.DeviceIntegration.Protocol.Onvif;

    public sealed class OnvifSequence
    {
        public OnvifSequence(
            RecordingToken recordingToken,
            TrackToken trackToken,
            DateTime sequenceStart,
            DateTime sequenceEnd)
        {
            RecordingToken = recordingToken;
            TrackToken = trackToken;
            StartTime = sequenceStart;
            EndTime = sequenceEnd;
        }

        public RecordingToken RecordingToken { get; }

        public TrackToken TrackToken { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }
}
