/*
 * Checks how the driver answers stream URI and metadata streaming capability inquiries for the
 * camera from Harness.NewCamera, with only Media1 or only Media2 allowed. Each test registers the
 * media profiles it needs with WithProfile, connects a feature factory, and creates inquirers from
 * an identity. The factory is disposed at the end of each using block. Expected URIs are built
 * from camera.Host, the profile token and a query that depends on the media version and connection
 * type. camera.Requests shows whether any request reached the camera.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Xunit;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// Live stream URIs and metadata streaming capabilities, over Media1 and Media2.
    /// </summary>
    public class StreamingTests
    {
        /// <summary>
        /// Shares the video source "camera" with s_video; its profile token "metadata" is the one
        /// the tests register with WithProfile.
        /// </summary>
        private static readonly MetadataProfileIdentity s_metadata = new MetadataProfileIdentity(Harness.VideoSource("camera"), new MediaProfileToken("metadata"), new MetadataConfigurationToken("metadata-config"));

        /// <summary>
        /// The view at index 0 of the "camera" video source, streamed through profile "video";
        /// InquireVideoStreamUri inquires through this identity.
        /// </summary>
        private static readonly VideoEncodingProfileIdentity s_video = new VideoEncodingProfileIdentity(new ViewIdentity(Harness.VideoSource("camera"), new ZeroBasedIndex(0)), new MediaProfileToken("video"));

        /// <summary>
        /// One source of each kind that has a live stream, with the media profile it streams.
        /// </summary>
        private static readonly (Identity Identity, string ProfileToken)[] s_sources =
        {
            (s_video, "video"),
            (new AudioSourceIdentity(Harness.Device, new AudioSourceToken("microphone"), new AudioSourceConfigurationToken("microphone-config"), new AudioEncoderConfigurationToken("microphone-encoder"), new MediaProfileToken("audio-in")), "audio-in"),
            (new AudioOutputIdentity(Harness.Device, new AudioOutputToken("speaker"), new AudioOutputConfigurationToken("speaker-config"), new AudioDecoderConfigurationToken("speaker-decoder"), new MediaProfileToken("audio-out")), "audio-out"),
            (s_metadata, "metadata"),
        };

        /// <summary>
        /// Each row allows exactly one media version: plainQuery is what a Tcp inquiry yields under
        /// rtsp, and secureQuery is what a LantedorLowLatencyMulticast inquiry yields under rtsps.
        /// </summary>
        [Theory]
        [InlineData(true, false, "?stream=RTPUnicast&transport=RTSP", "?transport=RTPS_LowLatency_UDP")]
        [InlineData(false, true, "?protocol=RTSP", "?protocol=RTPS_LowLatency_UDP")]
        public async Task InquiresTheLiveStreamUriOfEachSource(bool isMedia1Allowed, bool isMedia2Allowed, string plainQuery, string secureQuery)
        {
            var (camera, parameters) = Harness.NewCamera();
            // All four profiles are registered before connecting, each on video source "camera",
            // so every source in s_sources has a profile to stream.
            foreach (var source in s_sources)
            {
                camera.WithProfile(source.ProfileToken, "camera");
            }
            using (IFeatureFactory factory = Harness.Connect(parameters, isMedia1Allowed, isMedia2Allowed))
            {
                foreach (var source in s_sources)
                {
                    var inquirer = await factory.Create<IStreamUriInquirer>(source.Identity);

                    Assert.Equal(new Uri($"rtsp://{camera.Host}/profiles/{source.ProfileToken}{plainQuery}"),
                                 await inquirer.InquireAsync(new StreamParameters(ConnectionType.Tcp), CancellationToken.None));
                    Assert.Equal(new Uri($"rtsps://{camera.Host}/profiles/{source.ProfileToken}{secureQuery}"),
                                 await inquirer.InquireAsync(new StreamParameters(ConnectionType.LantedorLowLatencyMulticast), CancellationToken.None));
                }
            }
        }

        /// <summary>
        /// The rows cover all four combinations of media version and whether the profile offers
        /// RTSP over HTTP.
        /// </summary>
        [Theory]
        [InlineData(true, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, false)]
        [InlineData(false, true, true)]
        public async Task InquiresTheMetadataStreamingCapabilities(bool isMedia1Allowed, bool isMedia2Allowed, bool offersRtspOverHttp)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.WithProfile("metadata", "camera").OffersRtspOverHttp = offersRtspOverHttp;
            using (IFeatureFactory factory = Harness.Connect(parameters, isMedia1Allowed, isMedia2Allowed))
            {
                var inquirer = await factory.Create<IMetadataStreamingCapabilitiesInquirer>(s_metadata);

                MetadataStreamingCapabilities capabilities = await inquirer.InquireAsync(CancellationToken.None);

                // Assert.Equal compares the sequences element by element, so the order of
                // connection types reported is part of what is checked.
                var expected = offersRtspOverHttp
                    ? new[] { ConnectionType.Tcp, ConnectionType.TcpOverHttpWithTls, ConnectionType.HttpUnicast }
                    : new[] { ConnectionType.Tcp };
                Assert.Equal(expected, capabilities.SupportedConnectionTypes);
            }
        }

        /// <summary>
        /// TcpOverHttpWithTls and HttpUnicast expect the same http URI in both media versions, and
        /// UdpMulticast is the only row that expects a multicast query.
        /// </summary>
        [Theory]
        [InlineData(ConnectionType.Udp, "rtsp", "?stream=RTPUnicast&transport=UDP", "?protocol=RtspUnicast")]
        [InlineData(ConnectionType.Tcp, "rtsp", "?stream=RTPUnicast&transport=RTSP", "?protocol=RTSP")]
        [InlineData(ConnectionType.TcpOverHttpWithTls, "http", "?stream=RTPUnicast&transport=HTTP", "?protocol=RtspOverHttp")]
        [InlineData(ConnectionType.HttpUnicast, "http", "?stream=RTPUnicast&transport=HTTP", "?protocol=RtspOverHttp")]
        [InlineData(ConnectionType.UdpMulticast, "rtsp", "?stream=RTPMulticast&transport=UDP", "?protocol=RtspMulticast")]
        public async Task AsksTheCameraForTheTransportOfEachConnectionType(ConnectionType connectionType, string scheme, string media1Query, string media2Query)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.WithProfile("video", "camera").OffersRtspOverHttp = true;

            // The same connection type is inquired over two separate connections: first with only
            // Media1 allowed, then with only Media2.
            Assert.Equal(new Uri($"{scheme}://{camera.Host}/profiles/video{media1Query}"), await InquireVideoStreamUri(parameters, true, connectionType));
            Assert.Equal(new Uri($"{scheme}://{camera.Host}/profiles/video{media2Query}"), await InquireVideoStreamUri(parameters, false, connectionType));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RefusesAConnectionTypeWithNoOnvifEquivalent(bool isMedia1)
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.WithProfile("video", "camera");

            // ConnectionType.Rtsp is refused with InvalidParameterException in both media
            // versions, and the next line shows the refusal comes before any GetStreamUri request.
            await Assert.ThrowsAsync<InvalidParameterException>(() => InquireVideoStreamUri(parameters, isMedia1, ConnectionType.Rtsp));
            Assert.DoesNotContain("GetStreamUri", camera.Requests);
        }

        [Fact]
        public async Task RefusesWithoutAMediaServiceOrAStream()
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.WithProfile("metadata", "camera").OffersRtspOverHttp = true;
            // Connects without the media flags; the refusals below show that neither inquiry can
            // be served over this connection, even though the profile exists.
            using (IFeatureFactory factory = Harness.Connect(parameters))
            {
                var streamUriInquirer = await factory.Create<IStreamUriInquirer>(s_metadata);
                var capabilitiesInquirer = await factory.Create<IMetadataStreamingCapabilitiesInquirer>(s_metadata);

                await Assert.ThrowsAsync<FeatureNotSupportedException>(() => streamUriInquirer.InquireAsync(new StreamParameters(ConnectionType.Tcp), CancellationToken.None));
                await Assert.ThrowsAsync<FeatureNotSupportedException>(() => capabilitiesInquirer.InquireAsync(CancellationToken.None));
                // Neither refusal sent any request to the camera.
                Assert.Empty(camera.Requests);

                // The device identity alone has no stream. The FeatureNotSupportedException may
                // arrive wrapped in other exceptions, so the whole chain of inner exceptions is
                // searched.
                Exception failure = await Record.ExceptionAsync(() => factory.Create<IStreamUriInquirer>(Harness.Device));
                Assert.Contains(Causes(failure), cause => cause is FeatureNotSupportedException);
            }
        }

        /// <summary>
        /// Opens a connection with exactly one media version allowed, runs one inquiry, and
        /// disposes the factory before returning the URI.
        /// </summary>
        private static async Task<Uri> InquireVideoStreamUri(ConnectionParameters parameters, bool isMedia1, ConnectionType connectionType)
        {
            using (IFeatureFactory factory = Harness.Connect(parameters, isMedia1, !isMedia1))
            {
                var inquirer = await factory.Create<IStreamUriInquirer>(s_video);
                return await inquirer.InquireAsync(new StreamParameters(connectionType), CancellationToken.None);
            }
        }

        /// <summary>
        /// The exception and every inner exception under it.
        /// </summary>
        private static IEnumerable<Exception> Causes(Exception exception)
        {
            // Follows InnerException until it is null, starting with the exception itself; a null
            // argument yields nothing.
            for (Exception cause = exception; cause != null; cause = cause.InnerException)
            {
                yield return cause;
            }
        }
    }
}
