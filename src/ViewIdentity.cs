/*
 * Identifies one numbered view of a video source, with value equality over the view number and the
 * parent VideoSourceIdentity.
 */
using System;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Identity of a view from an Onvif device.
    /// </summary>
    internal class ViewIdentity : Identity, IEquatable<Identity>
    {
        public ViewIdentity(VideoSourceIdentity parent, ZeroBasedIndex viewNumber)
        {
            Guard.ArgumentNotNull(parent, "parent");
            Guard.ArgumentNotNull(viewNumber, "viewNumber");

            Parent = parent;
            ViewNumber = viewNumber;
        }

        public VideoSourceIdentity Parent { get; }

        public ZeroBasedIndex ViewNumber { get; }

        public bool Equals(Identity other)
        {
            var that = other as ViewIdentity;
            // Parent comparison uses VideoSourceIdentity.Equals, so views of sources that differ
            // only in their analytics token are distinct.
            return that != null
                   && ViewNumber.Equals(that.ViewNumber)
                   && Parent.Equals(that.Parent);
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
            var that = obj as Identity;
            return that != null && Equals(that);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same 13 and 397 scheme as VideoSourceIdentity, wrapping on overflow,
                // and the parent's hash already includes all of its tokens.
                int hashCode = (13 * 397) ^ ViewNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ Parent.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The parent is formatted through VideoSourceIdentity.ToString, so the text nests the
            // source token and its device parent.
            return string.Format("View (Number={0} Parent={1})", ViewNumber, Parent);
        }
    }
}
