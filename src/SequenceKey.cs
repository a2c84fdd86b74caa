/*
 * Identifies a sequence by its recording and track tokens and serves as the dictionary key for
 * open sequences in the converter. Two keys are equal when both of their tokens compare equal.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using Protocol.Onvif;

    public class SequenceKey : IEquatable<SequenceKey>
    {
        public SequenceKey(RecordingToken recordingToken, TrackToken trackToken)
        {
            RecordingToken = recordingToken;
            TrackToken = trackToken;
        }

        public RecordingToken RecordingToken { get; }

        public TrackToken TrackToken { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any object that is not a SequenceKey, including null, compares unequal.
            return obj is SequenceKey other && Equals(other);
        }

        public bool Equals(SequenceKey other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality depends on the token types' own Equals implementations.
            return
                RecordingToken.Equals(other.RecordingToken) &&
                TrackToken.Equals(other.TrackToken);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (RecordingToken?.GetHashCode() ?? 0) * 397 ^ (RecordingToken?.GetHashCode() ?? 0);
            }
        }
    }
}
