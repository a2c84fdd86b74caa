using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Stubs;
using Xunit;

// The driver reads the current folder and the environment, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// Puts stand-in cameras on this machine and connects the driver to them as the host does.
    /// </summary>
    internal static class Harness
    {
        private static int s_port = 18000;

        public static readonly DeviceIdentity Device = new DeviceIdentity(new MacAddress("00:11:22:33:44:55"));

        /// <summary>
        /// A new camera at its own localhost address, and the parameters that connect to it.
        /// </summary>
        public static (StandInCamera Camera, ConnectionParameters Parameters) NewCamera()
        {
            string address = $"localhost:{Interlocked.Increment(ref s_port)}";
            return (StandInCamera.PutAt(address), new ConnectionParameters(address));
        }

        /// <summary>
        /// Loads the driver and connects it to the camera, with the given media services allowed.
        /// </summary>
        public static IFeatureFactory Connect(ConnectionParameters parameters, bool isMedia1Allowed = false, bool isMedia2Allowed = false)
        {
            var bootstrap = new DriverBootstrap();
            IFeatureFactory factory = bootstrap.CreateFeatureFactory(parameters);
            IXmlInjector injector = factory.CreateAsync<IXmlInjector>(CancellationToken.None).Result;
            injector.SetMedia1Allowed(isMedia1Allowed);
            injector.SetMedia2Allowed(isMedia2Allowed);
            return factory;
        }

        /// <summary>
        /// The client factory of the camera, from the protocol as the driver's own callers create it.
        /// </summary>
        public static IOnvifClientFactory ClientFactory(ConnectionParameters parameters)
        {
            return new OnvifProtocol(new HttpClientConfiguration(), new SessionConfiguration(), new ServicePointConfiguration(), new NetworkBindingConfiguration()).Create(parameters);
        }

        public static Task<TFeature> Create<TFeature>(this IFeatureFactory factory, Identity identity) where TFeature : IFeature
        {
            return factory.CreateAsync<TFeature>(identity, CancellationToken.None);
        }

        public static VideoSourceIdentity VideoSource(string videoSourceToken, string analyticsToken = null)
        {
            return new VideoSourceIdentity(Device, new VideoSourceToken(videoSourceToken), new VideoSourceConfigurationToken(videoSourceToken + "-config"), analyticsToken == null ? null : new VideoAnalyticsConfigurationToken(analyticsToken));
        }
    }
}
