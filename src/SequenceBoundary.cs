/*
 * Immutable start or end point of a sequence for one recording and track key; IsStartSequence set
 * to true opens a sequence, and false closes it.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;

    public class SequenceBoundary
    {
        public SequenceBoundary(SequenceKey sequenceKey, DateTime time, bool isStartSequence)
        {
            SequenceKey = sequenceKey;
            Time = time;
            IsStartSequence = isStartSequence;
        }

        public SequenceKey SequenceKey { get; }

        public DateTime Time { get; }

        public bool IsStartSequence { get; }
    }
}
