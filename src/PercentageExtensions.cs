using Lantedor.DeviceIntegration.Drivers.Common;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Extensions
{
    /// <summary>
    /// Conversions of <see cref="Percentage"/>.
    /// </summary>
    internal static class PercentageExtensions
    {
        /// <summary>
        /// Converts a percentage to the matching value from 0 to 1, for example 50% gives 0.5.
        /// </summary>
        /// <param name="percentage">The percentage to convert.</param>
        /// <returns>The normalized value.</returns>
        public static NormalizedValue Normalized(this Percentage percentage)
        {
            return new NormalizedValue(percentage.Value / 100f);
        }
    }
}
