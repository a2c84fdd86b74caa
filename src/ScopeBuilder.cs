/*
 * Builds ONVIF search scopes that restrict a search to recordings with a video track, optionally
 * limited to given source references, and copies existing scopes.
 */
using System.Collections.Generic;
using System.Linq;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal static class ScopeBuilder
    {
        /// <summary>
        /// XPath boolean expression that is true for recording information containing a Track whose
        /// TrackType is Video.
        /// </summary>
        private const string FilterForTrackTypeVideo = "boolean(//Track[TrackType = \"Video\"])";

        public static SearchScope Build(IEnumerable<SourceReference> mediaProfileTokens)
        {
            var searchScope = Build();
            // A null input leaves IncludedSources null; an empty input gives an empty array.
            searchScope.IncludedSources = mediaProfileTokens?.ToArray();
            return searchScope;
        }

        public static SearchScope Clone(SearchScope scopeToClone)
        {
            var sourceReferences = scopeToClone?.IncludedSources;
            // A null scope or null sources clone to an empty array, and the copy never shares the
            // original array.
            return Build(new List<SourceReference>(sourceReferences ?? Enumerable.Empty<SourceReference>()));
        }

        private static SearchScope Build()
        {
            return new SearchScope
            {
                RecordingInformationFilter = FilterForTrackTypeVideo
            };
        }
    }
}
