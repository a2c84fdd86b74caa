/*
 * Identifies one relay output of a device by its parent DeviceIdentity and its relay output token,
 * both checked for null at construction. Two instances are equal, and hash alike, when the token
 * and the parent's MAC address match.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class OutputPinIdentity : Identity, IEquatable<Identity>
    {
        public OutputPinIdentity(DeviceIdentity parent, RelayOutputToken relayOutputToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(relayOutputToken, nameof(relayOutputToken));

            Parent = parent;
            RelayOutputToken = relayOutputToken;
        }

        public DeviceIdentity Parent { get; }

        public RelayOutputToken RelayOutputToken { get; }

        public bool Equals(Identity other)
        {
            return other is OutputPinIdentity identity && RelayOutputToken.Equals(identity.RelayOutputToken) && Parent.Equals(identity.Parent);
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

            // Null and identical references were handled above. Other objects must be an Identity
            // to reach the typed comparison.
            return obj is Identity other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this reads as ((5161 ^ tokenHash) * 397) ^
            // parentHash, the same shape as the input pin hash.
            return (unchecked(13 * 397) ^ RelayOutputToken.GetHashCode()) * 397 ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            return $"Output pin (Token={RelayOutputToken} Parent={Parent})";
        }
    }
}
