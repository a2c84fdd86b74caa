/*
 * Checks the pattern features for the PTZ identity s_ptz, whose media profile token "profile-1"
 * selects the camera's pattern set. The inquirer reports that profile's pattern count. The
 * executor records, stops, runs and clears a pattern, and the camera's own state shows each step.
 * Running a pattern number the profile lacks surfaces the camera's error unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Stubs;
using Xunit;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// The PTZ patterns of one media profile.
    /// </summary>
    public class PtzPatternTests
    {
        /// <summary>
        /// The media profile token "profile-1" is the key into camera.Patterns, so other profiles
        /// on the camera are ignored.
        /// </summary>
        private static readonly PtzIdentity s_ptz = new PtzIdentity(Harness.VideoSource("video-1"), new PtzNodeToken("node-1"), new PtzConfigurationToken("ptz-1"), new MediaProfileToken("profile-1"));

        [Fact]
        public async Task InquiresThePatternCountOfTheProfile()
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.Patterns["profile-1"] = new StandInPatterns(5);
            // A second profile with a different count; the expected 5, rather than 3 or 8, shows
            // only profile-1 is counted.
            camera.Patterns["profile-2"] = new StandInPatterns(3);

            var inquirer = await Harness.Connect(parameters).Create<IPatternCapabilitiesInquirer>(s_ptz);
            PatternCapabilities capabilities = await inquirer.InquireAsync(CancellationToken.None);

            Assert.Equal(5u, capabilities.NumberOfPatterns);
        }

        [Fact]
        public async Task RecordsRunsAndClearsAPattern()
        {
            var (camera, parameters) = Harness.NewCamera();
            var patterns = camera.Patterns["profile-1"] = new StandInPatterns(3);
            var executor = await Harness.Connect(parameters).Create<IPatternExecutor>(s_ptz);
            // Pattern number 2, inside the three patterns the profile has.
            var pattern = new Pattern(2);

            await executor.StartRecordingAsync(pattern, CancellationToken.None);
            Assert.Equal(2, patterns.BeingRecorded);

            await executor.StopRecordingAsync(pattern, CancellationToken.None);
            Assert.Null(patterns.BeingRecorded);
            // Stopping clears BeingRecorded and leaves pattern 2 in the recorded list.
            Assert.Equal(new[] { 2 }, patterns.Recorded);

            await executor.RunAsync(pattern, CancellationToken.None);
            Assert.Equal(2, patterns.Running);

            await executor.ClearAsync(pattern, CancellationToken.None);
            // Clearing removes the pattern from the recorded list and also stops it running.
            Assert.Empty(patterns.Recorded);
            Assert.Null(patterns.Running);
        }

        [Fact]
        public async Task SurfacesTheCameraErrorForAPatternItLacks()
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.Patterns["profile-1"] = new StandInPatterns(3);
            var executor = await Harness.Connect(parameters).Create<IPatternExecutor>(s_ptz);

            // Pattern 4 does not exist on a profile with three patterns.
            var error = await Assert.ThrowsAsync<NetworkException>(() => executor.RunAsync(new Pattern(4), CancellationToken.None));

            Assert.Equal(NetworkStatusCode.BadRequest, error.ExceptionCode);
            // A single RunPattern request: the driver sends no check beforehand and reports the
            // camera's BadRequest.
            Assert.Equal("RunPattern", Assert.Single(camera.Requests));
        }
    }
}
