using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// To query list of object that represents time intervals.
    /// </summary>
    internal interface ISequenceBoundaryQuerier
    {
        /// <summary>
        /// Gets the boundaries of sequences, potentially gaps.
        /// </summary>
        /// <param name="timeRangeToSeek">Time interval to search.</param>
        /// <param name="scope">ONVIF Search scope.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>List of SequenceBoundary representing boundaries/gaps between continuous recordings.</returns>
        Task<List<SequenceBoundary>> GetSequenceBoundariesAsync(TimeRange timeRangeToSeek, SearchScope scope, CancellationToken ct);
    }
}
