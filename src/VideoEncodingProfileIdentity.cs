/*
 * Identifies a video encoding profile by a media profile token under a parent ViewIdentity, both
 * required to be non-null at construction. Equality needs the same token and a parent that is
 * equal by the parent's own Equals, and the hash mixes the same two parts.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class VideoEncodingProfileIdentity : Identity, IEquatable<Identity>
    {
        public VideoEncodingProfileIdentity(ViewIdentity parent, MediaProfileToken mediaProfileToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(mediaProfileToken, nameof(mediaProfileToken));

            Parent = parent;
            MediaProfileToken = mediaProfileToken;
        }

        public ViewIdentity Parent { get; }

        public MediaProfileToken MediaProfileToken { get; }

        public bool Equals(Identity other)
        {
            return other is VideoEncodingProfileIdentity identity && MediaProfileToken.Equals(identity.MediaProfileToken) && Parent.Equals(identity.Parent);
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

            // Reached only for non-null objects other than this instance.
            return obj is Identity other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Parses as ((5161 ^ profileHash) * 397) ^ parentHash; with both hashes 0, the result
            // is 5161 * 397 = 2048917.
            return (unchecked(13 * 397) ^ MediaProfileToken.GetHashCode()) * 397 ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            return $"Video encoding profile (Token={MediaProfileToken} Parent={Parent})";
        }
    }
}
