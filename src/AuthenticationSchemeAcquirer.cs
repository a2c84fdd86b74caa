using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    [FeatureImplementation(typeof(IAuthenticationSchemeAcquirer))]
    internal partial class AuthenticationSchemeAcquirer : IAuthenticationSchemeAcquirer
    {
    }
}
