using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Acquires the authentication scheme the device expects from its service capabilities.
    /// </summary>
    internal partial class AuthenticationSchemeAcquirer
    {
        private readonly IOnvifClientFactory m_clientFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationSchemeAcquirer"/> class.
        /// </summary>
        /// <param name="clientFactory">The ONVIF client factory.</param>
        public AuthenticationSchemeAcquirer(IOnvifClientFactory clientFactory)
        {
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));

            m_clientFactory = clientFactory;
        }

        /// <summary>
        /// HTTP digest when the device offers it, else WS username token.
        /// </summary>
        public async Task<AuthenticationScheme> AcquireAsync(CancellationToken ct)
        {
            using (var deviceClient = await m_clientFactory.CreateAsync<IDeviceClient>())
            {
                var capabilities = await deviceClient.GetServiceCapabilitiesAsync();

                return capabilities.Security?.HttpDigest == true ? AuthenticationScheme.HttpDigest : AuthenticationScheme.WsUsernameToken;
            }
        }
    }
}
