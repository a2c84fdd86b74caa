/*
 * Identifies one audio source of a device by its parent DeviceIdentity together with the source,
 * source configuration, encoder configuration and media profile tokens. Each part must be non-null
 * at construction. Equality and hashing both use all five parts, so two instances that agree on
 * the source token but differ in, say, the encoder configuration are distinct keys.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class AudioSourceIdentity : Identity, IEquatable<Identity>
    {
        public AudioSourceIdentity(DeviceIdentity parent, AudioSourceToken audioSourceToken, AudioSourceConfigurationToken audioSourceConfigurationToken, AudioEncoderConfigurationToken audioEncoderConfigurationToken, MediaProfileToken mediaProfileToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(audioSourceToken, nameof(audioSourceToken));
            Guard.ArgumentNotNull(audioSourceConfigurationToken, nameof(audioSourceConfigurationToken));
            Guard.ArgumentNotNull(audioEncoderConfigurationToken, nameof(audioEncoderConfigurationToken));
            Guard.ArgumentNotNull(mediaProfileToken, nameof(mediaProfileToken));

            Parent = parent;
            AudioSourceToken = audioSourceToken;
            AudioSourceConfigurationToken = audioSourceConfigurationToken;
            AudioEncoderConfigurationToken = audioEncoderConfigurationToken;
            MediaProfileToken = mediaProfileToken;
        }

        public DeviceIdentity Parent { get; }

        public AudioSourceToken AudioSourceToken { get; }

        public AudioSourceConfigurationToken AudioSourceConfigurationToken { get; }

        public AudioEncoderConfigurationToken AudioEncoderConfigurationToken { get; }

        public MediaProfileToken MediaProfileToken { get; }

        public bool Equals(Identity other)
        {
            // The pattern test rejects any Identity that is not an AudioSourceIdentity. After
            // that, the source token, parent device and three configuration or profile tokens must
            // all be equal.
            return other is AudioSourceIdentity identity && AudioSourceToken.Equals(identity.AudioSourceToken) && Parent.Equals(identity.Parent) && AudioSourceConfigurationToken.Equals(identity.AudioSourceConfigurationToken) && AudioEncoderConfigurationToken.Equals(identity.AudioEncoderConfigurationToken) && MediaProfileToken.Equals(identity.MediaProfileToken);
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

            // Null and same-reference objects were settled above. Any other object must be an
            // Identity to reach the typed comparison, so non-Identity objects yield false.
            return obj is Identity other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Follows the same fold as the audio output identity: seed 5161, then XOR each part's
            // hash and multiply by 397, in the order source token, parent, source configuration,
            // encoder configuration, media profile.
            return (((((((unchecked(13 * 397) ^ AudioSourceToken.GetHashCode()) * 397) ^ Parent.GetHashCode()) * 397) ^ AudioSourceConfigurationToken.GetHashCode()) * 397 ^ AudioEncoderConfigurationToken.GetHashCode()) * 397) ^ MediaProfileToken.GetHashCode();
        }

        public override string ToString()
        {
            // Prints only the source token and the parent, leaving out the configuration and
            // profile tokens.
            return $"Audio source (Token={AudioSourceToken} Parent={Parent})";
        }
    }
}
