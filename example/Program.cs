/*
 * Builds a camera at a local address, then drives the ONVIF driver against it through a feature
 * factory and prints each answer. Main keeps the camera object from PutCamera, so jobs that change
 * settings can be checked by reading the camera's own properties rather than only through the
 * driver. RunJobsAsync builds identities whose tokens must match what PutCamera set up. Each
 * feature is created from one of those identities and asked once or a few times. After the factory
 * is disposed, ConfigureGatewayAsync opens a separate connection through OnvifProtocol to change
 * the gateways. The exit code is 0 when every step succeeds and 1 on the first exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Media2;
using Lantedor.DeviceIntegration.Stubs;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Example
{
    /// <summary>
    /// Does the host's part: puts a stand-in camera on this machine, loads the driver, connects it to the
    /// camera and calls each feature on the identities a host would hold, printing one line per result.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// One address serves both for placing the camera and for the connection parameters of both
        /// connections, so the driver reaches the camera set up here.
        /// </summary>
        private const string Address = "localhost:8080";

        /// <summary>
        /// Every call passes this token, so no step can be cancelled.
        /// </summary>
        private static readonly CancellationToken s_none = CancellationToken.None;

        private static async Task<int> Main()
        {
            try
            {
                // The camera is set up before the driver connects, and the object is kept so later
                // steps can read its state back.
                StandInCamera camera = PutCamera();
                // The using blocks dispose the factory and then the bootstrap before the gateway
                // step. Media2 is switched on for this factory before any job is created from it.
                using (var bootstrap = new DriverBootstrap())
                using (IFeatureFactory factory = bootstrap.CreateFeatureFactory(new ConnectionParameters(Address)))
                {
                    (await factory.CreateAsync<IXmlInjector>(s_none)).SetMedia2Allowed(true);
                    await RunJobsAsync(factory, camera);
                }
                // Runs after the factory is gone, on its own protocol connection.
                await ConfigureGatewayAsync(camera);
                return 0;
            }
            catch (Exception exception)
            {
                // Any exception from setup or from any job lands here, and the jobs after it are
                // skipped.
                Console.Error.WriteLine($"FAILED: {exception}");
                return 1;
            }
        }

        /// <summary>
        /// A camera with one video source shown by two profiles, a motion rule, PTZ patterns, a recording
        /// with two spans of yesterday, and time and gateway settings.
        /// </summary>
        private static StandInCamera PutCamera()
        {
            // Both profiles show source1, so profile1 carries video and PTZ while profile2 is used
            // for metadata of the same source.
            StandInCamera camera = StandInCamera.PutAt(Address)
                                                .WithProfile("profile1", "source1")
                                                .WithProfile("profile2", "source1");
            camera.OffersRtspOverHttp = true;
            // The token source1-config is the one named in the video source identity, and these
            // 1920x1080 bounds are the frame that the motion zones below fit inside.
            camera.VideoSourceConfigurations.Add(new VideoSourceConfiguration { token = "source1-config", Bounds = new IntRectangle { width = 1920, height = 1080 } });

            var analytics = new StandInAnalyticsConfiguration();
            // At most 4 MotionRegionDetector rules are allowed in this configuration.
            analytics.SupportedRules["MotionRegionDetector"] = 4;
            // A rule that already exists on the camera, a triangle from (0,0) to (640,0) to
            // (640,480) at sensitivity 0.5, so the first motion read has something to return.
            analytics.Rules.Add(new MotionRule("LantedorMotionRule0", true, new NormalizedValue(0.5f), new[] { new Vector(0, 0), new Vector(640, 0), new Vector(640, 480) }).ToConfig());
            // The key analytics1 must match the analytics configuration token in the video source
            // identity.
            camera.AnalyticsConfigurations["analytics1"] = analytics;

            // Patterns 1 to 8 for profile1; pattern 3, used later, lies inside that range.
            camera.Patterns["profile1"] = new StandInPatterns(8);

            // DateTime.UtcNow.Date is midnight UTC today, so this is midnight UTC yesterday.
            DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1);
            var recording = new StandInRecording("recording1", "profile1", "video1");
            // Yesterday from 08:00 to 09:30 UTC, since 9.5 hours is 9:30.
            recording.Spans.Add((yesterday.AddHours(8), yesterday.AddHours(9.5)));
            // Yesterday from 10:00 to 10:45 UTC, leaving a gap of 30 minutes after the first span.
            recording.Spans.Add((yesterday.AddHours(10), yesterday.AddHours(10.75)));
            camera.Recordings.Add(recording);

            // This initial NTP host is later replaced, which shows in the printout after the time
            // server job.
            camera.NtpManual = new[] { new NetworkHost { Type = NetworkHostType.DNS, DNSname = "ntp.localhost" } };
            // These gateways are printed again after ConfigureGatewayAsync, so the change is
            // visible.
            camera.Ipv4Gateways.Add("127.0.0.1");
            camera.Ipv6Gateways.Add("::1");
            return camera;
        }

        private static async Task RunJobsAsync(IFeatureFactory factory, StandInCamera camera)
        {
            var device = new DeviceIdentity(new MacAddress("00:1A:2B:3C:4D:5E"));
            // source1, source1-config and analytics1 are the tokens PutCamera gave the camera, and
            // every other identity below is built from this one.
            var videoSource = new VideoSourceIdentity(device, new VideoSourceToken("source1"), new VideoSourceConfigurationToken("source1-config"), new VideoAnalyticsConfigurationToken("analytics1"));
            var videoProfile = new VideoEncodingProfileIdentity(new ViewIdentity(videoSource, new ZeroBasedIndex(0)), new MediaProfileToken("profile1"));
            var metadataProfile = new MetadataProfileIdentity(videoSource, new MediaProfileToken("profile2"), new MetadataConfigurationToken("metadata1"));
            var ptz = new PtzIdentity(videoSource, new PtzNodeToken("node1"), new PtzConfigurationToken("ptz1"), new MediaProfileToken("profile1"));
            var recording = new RecordingIdentity(device, new RecordingToken("recording1"));

            Console.WriteLine($"media service version: {await (await factory.CreateAsync<IMediaServiceVersionInquirer>(s_none)).InquireAsync(s_none)}");

            // The same inquirer is asked twice with different connection types, and the camera
            // offers RTSP over HTTP.
            var liveUri = await factory.CreateAsync<IStreamUriInquirer>(videoProfile, s_none);
            Console.WriteLine($"live stream over TCP: {await liveUri.InquireAsync(new StreamParameters(ConnectionType.Tcp), s_none)}");
            Console.WriteLine($"live stream over secure streaming: {await liveUri.InquireAsync(new StreamParameters(ConnectionType.LantedorUnreliableTcp), s_none)}");

            // Built from the recording identity rather than a profile, so it asks for the playback
            // address of recording1.
            var playbackUri = await factory.CreateAsync<IStreamUriInquirer>(recording, s_none);
            Console.WriteLine($"playback stream over RTSP: {await playbackUri.InquireAsync(new StreamParameters(ConnectionType.Rtsp), s_none)}");

            var metadata = await (await factory.CreateAsync<IMetadataStreamingCapabilitiesInquirer>(metadataProfile, s_none)).InquireAsync(s_none);
            Console.WriteLine($"metadata streaming over: {string.Join(", ", metadata.SupportedConnectionTypes)}");

            var patterns = await (await factory.CreateAsync<IPatternCapabilitiesInquirer>(ptz, s_none)).InquireAsync(s_none);
            Console.WriteLine($"PTZ patterns: {patterns.NumberOfPatterns}");

            // The executor is bound to profile1 through the PTZ identity, and that profile holds
            // the 8 patterns.
            var executor = await factory.CreateAsync<IPatternExecutor>(ptz, s_none);
            var pattern = new Pattern(3);
            await executor.StartRecordingAsync(pattern, s_none);
            await executor.StopRecordingAsync(pattern, s_none);
            await executor.RunAsync(pattern, s_none);
            // Read straight from the camera's pattern state, so true shows that start, stop and
            // run all reached the camera in that order.
            Console.WriteLine($"pattern 3 recorded and running: {camera.Patterns["profile1"].Running == 3}");
            // After clearing, pattern 3 is no longer among the recorded patterns, which the next
            // line checks.
            await executor.ClearAsync(pattern, s_none);
            Console.WriteLine($"pattern 3 cleared: {!camera.Patterns["profile1"].Recorded.Contains(3)}");

            var motion = await (await factory.CreateAsync<IMotionDetectionCapabilitiesInquirer>(videoSource, s_none)).InquireAsync(s_none);
            Console.WriteLine($"motion detection: supported {motion.IsSupported}, {motion.MaximumNumberOfMotionZones} zones at most, {motion.MotionZoneCapabilities.MaximumWidth}x{motion.MotionZoneCapabilities.MaximumHeight}");

            // The acquirer is kept, so the same one reads the rules before and after the
            // configuration below.
            var acquirer = await factory.CreateAsync<IMotionDetectionAcquirer>(videoSource, s_none);
            Console.WriteLine($"motion detection read: {await acquirer.AcquireAsync(s_none)}");

            // Zone 0 is a triangle at 75%, and zone 1 is a rectangle from (800,600) to (1200,900)
            // at 40%. Both lie inside the 1920x1080 bounds.
            var zones = new[]
            {
                new MotionZoneConfiguration(0, new[] { new Point(0, 0), new Point(640, 0), new Point(640, 480) }, new Percentage(75)),
                new MotionZoneConfiguration(1, new[] { new Point(800, 600), new Point(1200, 600), new Point(1200, 900), new Point(800, 900) }, new Percentage(40)),
            };
            await (await factory.CreateAsync<IMotionDetectionConfigurator>(videoSource, s_none)).ConfigureAsync(new MotionDetectionConfiguration(true, zones), s_none);
            Console.WriteLine($"motion detection configured, read back: {await acquirer.AcquireAsync(s_none)}");

            var timeServers = new TimeServerConfiguration(TimeServerProtocol.Ntp, new[] { "time.localhost" }, false, 2);
            await (await factory.CreateAsync<ITimeServerConfigurator>(s_none)).ConfigureAsync(timeServers, s_none);
            // Both values are read from the camera's properties, not through the driver, so they
            // show what the configurator actually sent.
            Console.WriteLine($"camera NTP servers: {string.Join(", ", camera.NtpManual.Select(host => host.ToString()))}; clock: {camera.DateTimeType}");

            DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1);
            // The window runs from midnight UTC yesterday to midnight UTC today, so it covers both
            // recorded spans from PutCamera.
            var sequences = await (await factory.CreateAsync<IRecordingSequenceInquirer>(videoSource, s_none)).InquireAsync(yesterday, yesterday.AddDays(1), s_none);
            foreach (Sequence sequence in sequences)
            {
                Console.WriteLine($"recorded sequence: {sequence.FileName}");
            }

            // PutCamera leaves OffersHttpDigest at its default of false.
            // AuthenticationSchemeAcquirer picks HTTP digest only when the device's capabilities
            // offer it, and otherwise WS username token.
            Console.WriteLine($"authentication scheme: {await (await factory.CreateAsync<IAuthenticationSchemeAcquirer>(s_none)).AcquireAsync(s_none)}");
        }

        private static async Task ConfigureGatewayAsync(StandInCamera camera)
        {
            // The protocol is built directly with default configurations, not through the
            // bootstrap used by the jobs.
            var protocol = new OnvifProtocol(new HttpClientConfiguration(), new SessionConfiguration(), new ServicePointConfiguration(), new NetworkBindingConfiguration());
            // Each run uses a new Guid, and the client comes from the protocol's own connection to
            // the same address.
            var configurator = new NetworkConfigurator(Guid.NewGuid(), protocol.Create(new ConnectionParameters(Address)));
            await configurator.ConfigureGatewayAsync(true, "127.0.0.254");
            configurator.Dispose();
            Console.WriteLine($"camera gateways: IPv4 {string.Join(", ", camera.Ipv4Gateways)}; IPv6 {string.Join(", ", camera.Ipv6Gateways)}");
        }
    }
}
