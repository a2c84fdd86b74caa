using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Provides methods to compute the real time range between the available time range on device and the target time range.
    /// </summary>
    public interface ITimeRangeFinder
    {
        /// <summary>
        /// Computes the available real time range that could be used from a targeted time range.
        /// </summary>
        /// <param name="targetTimeRange">The time range to compute the real time range from.</param>
        /// <returns><see cref="TimeRange"/> representing the available range (possibly the whole <paramref name="targetTimeRange"/>) and NULL in case there is no time range available.</returns>
        Task<TimeRange> GetRealTimeRangeAsync(TimeRange targetTimeRange);
    }
}
