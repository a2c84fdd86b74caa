using Lantedor.DeviceIntegration.Drivers.Common;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Each getter reads the shared settings on every access, so the returned value can differ
    /// between calls. Each falls back to the given default when the key is absent.
    /// </summary>
    internal static class DriverSettings
    {
        /// <summary>
        /// Gets the value for whether we should add the following http header:Expect:100-Continue.
        /// <remarks>
        /// This is a workaround setting to allow the SoapClient to send large SOAP requests to cameras that don't support
        /// Http 100-Continue.
        /// see https://stackoverflow.com/questions/566437/http-post-returns-http-status-code-100.
        /// see https://stackoverflow.com/questions/25365848/post-request-to-web-api-using-httpclient-fails?rq=1.
        /// </remarks>
        /// </summary>
        public static bool OnvifServicePointExpect100Continue => DriversSettings.Instance.GetValueOrDefault(false, "OnvifServicePointExpect100Continue");

        /// <summary>
        /// Gets the value for maximum concurrent connection count between the driver and camera, which limits both the number
        /// of threads as well as sockets created.
        /// </summary>
        /// <see cref="System.Net.ServicePoint.ConnectionLimit"/>.
        public static int OnvifServicePointConnectionLimit => DriversSettings.Instance.GetValueOrDefault(20, "OnvifServicePointConnectionLimit");

        /// <summary>
        /// Normally some camera models which does not comply with every detailed ONVIF specifications will cause the driver
        /// to fail when we use the open source ONVIF .NET library which might have some strict checks. Set this value to true
        /// will specify that we bypass the minor errors and let us connect the camera anyway. Otherwise an exception will be
        /// thrown and we will fail to connect.
        /// </summary>
        public static bool OnvifConformanceMode => DriversSettings.Instance.GetValueOrDefault(false, "OnvifConformanceMode");
    }
}
