// Stand-in for the maker's SDK (see README.md): the typed tokens that name ONVIF entities.
using System;

namespace Lantedor.DeviceIntegration.Protocol.Onvif
{
    /// <summary>
    /// A token naming an entity of a device. Two tokens are equal when they are of the same type
    /// and hold the same text.
    /// </summary>
    public abstract class ReferenceToken : IEquatable<ReferenceToken>
    {
        /// <summary>
        /// Takes the token text, which must not be null.
        /// </summary>
        protected ReferenceToken(string token)
        {
            Guard.ArgumentNotNull(token, nameof(token));

            Token = token;
        }

        /// <summary>
        /// The token text.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// True when both tokens are of the same type and hold the same text.
        /// </summary>
        public bool Equals(ReferenceToken other)
        {
            return other != null && other.GetType() == GetType() && other.Token == Token;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReferenceToken);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GetType(), Token);
        }

        public override string ToString()
        {
            return Token;
        }
    }

    /// <summary>
    /// A token naming an audio decoder configuration.
    /// </summary>
    public sealed class AudioDecoderConfigurationToken : ReferenceToken
    {
        public AudioDecoderConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming an audio encoder configuration.
    /// </summary>
    public sealed class AudioEncoderConfigurationToken : ReferenceToken
    {
        public AudioEncoderConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming an audio output configuration.
    /// </summary>
    public sealed class AudioOutputConfigurationToken : ReferenceToken
    {
        public AudioOutputConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming an audio output.
    /// </summary>
    public sealed class AudioOutputToken : ReferenceToken
    {
        public AudioOutputToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming an audio source configuration.
    /// </summary>
    public sealed class AudioSourceConfigurationToken : ReferenceToken
    {
        public AudioSourceConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming an audio source.
    /// </summary>
    public sealed class AudioSourceToken : ReferenceToken
    {
        public AudioSourceToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a digital input.
    /// </summary>
    public sealed class DigitalInputToken : ReferenceToken
    {
        public DigitalInputToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a media profile.
    /// </summary>
    public sealed class MediaProfileToken : ReferenceToken
    {
        public MediaProfileToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a metadata configuration.
    /// </summary>
    public sealed class MetadataConfigurationToken : ReferenceToken
    {
        public MetadataConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a PTZ configuration.
    /// </summary>
    public sealed class PtzConfigurationToken : ReferenceToken
    {
        public PtzConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a PTZ node.
    /// </summary>
    public sealed class PtzNodeToken : ReferenceToken
    {
        public PtzNodeToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a recording.
    /// </summary>
    public sealed class RecordingToken : ReferenceToken
    {
        public RecordingToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a relay output.
    /// </summary>
    public sealed class RelayOutputToken : ReferenceToken
    {
        public RelayOutputToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a search.
    /// </summary>
    public sealed class SearchToken : ReferenceToken
    {
        public SearchToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a recording track.
    /// </summary>
    public sealed class TrackToken : ReferenceToken
    {
        public TrackToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a video analytics configuration.
    /// </summary>
    public sealed class VideoAnalyticsConfigurationToken : ReferenceToken
    {
        public VideoAnalyticsConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a video source configuration.
    /// </summary>
    public sealed class VideoSourceConfigurationToken : ReferenceToken
    {
        public VideoSourceConfigurationToken(string token)
            : base(token)
        {
        }
    }

    /// <summary>
    /// A token naming a video source.
    /// </summary>
    public sealed class VideoSourceToken : ReferenceToken
    {
        public VideoSourceToken(string token)
            : base(token)
        {
        }
    }
}
