using Lantedor.DeviceIntegration.Drivers.Common;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// The feature that allows the XML injection to the driver for a cleaner way to support new ONVIF services.
    /// </summary>
    public interface IXmlInjector : IFeature
    {
        /// <summary>
        /// Specify if Media1 calls are allowed by the driver.
        /// </summary>
        /// <param name="isMedia1Allowed">True if Media1 calls are allowed.</param>
        void SetMedia1Allowed(bool isMedia1Allowed);
        
        /// <summary>
        /// Specify if Media2 calls are allowed by the driver.
        /// </summary>
        /// <param name="isMedia2Allowed">True if Media2 calls are allowed.</param>
        void SetMedia2Allowed(bool isMedia2Allowed);
    }
}
