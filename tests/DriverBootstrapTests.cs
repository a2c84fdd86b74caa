/*
 * Runs DriverBootstrap end to end against a camera created by Harness, then checks either the
 * returned features or the request names the camera logged. Each test first gets an
 * IFeatureFactory from the bootstrap and then creates features from it. Where media services
 * matter, an IXmlInjector from the same factory sets which ones are allowed before the other
 * features are asked for. The tests cover loading and disposal, the configuration file in the
 * current folder, the reported discovery capabilities, refusal of an unknown feature type, and
 * per-factory media service flags.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Xunit;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// Loading the driver, connecting a device, and the features every connection has.
    /// </summary>
    public class DriverBootstrapTests
    {
        /// <summary>
        /// A memberless private feature interface; both CreateAsync overloads are expected to
        /// refuse it with FeatureNotSupportedException.
        /// </summary>
        private interface IUnregisteredFeature : IFeature
        {
        }

        [Fact]
        public async Task LoadsConnectsAndDisposes()
        {
            var (_, parameters) = Harness.NewCamera();
            using (var bootstrap = new DriverBootstrap())
            {
                // Uses the bootstrap directly instead of Harness.Connect, so no media service
                // flags are set here.
                IFeatureFactory factory = bootstrap.CreateFeatureFactory(parameters);
                Assert.NotNull(await factory.CreateAsync<IXmlInjector>(CancellationToken.None));
                // The factory is disposed while the bootstrap is still alive; the next line shows
                // the bootstrap still answers afterwards.
                factory.Dispose();
                // Null connection parameters are expected to fail with NotSupportedException, not
                // ArgumentNullException.
                Assert.Throws<NotSupportedException>(() => bootstrap.CreateFeatureFactory(null));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ReadsTheConfigurationFileOfTheCurrentFolder(bool hasFile)
        {
            var (camera, parameters) = Harness.NewCamera();
            if (hasFile)
            {
                // Written relative to the current directory, which is where the driver is expected
                // to look; the finally below removes it so later tests do not inherit conformant
                // mode.
                File.WriteAllText("OnvifDriverConfiguration.yml", "IsOnvifConformantMode: true\n");
            }
            try
            {
                using (IFeatureFactory factory = Harness.Connect(parameters))
                {
                    // An hour-long search on a camera with no recordings returns nothing in both
                    // cases; only the requests sent differ.
                    var inquirer = await factory.Create<IRecordingSequenceInquirer>(Harness.VideoSource("source1"));
                    Assert.Empty(await inquirer.InquireAsync(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, CancellationToken.None));
                }
            }
            finally
            {
                // File.Delete does not throw for a missing file, so the hasFile == false row also
                // passes through here.
                File.Delete("OnvifDriverConfiguration.yml");
            }

            // In conformant mode the driver logs the camera's recordings before searching them.
            Assert.Equal(hasFile, camera.Requests.Contains("FindRecordings"));
        }

        [Fact]
        public void ReportsNoDiscoveryCapability()
        {
            DeviceDiscoveryCapabilities capabilities = new DriverBootstrap().GetDeviceDiscoveryCapabilities();

            // One OR over all six flags, so the assertion fails if any single discovery method is
            // reported.
            Assert.False(capabilities.IsUnicastSupported || capabilities.IsMulticastSupported || capabilities.IsBroadcastSupported
                         || capabilities.IsWsDiscoverySupported || capabilities.IsUpnpSupported || capabilities.IsZeroconfSupported);
        }

        [Fact]
        public async Task RefusesAFeatureItLacks()
        {
            using (IFeatureFactory factory = Harness.Connect(Harness.NewCamera().Parameters))
            {
                // The device-level overload and the identity-level overload below must both refuse
                // the unknown type.
                await Assert.ThrowsAsync<FeatureNotSupportedException>(() => factory.CreateAsync<IUnregisteredFeature>(CancellationToken.None));
                await Assert.ThrowsAsync<FeatureNotSupportedException>(() => factory.Create<IUnregisteredFeature>(Harness.Device));
            }
        }

        /// <summary>
        /// Media2 wins whenever it is allowed (rows one and two give 2); Media1 alone gives 1;
        /// neither gives 0, reported as Version(0, 0).
        /// </summary>
        [Theory]
        [InlineData(true, true, 2)]
        [InlineData(false, true, 2)]
        [InlineData(true, false, 1)]
        [InlineData(false, false, 0)]
        public async Task InquiresTheAllowedMediaService(bool isMedia1Allowed, bool isMedia2Allowed, int expectedMajor)
        {
            var (_, parameters) = Harness.NewCamera();
            var bootstrap = new DriverBootstrap();
            using (IFeatureFactory factory = bootstrap.CreateFeatureFactory(parameters))
            {
                IXmlInjector injector = await factory.CreateAsync<IXmlInjector>(CancellationToken.None);
                injector.SetMedia1Allowed(isMedia1Allowed);
                injector.SetMedia2Allowed(isMedia2Allowed);

                var inquirer = await factory.CreateAsync<IMediaServiceVersionInquirer>(CancellationToken.None);
                Assert.Equal(new Version(expectedMajor, 0), await inquirer.InquireAsync(CancellationToken.None));
            }
            // A second factory from the same bootstrap, with no injector calls, reports 0.0: the
            // allowed flags belong to each factory and start switched off.
            using (IFeatureFactory secondFactory = bootstrap.CreateFeatureFactory(parameters))
            {
                var inquirer = await secondFactory.CreateAsync<IMediaServiceVersionInquirer>(CancellationToken.None);
                Assert.Equal(new Version(0, 0), await inquirer.InquireAsync(CancellationToken.None));
            }
        }
    }
}
