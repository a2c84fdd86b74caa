using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Resolves a video source identity to the recording source references that match it, and may
    /// return several.
    /// </summary>
    internal interface ISourceReferenceFinder
    {
        /// <summary>
        /// Finds the matching <see cref="SourceReference"/> from the specified <see cref="VideoSourceIdentity"/>.
        /// </summary>
        /// <param name="videoSourceIdentity">The video source identity.</param>
        Task<IReadOnlyCollection<SourceReference>> FindAsync(VideoSourceIdentity videoSourceIdentity);
    }
}
