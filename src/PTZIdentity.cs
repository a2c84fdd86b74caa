using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Represents the identity of the PTZ feature.
    /// </summary>
    public sealed class PtzIdentity : Identity, IEquatable<Identity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzIdentity"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="ptzNodeToken">The PTZ node token.</param>
        /// <param name="ptzConfigurationToken">The PTZ configuration token.</param>
        /// <param name="mediaProfileToken">The media profile token.</param>
        public PtzIdentity(VideoSourceIdentity parent, PtzNodeToken ptzNodeToken, PtzConfigurationToken ptzConfigurationToken, MediaProfileToken mediaProfileToken)
        {
            // All four parts are required. Equality and hashing dereference each of them without
            // null checks.
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(ptzNodeToken, nameof(ptzNodeToken));
            Guard.ArgumentNotNull(ptzConfigurationToken, nameof(ptzConfigurationToken));
            Guard.ArgumentNotNull(mediaProfileToken, nameof(mediaProfileToken));

            Parent = parent;
            PtzNodeToken = ptzNodeToken;
            PtzConfigurationToken = ptzConfigurationToken;
            MediaProfileToken = mediaProfileToken;
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public VideoSourceIdentity Parent { get; }

        /// <summary>
        /// Gets the PTZ node token.
        /// </summary>
        public PtzNodeToken PtzNodeToken { get; }

        /// <summary>
        /// Gets the PTZ configuration token.
        /// </summary>
        public PtzConfigurationToken PtzConfigurationToken { get; }

        /// <summary>
        /// Gets the media profile token.
        /// </summary>
        public MediaProfileToken MediaProfileToken { get; }

        /// <inheritdoc/>
        public bool Equals(Identity other)
        {
            // A PTZ identity matches only when the node, configuration and media profile tokens
            // and the parent video source all match. The same node reached through different
            // profiles therefore yields distinct identities.
            return other is PtzIdentity identity && PtzNodeToken.Equals(identity.PtzNodeToken) && Parent.Equals(identity.Parent) && PtzConfigurationToken.Equals(identity.PtzConfigurationToken) && MediaProfileToken.Equals(identity.MediaProfileToken);
        }

        /// <inheritdoc/>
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

            // Any other Identity kind reaches the typed Equals and compares false.
            return obj is Identity other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Starting from 5161, each field hash is XORed in and the value is multiplied by 397
            // before the next field. This covers the same four fields Equals uses.
            return (((((unchecked(13 * 397) ^ PtzNodeToken.GetHashCode()) * 397) ^ Parent.GetHashCode()) * 397) ^ PtzConfigurationToken.GetHashCode()) * 397 ^ MediaProfileToken.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Only the node token and the parent are printed. Identities differing in
            // configuration or profile token produce the same text.
            return $"PTZ (Token={PtzNodeToken} Parent={Parent})";
        }
    }
}
