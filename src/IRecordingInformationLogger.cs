using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Logs device's time, recording summary and device capabilities.
    /// </summary>
    public interface IRecordingInformationLogger
    {
        /// <summary>
        /// Logs useful data in order to investigate recording time range computed.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Awaitable task.</returns>
        Task LogAsync(CancellationToken ct);
    }
}
