/*
 * Identifies one audio output of a device by combining its parent DeviceIdentity with four tokens:
 * the output, the output configuration, the decoder configuration and the media profile. The
 * constructor rejects null for every part, so the equality and hash members can dereference each
 * property directly. Two instances are equal only when all five parts match, and the hash folds in
 * the same five parts.
 */
using System;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class AudioOutputIdentity : Identity, IEquatable<Identity>
    {
        public AudioOutputIdentity(DeviceIdentity parent, AudioOutputToken audioOutputToken, AudioOutputConfigurationToken audioOutputConfigurationToken, AudioDecoderConfigurationToken audioDecoderConfigurationToken, MediaProfileToken mediaProfileToken)
        {
            Guard.ArgumentNotNull(parent, nameof(parent));
            Guard.ArgumentNotNull(audioOutputToken, nameof(audioOutputToken));
            Guard.ArgumentNotNull(audioOutputConfigurationToken, nameof(audioOutputConfigurationToken));
            Guard.ArgumentNotNull(audioDecoderConfigurationToken, nameof(audioDecoderConfigurationToken));
            Guard.ArgumentNotNull(mediaProfileToken, nameof(mediaProfileToken));

            Parent = parent;
            AudioOutputToken = audioOutputToken;
            AudioOutputConfigurationToken = audioOutputConfigurationToken;
            AudioDecoderConfigurationToken = audioDecoderConfigurationToken;
            MediaProfileToken = mediaProfileToken;
        }

        public DeviceIdentity Parent { get; }

        public AudioOutputToken AudioOutputToken { get; }

        public AudioOutputConfigurationToken AudioOutputConfigurationToken { get; }

        public AudioDecoderConfigurationToken AudioDecoderConfigurationToken { get; }

        public MediaProfileToken MediaProfileToken { get; }

        public bool Equals(Identity other)
        {
            // Compares the output token first, then the parent device by its MAC address, then the
            // three remaining tokens. The && chain stops at the first mismatch.
            return other is AudioOutputIdentity identity && AudioOutputToken.Equals(identity.AudioOutputToken) && Parent.Equals(identity.Parent) && AudioOutputConfigurationToken.Equals(identity.AudioOutputConfigurationToken) && AudioDecoderConfigurationToken.Equals(identity.AudioDecoderConfigurationToken) && MediaProfileToken.Equals(identity.MediaProfileToken);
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
            // Starting from 13 * 397 = 5161, each step XORs in one part's hash and multiplies by
            // 397. For example, an output-token hash of 1 and a parent hash of 2 give (5161 ^ 1) *
            // 397 ^ 2 = 2048522 after the first two parts.
            return (((((((unchecked(13 * 397) ^ AudioOutputToken.GetHashCode()) * 397) ^ Parent.GetHashCode()) * 397) ^ AudioOutputConfigurationToken.GetHashCode()) * 397 ^ AudioDecoderConfigurationToken.GetHashCode()) * 397) ^ MediaProfileToken.GetHashCode();
        }

        public override string ToString()
        {
            // Only the output token and the parent are printed, so two outputs that differ only in
            // their configuration or profile tokens print the same text.
            return $"Audio output (Token={AudioOutputToken} Parent={Parent})";
        }
    }
}
