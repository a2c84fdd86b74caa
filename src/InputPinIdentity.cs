/*
 * Identifies one digital input of a device by its parent DeviceIdentity and its input token, both
 * required to be non-null by the constructor. Two instances are equal when the token and the
 * parent device match, and the hash mixes those two parts in the same order.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class InputPinIdentity : Identity, IEquatable<Identity>
    {
        public InputPinIdentity(DeviceIdentity parent, DigitalInputToken digitalInputToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(digitalInputToken, nameof(digitalInputToken));

            Parent = parent;
            DigitalInputToken = digitalInputToken;
        }

        public DeviceIdentity Parent { get; }

        public DigitalInputToken DigitalInputToken { get; }

        public bool Equals(Identity other)
        {
            return other is InputPinIdentity identity && DigitalInputToken.Equals(identity.DigitalInputToken) && Parent.Equals(identity.Parent);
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

            // Any Identity that is not an InputPinIdentity, such as a DeviceIdentity, yields false
            // from the typed overload.
            return obj is Identity other && Equals(other);
        }

        public override int GetHashCode()
        {
            // With both part hashes 0, this gives (5161 ^ 0) * 397 ^ 0 = 2048917.
            return ((unchecked(13 * 397) ^ DigitalInputToken.GetHashCode()) * 397) ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            return $"Input pin (Token={DigitalInputToken} Parent={Parent})";
        }
    }
}
