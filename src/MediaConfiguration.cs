namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Media configuration
    /// </summary>
    public class MediaConfiguration
    {
        /// <summary>
        /// Is media1 allowed
        /// </summary>
        public bool IsMedia1Allowed { get; set; }

        /// <summary>
        /// Is media2 allowed
        /// </summary>
        public bool IsMedia2Allowed { get; set; }
    }
}
