/*
 * Identifies a video source on a device by its parent device identity, source token, source
 * configuration token and an optional analytics configuration token, with value equality over all
 * four. Equals(object) forwards to Equals(Identity), and GetHashCode combines the same four
 * fields, so equal identities produce equal hashes and can serve as dictionary keys.
 */
using System;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Identity of a video source on an Onvif device.
    /// </summary>
    /// <remarks>There can be more than one identity for the same video source when the video source has more than
    /// one video analytics configuration.</remarks>
    public sealed class VideoSourceIdentity : Identity, IEquatable<Identity>
    {
        public VideoSourceIdentity(DeviceIdentity parent,
                                   VideoSourceToken videoSourceToken,
                                   VideoSourceConfigurationToken videoSourceConfigurationToken,
                                   VideoAnalyticsConfigurationToken videoAnalyticsConfigurationToken)
        {
            Guard.ArgumentNotNull(parent, "parent");
            Guard.ArgumentNotNull(videoSourceToken, "videoSourceToken");
            // The analytics token is not guarded. Null is allowed and is handled by NullableEquals
            // and by the null-conditional in GetHashCode.
            Guard.ArgumentNotNull(videoSourceConfigurationToken, "videoSourceConfigurationToken");

            Parent = parent;
            VideoSourceToken = videoSourceToken;
            VideoSourceConfigurationToken = videoSourceConfigurationToken;
            VideoAnalyticsConfigurationToken = videoAnalyticsConfigurationToken;
        }

        public DeviceIdentity Parent { get; }

        public VideoSourceToken VideoSourceToken { get; }

        public VideoSourceConfigurationToken VideoSourceConfigurationToken { get; }

        public VideoAnalyticsConfigurationToken VideoAnalyticsConfigurationToken { get; }

        public bool Equals(Identity other)
        {
            var that = other as VideoSourceIdentity;
            // Any Identity that is not a VideoSourceIdentity, including a ViewIdentity whose
            // parent is this source, compares unequal.
            return that != null
                   && VideoSourceToken.Equals(that.VideoSourceToken)
                   && Parent.Equals(that.Parent)
                   && VideoSourceConfigurationToken.Equals(that.VideoSourceConfigurationToken)
                   && NullableEquals(VideoAnalyticsConfigurationToken, that.VideoAnalyticsConfigurationToken);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The cast makes objects that are not an Identity fail here and passes any Identity to
            // the typed Equals, which does the exact type check.
            var that = obj as Identity;
            return that != null && Equals(that);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication by 397 wrap around on overflow instead of
            // throwing when overflow checking is enabled.
            unchecked
            {
                // ReSharper disable NonReadonlyMemberInGetHashCode
                int hashCode = (13 * 397) ^ VideoSourceToken.GetHashCode();
                hashCode = (hashCode * 397) ^ Parent.GetHashCode();
                hashCode = (hashCode * 397) ^ VideoSourceConfigurationToken.GetHashCode();
                // A null analytics token contributes 0, consistent with NullableEquals treating
                // two nulls as equal.
                hashCode = (hashCode * 397) ^ (VideoAnalyticsConfigurationToken?.GetHashCode() ?? 0);
                return hashCode;
                // ReSharper restore NonReadonlyMemberInGetHashCode
            }
        }

        public override string ToString()
        {
            // Only the source token and parent appear, so identities that differ only in
            // configuration or analytics tokens print the same text.
            return string.Format("Video source (Token={0} Parent={1})",
                VideoSourceToken, Parent);
        }

        private static bool NullableEquals(object a, object b)
        {
            // A null equals only another null; otherwise the left value's Equals decides.
            if (a == null) { return b == null; }
            return a.Equals(b);
        }
    }
}
