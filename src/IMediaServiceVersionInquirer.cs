using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Feature that is capable of inquiring the version of the Media Service used by the device.
    /// </summary>
    public interface IMediaServiceVersionInquirer : IFeature
    {
        /// <summary>
        /// Inquires the version of the Media Service used by device.
        /// </summary>
        /// <returns>The version of the Media Service used by device, otherwise null.
        /// Exception is supposed to be thrown if the inquiry process failed due to a communication error.</returns>
        Task<System.Version> InquireAsync(CancellationToken ct);
    }
}
