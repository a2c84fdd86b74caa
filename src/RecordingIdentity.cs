/*
 * Identifies one recording on a device by its parent DeviceIdentity and its recording token.
 * Besides Equals(Identity), it has a typed Equals(RecordingIdentity) and == / != operators.
 * Equals(object) reaches the typed overload only when the runtime types match exactly. Every path
 * compares the same two parts.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class RecordingIdentity : Identity, IEquatable<Identity>, IEquatable<RecordingIdentity>
    {
        public RecordingIdentity(DeviceIdentity parent, RecordingToken recordingToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(recordingToken, nameof(recordingToken));

            Parent = parent;
            RecordingToken = recordingToken;
        }

        public DeviceIdentity Parent { get; }

        public RecordingToken RecordingToken { get; }

        public static bool operator ==(RecordingIdentity left, RecordingIdentity right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null. Otherwise it calls left.Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(RecordingIdentity left, RecordingIdentity right)
        {
            return !Equals(left, right);
        }

        public bool Equals(Identity other)
        {
            return other is RecordingIdentity identity && RecordingToken.Equals(identity.RecordingToken) && Parent.Equals(identity.Parent);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires exactly the same runtime type; the cast then selects the
            // Equals(RecordingIdentity) overload.
            return obj.GetType() == GetType() && Equals((RecordingIdentity)obj);
        }

        public bool Equals(RecordingIdentity other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // These two-argument calls are the static object.Equals, which treats two nulls as
            // equal before calling the instance Equals.
            return Equals(Parent, other.Parent) && Equals(RecordingToken, other.RecordingToken);
        }

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override int GetHashCode()
        {
            // Multiplies the parent hash by 397 and XORs in the token hash, with no 5161 seed; a
            // null part would count as 0.
            return ((Parent != null ? Parent.GetHashCode() : 0) * 397) ^ (RecordingToken != null ? RecordingToken.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return $"Recording identity (Token={RecordingToken} Parent={Parent})";
        }
    }
}
