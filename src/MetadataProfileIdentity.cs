/*
 * Identifies a metadata stream by a media profile token and a metadata configuration token under a
 * parent VideoSourceIdentity, so it sits below a video source rather than directly under a device.
 * All three parts must be non-null, and all three decide both equality and the hash.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class MetadataProfileIdentity : Identity, IEquatable<Identity>
    {
        public MetadataProfileIdentity(VideoSourceIdentity parent, MediaProfileToken mediaProfileToken, MetadataConfigurationToken metadataConfigurationToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(mediaProfileToken, nameof(mediaProfileToken));
            Guard.ArgumentNotNull(metadataConfigurationToken, nameof(metadataConfigurationToken));

            Parent = parent;
            MediaProfileToken = mediaProfileToken;
            MetadataConfigurationToken = metadataConfigurationToken;
        }

        public VideoSourceIdentity Parent { get; }

        public MediaProfileToken MediaProfileToken { get; }

        public MetadataConfigurationToken MetadataConfigurationToken { get; }

        public bool Equals(Identity other)
        {
            // Checks the metadata configuration token, then the media profile token, then the
            // parent video source. The hash below folds the parts in this same order.
            return other is MetadataProfileIdentity identity && MetadataConfigurationToken.Equals(identity.MetadataConfigurationToken) && MediaProfileToken.Equals(identity.MediaProfileToken) && Parent.Equals(identity.Parent);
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

            return obj is Identity other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((((unchecked(13 * 397) ^ MetadataConfigurationToken.GetHashCode()) * 397) ^ MediaProfileToken.GetHashCode()) * 397) ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            // The printed Token is the media profile token, not the metadata configuration token,
            // so two entries that share a media profile print the same text.
            return $"Metadata profile (Token={MediaProfileToken} Parent={Parent})";
        }
    }
}
