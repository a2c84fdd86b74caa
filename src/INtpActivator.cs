using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// This interface represents the needed operation for the ntp activator.
    /// </summary>
    public interface INtpActivator
    {
        /// <summary>
        /// Enables the network time protocol on the device.
        /// </summary>
        Task ActivateAsync();
    }
}
