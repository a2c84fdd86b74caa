/*
 * Covers the driver's motion detection features for video source "source1" with analytics
 * configuration "analytics1". Capabilities come from the MotionRegionDetector capacity the
 * analytics configuration reports and from the bounds of source1-config. Reading turns the
 * camera's motion region rules into zones numbered from zero. Configuring turns zones into
 * DeleteRules, ModifyRules and CreateRules requests. Each test builds a camera with
 * NewMotionCamera, adjusts its rules, supported rules or failing requests, connects with Media2
 * allowed unless the row says otherwise, and checks both the result and the camera's logged
 * request names. Rule, Zone and Describe convert between the camera's rule format, the driver's
 * zone model and a compact string used in assertions.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2;
using Lantedor.DeviceIntegration.Stubs;
using Xunit;
using OnvifVector = Lantedor.DeviceIntegration.Protocol.Onvif.Rules.Vector;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// Motion detection capabilities, reading and configuring, on a video source.
    /// </summary>
    public class MotionDetectionTests
    {
        /// <summary>
        /// Carries the analytics token; the last test shows how the features behave when that token
        /// is missing.
        /// </summary>
        private static readonly VideoSourceIdentity s_source = Harness.VideoSource("source1", "analytics1");

        [Fact]
        public async Task InquiresTheCapabilitiesOfAMedia2Camera()
        {
            var (camera, parameters) = NewMotionCamera();
            // Even with this flag set, the assertions below expect zone sensitivity to be reported
            // as unsupported.
            camera.AnalyticsConfigurations["analytics1"].SingleSensitivitySupport = true;
            // A 640x480 configuration is put first so the driver must find source1-config by token
            // rather than take the first entry; otherwise the maximum would be 639x479.
            camera.VideoSourceConfigurations.Insert(0, new VideoSourceConfiguration { token = "source2-config", Bounds = new IntRectangle { width = 640, height = 480 } });
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);

            MotionDetectionCapabilities capabilities = await (await factory.Create<IMotionDetectionCapabilitiesInquirer>(s_source)).InquireAsync(CancellationToken.None);

            Assert.True(capabilities.IsSupported);
            // Four is the MotionRegionDetector capacity set in NewMotionCamera.
            Assert.Equal(4u, capabilities.MaximumNumberOfMotionZones);
            Assert.False(capabilities.MotionZoneCapabilities.IsSensitivitySupported);
            // Each maximum is one less than the source bounds, 1920x1080, which makes it the last
            // pixel index on each axis.
            Assert.Equal((1919u, 1079u), (capabilities.MotionZoneCapabilities.MaximumWidth, capabilities.MotionZoneCapabilities.MaximumHeight));
        }

        [Fact]
        public async Task ReadsTheCameraRulesAsZonesNumberedFromZero()
        {
            var (camera, parameters) = NewMotionCamera();
            var rules = camera.AnalyticsConfigurations["analytics1"].Rules;
            // The 7 in the rule name does not carry over: this rule is read as zone 0, because
            // zones are numbered by order. Its sensitivity 0.25 shows as 25%.
            rules.Add(Rule("LantedorMotionRule7", 0.25f, 10, 20, 300, 20, 300, 200));
            // A CellMotionDetector rule is not read as a zone, so "Doorway" becomes zone 1; the
            // name of a rule does not decide whether it is read.
            rules.Add(new Config { Name = "Cells", Type = new XmlQualifiedName("CellMotionDetector", OnvifNamespaces.Schema) });
            rules.Add(Rule("Doorway", 1f, 5, 5, 50, 5, 50, 60, 5, 60));
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);
            IMotionDetectionAcquirer acquirer = await factory.Create<IMotionDetectionAcquirer>(s_source);

            MotionDetectionConfiguration configuration = await acquirer.AcquireAsync(CancellationToken.None);

            Assert.True(configuration.IsEnabled);
            // Each string is zone id, sensitivity percentage, then the corner points in order.
            Assert.Equal(new[] { "0 25% (10, 20) (300, 20) (300, 200)", "1 100% (5, 5) (50, 5) (50, 60) (5, 60)" }, configuration.MotionZoneConfigs.Select(Describe));
            // Reading again with the same acquirer after clearing the rules shows each
            // AcquireAsync asks the camera afresh; with no rules, motion detection reads as
            // disabled.
            rules.Clear();
            configuration = await acquirer.AcquireAsync(CancellationToken.None);
            Assert.False(configuration.IsEnabled);
            Assert.Empty(configuration.MotionZoneConfigs);
        }

        [Fact]
        public async Task ConfiguresZonesByDeletingModifyingAndCreatingRules()
        {
            var (camera, parameters) = NewMotionCamera();
            var rules = camera.AnalyticsConfigurations["analytics1"].Rules;
            // Both rules get replaced: OldRule has no matching zone and should be deleted, while
            // LantedorMotionRule1 matches zone 1 and should be modified.
            rules.Add(Rule("OldRule", 0.5f, 0, 0, 10, 0, 10, 10));
            rules.Add(Rule("LantedorMotionRule1", 0.5f, 0, 0, 100, 0, 100, 100));
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);
            IMotionDetectionConfigurator configurator = await factory.Create<IMotionDetectionConfigurator>(s_source);

            // Zone 1 changes an existing rule and zone 2 is new, so this single call needs all
            // three kinds of rule change.
            await configurator.ConfigureAsync(new MotionDetectionConfiguration(true, new[] { Zone(1, 40f, 20, 20, 400, 20, 400, 300), Zone(2, 75f, 500, 500, 900, 500, 700, 800) }), CancellationToken.None);

            // One GetRules, then each kind of change as a single request in the order delete,
            // modify, create.
            Assert.Equal(new[] { "GetRules", "DeleteRules", "ModifyRules", "CreateRules" }, camera.Requests);
            // Rules are named "LantedorMotionRule" plus the zone id: zone 1 reuses its rule and
            // zone 2 gets a new one.
            Assert.Equal(new[] { "LantedorMotionRule1", "LantedorMotionRule2" }, rules.Select(rule => rule.Name));
            MotionDetectionConfiguration readBack = await (await factory.Create<IMotionDetectionAcquirer>(s_source)).AcquireAsync(CancellationToken.None);
            // Read back, the zones are renumbered 0 and 1; the 40% given in percent comes back as
            // "40%".
            Assert.Equal(new[] { "0 40% (20, 20) (400, 20) (400, 300)", "1 75% (500, 500) (900, 500) (700, 800)" }, readBack.MotionZoneConfigs.Select(Describe));

            // Disabling with an empty zone list ends in a DeleteRules that removes every rule,
            // including the ones this driver created.
            await configurator.ConfigureAsync(new MotionDetectionConfiguration(false, new MotionZoneConfiguration[0]), CancellationToken.None);

            Assert.Equal("DeleteRules", camera.Requests.Last());
            Assert.Empty(rules);
        }

        [Theory]
        [InlineData("DeleteRules")]
        [InlineData("ModifyRules")]
        [InlineData("CreateRules")]
        public async Task FailsWhenTheCameraRefusesARuleChange(string failingRequest)
        {
            var (camera, parameters) = NewMotionCamera();
            camera.AnalyticsConfigurations["analytics1"].Rules.Add(Rule("OldRule", 0.5f, 0, 0, 10, 0, 10, 10));
            camera.AnalyticsConfigurations["analytics1"].Rules.Add(Rule("LantedorMotionRule1", 0.5f, 0, 0, 100, 0, 100, 100));
            camera.FailingRequests.Add(failingRequest);
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);
            IMotionDetectionConfigurator configurator = await factory.Create<IMotionDetectionConfigurator>(s_source);

            await Assert.ThrowsAsync<NetworkException>(() => configurator.ConfigureAsync(new MotionDetectionConfiguration(true, new[] { Zone(1, 40f, 20, 20, 400, 20, 400, 300), Zone(2, 75f, 500, 500, 900, 500, 700, 800) }), CancellationToken.None));
            // The failing step is the last request logged, so no later rule change is sent after a
            // refusal.
            Assert.Equal(failingRequest, camera.Requests.Last());
        }

        [Theory]
        [InlineData(null, false, true, true)]
        [InlineData("analytics1", true, false, true)]
        [InlineData("analytics1", false, true, false)]
        public async Task ReportsMotionDetectionUnsupported(string analyticsToken, bool isMedia1Allowed, bool isMedia2Allowed, bool cameraHasTheRule)
        {
            var (camera, parameters) = NewMotionCamera();
            if (!cameraHasTheRule)
            {
                camera.AnalyticsConfigurations["analytics1"].SupportedRules.Remove("MotionRegionDetector");
                // Keeps a capacity of 4 under another rule type, so the zero zones expected below
                // cannot come from a missing count.
                camera.AnalyticsConfigurations["analytics1"].SupportedRules["CellMotionDetector"] = 4;
            }
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia1Allowed, isMedia2Allowed);

            MotionDetectionCapabilities capabilities = await (await factory.Create<IMotionDetectionCapabilitiesInquirer>(Harness.VideoSource("source1", analyticsToken))).InquireAsync(CancellationToken.None);

            Assert.False(capabilities.IsSupported);
            // When unsupported, the zone count is reported as zero rather than the camera's
            // capacity.
            Assert.Equal(0u, capabilities.MaximumNumberOfMotionZones);
        }

        [Fact]
        public async Task SkipsAMalformedMotionRuleWhenReading()
        {
            var (camera, parameters) = NewMotionCamera();
            var rules = camera.AnalyticsConfigurations["analytics1"].Rules;
            // A MotionRegionDetector rule with no Parameters, and on the next line one without a
            // polygon; both are skipped, so the valid rule is zone 0.
            rules.Add(new Config { Name = "NoParameters", Type = new XmlQualifiedName("MotionRegionDetector", OnvifNamespaces.Schema) });
            rules.Add(Rule("NoPolygon", 0.5f));
            rules.Add(Rule("LantedorMotionRule3", 0.5f, 1, 2, 30, 2, 30, 40));
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);

            MotionDetectionConfiguration configuration = await (await factory.Create<IMotionDetectionAcquirer>(s_source)).AcquireAsync(CancellationToken.None);

            Assert.Equal(new[] { "0 50% (1, 2) (30, 2) (30, 40)" }, configuration.MotionZoneConfigs.Select(Describe));
        }

        [Theory]
        [InlineData(0.5f, new[] { 200.1f, 100f, 199.9f, 200.2f, 100.2f, 99.9f }, false)]
        [InlineData(0.5004f, new[] { 100f, 100f, 200f, 100f, 200f, 200f }, false)]
        [InlineData(0.502f, new[] { 100f, 100f, 200f, 100f, 200f, 200f }, true)]
        [InlineData(0.5f, new[] { 100f, 100f, 201f, 100f, 200f, 200f }, true)]
        public async Task RewritesARuleOnlyWhenItIsNotEquivalent(float cameraSensitivity, float[] cameraPolygon, bool isRewritten)
        {
            var (camera, parameters) = NewMotionCamera();
            camera.AnalyticsConfigurations["analytics1"].Rules.Add(Rule("LantedorMotionRule0", cameraSensitivity, cameraPolygon));
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);

            await (await factory.Create<IMotionDetectionConfigurator>(s_source)).ConfigureAsync(new MotionDetectionConfiguration(true, new[] { Zone(0, 50f, 100, 100, 200, 100, 200, 200) }), CancellationToken.None);

            // An equivalent rule costs only the GetRules read; any other rule gets exactly one
            // ModifyRules.
            Assert.Equal(isRewritten ? new[] { "GetRules", "ModifyRules" } : new[] { "GetRules" }, camera.Requests);
        }

        [Fact]
        public async Task WithoutAnAnalyticsTokenReadsDisabledAndRefusesToConfigure()
        {
            var (camera, parameters) = NewMotionCamera();
            using IFeatureFactory factory = Harness.Connect(parameters, isMedia2Allowed: true);
            // An identity without an analytics configuration token.
            VideoSourceIdentity identity = Harness.VideoSource("source1");

            // Reading without the token reports disabled motion detection instead of failing.
            Assert.False((await (await factory.Create<IMotionDetectionAcquirer>(identity)).AcquireAsync(CancellationToken.None)).IsEnabled);
            // Configuring without the token throws ArgumentNullException, and the next assertion
            // shows this happens before any request is sent.
            await Assert.ThrowsAsync<ArgumentNullException>(async () => await (await factory.Create<IMotionDetectionConfigurator>(identity)).ConfigureAsync(new MotionDetectionConfiguration(true, new[] { Zone(0, 50f, 1, 1, 9, 1, 9, 9) }), CancellationToken.None));
            Assert.Empty(camera.Requests);
        }

        /// <summary>
        /// A camera whose analytics configuration "analytics1" takes four motion region rules, with the
        /// 1920x1080 video source configuration of <c>source1</c>.
        /// </summary>
        private static (StandInCamera Camera, ConnectionParameters Parameters) NewMotionCamera()
        {
            var (camera, parameters) = Harness.NewCamera();
            var analytics = new StandInAnalyticsConfiguration();
            // This capacity is what capabilities report as MaximumNumberOfMotionZones.
            analytics.SupportedRules["MotionRegionDetector"] = 4;
            camera.AnalyticsConfigurations["analytics1"] = analytics;
            // The token matches what Harness.VideoSource derives from "source1" by appending
            // "-config".
            camera.VideoSourceConfigurations.Add(new VideoSourceConfiguration { token = "source1-config", Bounds = new IntRectangle { width = 1920, height = 1080 } });
            return (camera, parameters);
        }

        /// <summary>
        /// An armed MotionRegionDetector rule as a camera holds it; no coordinates give no polygon.
        /// </summary>
        private static Config Rule(string name, float sensitivity, params float[] xy)
        {
            // The Specified flags mark Armed and Sensitivity as present; the polygon takes xy as
            // consecutive x, y pairs, so six values give three vectors and an odd last value is
            // dropped.
            var region = new MotionRegionConfig
            {
                Armed = true,
                ArmedSpecified = true,
                Sensitivity = sensitivity,
                SensitivitySpecified = true,
                Polygon = xy.Length == 0 ? null : Enumerable.Range(0, xy.Length / 2).Select(i => new OnvifVector { x = xy[2 * i], xSpecified = true, y = xy[(2 * i) + 1], ySpecified = true }).ToArray(),
            };
            // Shapes the rule as the camera reports it: a MotionRegionDetector type in the ONVIF
            // schema namespace, with the region serialized into an element item named
            // "MotionRegion".
            return new Config
            {
                Name = name,
                Type = new XmlQualifiedName("MotionRegionDetector", OnvifNamespaces.Schema),
                Parameters = new ItemList { ElementItem = new[] { new ItemListElementItem { Name = "MotionRegion", Any = new XmlSerializer<MotionRegionConfig>().Serialize(region) } } },
            };
        }

        /// <summary>
        /// A motion zone with its sensitivity in percent and its corners as x, y pairs.
        /// </summary>
        private static MotionZoneConfiguration Zone(uint id, float sensitivity, params uint[] xy)
        {
            // Pairs xy the same way as Rule; sensitivity is given in percent, so 40f becomes
            // Percentage(40), which a camera rule holds as 0.4.
            return new MotionZoneConfiguration(id, Enumerable.Range(0, xy.Length / 2).Select(i => new Point(xy[2 * i], xy[(2 * i) + 1])), new Percentage(sensitivity));
        }

        private static string Describe(MotionZoneConfiguration zone)
        {
            // For example "0 25% (10, 20) (300, 20) (300, 200)", relying on how Percentage and
            // Point format themselves.
            return $"{zone.Id} {zone.Sensitivity} {string.Join(" ", zone.Boundaries)}";
        }
    }
}
