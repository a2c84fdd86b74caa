/*
 * Tests for the driver's time-server configurator, network gateway configurator and
 * authentication-scheme acquirer, run against a simulated camera. Each test gets a camera and its
 * connection parameters from Harness.NewCamera, seeds the camera's state, and then drives the
 * feature, either through Harness.Connect and CreateAsync or, for gateways, through a
 * NetworkConfigurator built directly. The assertions then read back the camera's state and its
 * list of request names. Some tests also add request names to FailingRequests to make the camera
 * fail those requests.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;
using Lantedor.DeviceIntegration.Stubs;
using Xunit;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// Time servers, default gateway and authentication scheme of a device.
    /// </summary>
    public class DeviceSettingsTests
    {
        [Fact]
        public async Task WritesTheTimeServersFirstAndSwitchesTheClockToNtp()
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.NtpManual = new[] { Ipv4("127.0.0.2"), Dns("time.example"), Ipv4("127.0.0.3") };
            camera.DaylightSavings = true;

            var configurator = await Harness.Connect(parameters).CreateAsync<ITimeServerConfigurator>(CancellationToken.None);
            await configurator.ConfigureAsync(new TimeServerConfiguration(TimeServerProtocol.Ntp, new[] { "127.0.0.1", "127.0.0.2" }, false, 3), CancellationToken.None);

            Assert.Equal(new[] { Ipv4("127.0.0.1"), Ipv4("127.0.0.2"), Dns("time.example") }, camera.NtpManual);
            Assert.Equal(SetDateTimeType.NTP, camera.DateTimeType);
            // Switching the clock to NTP must keep the camera's other date-time settings, such as
            // daylight saving.
            Assert.True(camera.DaylightSavings);
        }

        [Fact]
        public async Task RefusesAnotherTimeProtocolWithoutTouchingTheCamera()
        {
            var (camera, parameters) = Harness.NewCamera();

            var configurator = await Harness.Connect(parameters).CreateAsync<ITimeServerConfigurator>(CancellationToken.None);

            // An empty request list proves that Sntp is refused before anything is read from the
            // camera.
            await Assert.ThrowsAsync<DriverException>(() => configurator.ConfigureAsync(new TimeServerConfiguration(TimeServerProtocol.Sntp, new[] { "127.0.0.1" }, false, 3), CancellationToken.None));
            Assert.Empty(camera.Requests);
        }

        [Theory]
        [InlineData(false, "GetNTP,GetSystemDateAndTime")]
        [InlineData(true, "GetNTP,SetNTP,GetSystemDateAndTime")]
        public async Task WritesOnlyWhatTheCameraLacks(bool fromDhcp, string expectedRequests)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.NtpManual = new[] { Ipv4("127.0.0.2"), Ipv4("127.0.0.1") };
            camera.DateTimeType = SetDateTimeType.NTP;

            var configurator = await Harness.Connect(parameters).CreateAsync<ITimeServerConfigurator>(CancellationToken.None);
            await configurator.ConfigureAsync(new TimeServerConfiguration(TimeServerProtocol.Ntp, new[] { "127.0.0.1" }, fromDhcp, 3), CancellationToken.None);

            Assert.Equal(expectedRequests, string.Join(",", camera.Requests));
            Assert.Equal(fromDhcp, camera.NtpFromDhcp);
        }

        [Theory]
        [InlineData(true, "127.0.0.9", new[] { "127.0.0.9" }, new[] { "fe80::1" })]
        [InlineData(false, "fe80::9", new[] { "127.0.0.1", "127.0.0.2" }, new[] { "fe80::9" })]
        public async Task ReplacesTheGatewaysOfOneFamily(bool isIpv4, string address, string[] expectedIpv4, string[] expectedIpv6)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.Ipv4Gateways.AddRange(new[] { "127.0.0.1", "127.0.0.2" });
            camera.Ipv6Gateways.Add("fe80::1");

            await ConfigureGatewayAsync(parameters, isIpv4, address);

            Assert.Equal(expectedIpv4, camera.Ipv4Gateways);
            Assert.Equal(expectedIpv6, camera.Ipv6Gateways);
        }

        /// <summary>
        /// The rows cover an IPv6 address offered as IPv4, an IPv4 address offered as IPv6, an
        /// address that is already the gateway, and a failing read of the current gateways.
        /// </summary>
        [Theory]
        [InlineData(true, "fe80::9", false)]
        [InlineData(false, "127.0.0.9", false)]
        [InlineData(true, "127.0.0.1", false)]
        [InlineData(false, "fe80::1", false)]
        [InlineData(true, "127.0.0.9", true)]
        public async Task SendsNoGatewayThatIsInvalidAlreadySetOrUnreadable(bool isIpv4, string address, bool isReadFailing)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.Ipv4Gateways.Add("127.0.0.1");
            camera.Ipv6Gateways.Add("fe80::1");
            if (isReadFailing)
            {
                camera.FailingRequests.Add("GetNetworkDefaultGateway");
            }

            await ConfigureGatewayAsync(parameters, isIpv4, address);

            Assert.DoesNotContain("SetNetworkDefaultGateway", camera.Requests);
            Assert.Equal(new[] { "127.0.0.1" }, camera.Ipv4Gateways);
            Assert.Equal(new[] { "fe80::1" }, camera.Ipv6Gateways);
        }

        [Fact]
        public async Task RetriesAnIpv4GatewayWithTheFirstIpv6GatewayOnly()
        {
            // The camera takes only one IPv6 gateway, so the first write, which carries both IPv6
            // gateways, is followed by a second that keeps only fe80::1.
            var (camera, parameters) = Harness.NewCamera();
            camera.MaximumIpv6Gateways = 1;
            camera.Ipv6Gateways.AddRange(new[] { "fe80::1", "fe80::2" });

            await ConfigureGatewayAsync(parameters, true, "127.0.0.9");

            Assert.Equal("GetNetworkDefaultGateway,SetNetworkDefaultGateway,SetNetworkDefaultGateway", string.Join(",", camera.Requests));
            Assert.Equal(new[] { "127.0.0.9" }, camera.Ipv4Gateways);
            Assert.Equal(new[] { "fe80::1" }, camera.Ipv6Gateways);
        }

        /// <summary>
        /// HttpDigest is chosen when the device service offers it, and WsUsernameToken otherwise.
        /// </summary>
        [Theory]
        [InlineData(true, AuthenticationScheme.HttpDigest)]
        [InlineData(false, AuthenticationScheme.WsUsernameToken)]
        public async Task AcquiresTheAuthenticationScheme(bool offersHttpDigest, AuthenticationScheme expected)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.OffersHttpDigest = offersHttpDigest;

            var acquirer = await Harness.Connect(parameters).CreateAsync<IAuthenticationSchemeAcquirer>(CancellationToken.None);

            Assert.Equal(expected, await acquirer.AcquireAsync(CancellationToken.None));
        }

        private static async Task ConfigureGatewayAsync(ConnectionParameters parameters, bool isIpv4, string address)
        {
            // A fresh Guid is passed on each call. Disposal sits in finally, so the configurator
            // is released even when the call throws.
            var configurator = new NetworkConfigurator(Guid.NewGuid(), Harness.ClientFactory(parameters));
            try
            {
                await configurator.ConfigureGatewayAsync(isIpv4, address);
            }
            finally
            {
                configurator.Dispose();
            }
        }

        /// <summary>
        /// Only the field matching the host's type is set. NetworkHost equality compares every
        /// field, so these hosts equal the ones the driver writes only when the other fields are
        /// null there too.
        /// </summary>
        private static NetworkHost Ipv4(string address)
        {
            return new NetworkHost { Type = NetworkHostType.IPv4, IPv4Address = address };
        }

        private static NetworkHost Dns(string name)
        {
            return new NetworkHost { Type = NetworkHostType.DNS, DNSname = name };
        }
    }
}
