/*
 * Checks recording playback URIs and the search for recorded sequences. InquireSequencesAsync
 * connects and asks for the sequences of video source vs1 between 10:00:00.600 and 12:00:00.900 on
 * a fixed day, and NewRecordingCamera puts rec1's spans around that range. Lower-level tests call
 * SequenceBoundaryQuerier, ConvertToSequenceBoundaries and BoundariesToSequencesConverter
 * directly. Together they show how FindEvents results become start and end boundaries and then
 * closed sequences. The camera's request log shows the order of FindRecordings and FindEvents and
 * when FindEvents is retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Search;
using Lantedor.DeviceIntegration.Stubs;
using Xunit;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Tests
{
    /// <summary>
    /// The playback address of a recording, and the recorded sequences of a video source.
    /// </summary>
    public class RecordingTests
    {
        [Fact]
        public async Task InquiresThePlaybackUriOfARecording()
        {
            var (camera, parameters) = Harness.NewCamera();
            camera.Recordings.Add(new StandInRecording("rec1", "p1", "video"));
            using (IFeatureFactory factory = Harness.Connect(parameters))
            {
                IStreamUriInquirer inquirer = await factory.Create<IStreamUriInquirer>(new RecordingIdentity(Harness.Device, new RecordingToken("rec1")));

                // RTSP gives an rtsp URI with stream=RTPUnicast; secure streaming on the next line
                // gives rtsps with the RTPS_Reliable_RTP transport.
                Assert.Equal(new Uri($"rtsp://{camera.Host}/recordings/rec1?stream=RTPUnicast"), await inquirer.InquireAsync(new StreamParameters(ConnectionType.Rtsp), CancellationToken.None));
                Assert.Equal(new Uri($"rtsps://{camera.Host}/recordings/rec1?transport=RTPS_Reliable_RTP"), await inquirer.InquireAsync(new StreamParameters(ConnectionType.LantedorSecureStreaming), CancellationToken.None));
                // Connection types without a mapping, such as UDP, throw NotSupportedException.
                await Assert.ThrowsAsync<NotSupportedException>(() => inquirer.InquireAsync(new StreamParameters(ConnectionType.Udp), CancellationToken.None));
            }
        }

        [Fact]
        public async Task InquiresTheRecordedSequencesOfAVideoSource()
        {
            var (_, parameters) = NewRecordingCamera();
            var (emptyCamera, emptyParameters) = Harness.NewCamera();
            // Same profiles but no recordings, so the same search returns nothing.
            emptyCamera.WithProfile("p1", "vs1").WithProfile("p2", "vs2");

            // Traced: 8:00–9:00 is outside the range; 9:30–10:15:30.250 is reported from 10:00,
            // the request start without its 600 ms; the open span from 11:30 ends at 12:00, the
            // request end without its 900 ms; rec2 records vs2 and is left out.
            Assert.Equal(ExpectedSequences(), await InquireSequencesAsync(parameters));
            Assert.Empty(await InquireSequencesAsync(emptyParameters));
        }

        [Fact]
        public async Task SearchesTheRecordingsFirstInConformanceMode()
        {
            var (camera, parameters) = NewRecordingCamera();
            // Reset to null in the finally so later tests run outside conformance mode.
            Environment.SetEnvironmentVariable("OnvifConformanceMode", "true");
            try
            {
                Assert.Equal(ExpectedSequences(), await InquireSequencesAsync(parameters));
            }
            finally
            {
                Environment.SetEnvironmentVariable("OnvifConformanceMode", null);
            }
            // The index of FindRecordings must be at least 0 and below the first FindEvents, so it
            // was sent, and sent first.
            Assert.InRange(camera.Requests.IndexOf("FindRecordings"), 0, camera.Requests.IndexOf("FindEvents") - 1);
        }

        [Fact]
        public async Task RetriesOnlyABadRequestWithoutTheIncludedSources()
        {
            var (camera, parameters) = NewRecordingCamera();
            // Built on the protocol's client factory directly, without going through the driver.
            var querier = new SequenceBoundaryQuerier(Harness.ClientFactory(parameters));
            // The camera does not know the source token "unknown", so the first FindEvents is
            // refused as a bad request.
            SearchScope scope = ScopeBuilder.Build(new[] { new SourceReference { Token = "unknown" } });
            var range = new TimeRange(At(10, 30), At(11, 0));

            List<SequenceBoundary> boundaries = await querier.GetSequenceBoundariesAsync(range, scope, CancellationToken.None);

            // Both recordings overlap 10:30–11:00, and all start boundaries come before all end
            // boundaries.
            Assert.Equal(new[] { ("rec1", true), ("rec2", true), ("rec1", false), ("rec2", false) },
                         boundaries.Select(boundary => (boundary.SequenceKey.RecordingToken.Token, boundary.IsStartSequence)));
            // Two FindEvents: the refused one and one retry without the included sources.
            Assert.Equal(2, camera.Requests.Count(request => request == "FindEvents"));
            // The retry leaves the caller's scope unchanged.
            Assert.Equal("unknown", scope.IncludedSources.Single().Token);

            camera.FailingRequests.Add("FindEvents");
            var exception = await Assert.ThrowsAsync<NetworkException>(() => querier.GetSequenceBoundariesAsync(range, scope, CancellationToken.None));
            Assert.Equal(NetworkStatusCode.CommunicationProblem, exception.ExceptionCode);
            // A failure reported as CommunicationProblem is not retried: exactly one more
            // FindEvents is sent.
            Assert.Equal(3, camera.Requests.Count(request => request == "FindEvents"));
        }

        [Fact]
        public void SkipsUnreadableEventsAndReadsIsDataPresentOneAndZero()
        {
            // Only the first and last events are readable; the others are null, lack a track
            // token, carry "maybe" or no IsDataPresent, have no Event, or hold a message element
            // that is not a Message.
            var events = new List<FindEventResult>
            {
                Event("video", At(10, 0), "1"),
                null,
                Event(null, At(10, 1), "true"),
                Event("video", At(10, 2), "maybe"),
                Event("video", At(10, 3), null),
                new FindEventResult { RecordingToken = "rec1", TrackToken = "video", Time = At(10, 4) },
                new FindEventResult { RecordingToken = "rec1", TrackToken = "video", Time = At(10, 5), Event = new NotificationMessageHolderType { Message = new XmlDocument().CreateElement("Other") } },
                Event("video", At(10, 6), "0"),
            };

            List<SequenceBoundary> boundaries = events.ConvertToSequenceBoundaries();

            // "1" reads as a start and "0" as an end.
            Assert.Equal(new[] { (At(10, 0), true), (At(10, 6), false) }, boundaries.Select(boundary => (boundary.Time, boundary.IsStartSequence)));
        }

        [Fact]
        public void ClosesAStartWithoutAnEndAndDropsAnEndWithoutAStart()
        {
            var video = new SequenceKey(new RecordingToken("rec1"), new TrackToken("video"));
            var audio = new SequenceKey(new RecordingToken("rec1"), new TrackToken("audio"));
            // The audio track ends without a start and is dropped; the video track starts without
            // an end and is closed at the time passed in, 11:00.
            var boundaries = new List<SequenceBoundary> { new SequenceBoundary(audio, At(10, 0), false), new SequenceBoundary(video, At(10, 30), true) };

            OnvifSequence sequence = Assert.Single(new BoundariesToSequencesConverter().ConvertBoundariesAndCompleteSequences(boundaries, At(11, 0)));

            Assert.Equal(("video", At(10, 30), At(11, 0)), (sequence.TrackToken.Token, sequence.StartTime, sequence.EndTime));
        }

        private static DateTime At(int hour, int minute, int second = 0, int millisecond = 0)
        {
            // A fixed UTC date keeps every compared time exact.
            return new DateTime(2024, 5, 6, hour, minute, second, millisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// A camera with two video sources, each recorded by its own profile; the spans of vs1 lie around
        /// the range that <see cref="InquireSequencesAsync"/> asks for.
        /// </summary>
        private static (StandInCamera Camera, ConnectionParameters Parameters) NewRecordingCamera()
        {
            var (camera, parameters) = Harness.NewCamera();
            // p1 records vs1 and p2 records vs2, which ties rec1 to vs1 and rec2 to vs2.
            camera.WithProfile("p1", "vs1").WithProfile("p2", "vs2");
            var first = new StandInRecording("rec1", "p1", "video");
            first.Spans.Add((At(8, 0), At(9, 0)));
            first.Spans.Add((At(9, 30), At(10, 15, 30, 250)));
            first.Spans.Add((At(10, 30), At(11, 0)));
            // A null end means the recording is still going.
            first.Spans.Add((At(11, 30), null));
            var second = new StandInRecording("rec2", "p2", "video");
            second.Spans.Add((At(10, 0), At(11, 0)));
            camera.Recordings.Add(first);
            camera.Recordings.Add(second);
            return (camera, parameters);
        }

        private static (DateTime, DateTime, string)[] ExpectedSequences()
        {
            // FileName is expected as recording token, track token and the span's start and end in
            // DateTime's default text form.
            return new[] { (At(10, 0), At(10, 15, 30, 250)), (At(10, 30), At(11, 0)), (At(11, 30), At(12, 0)) }
                   .Select(span => (span.Item1, span.Item2, $"recording=rec1;track=video;time={span.Item1}-{span.Item2}"))
                   .ToArray();
        }

        private static async Task<(DateTime, DateTime, string)[]> InquireSequencesAsync(ConnectionParameters parameters)
        {
            using (IFeatureFactory factory = Harness.Connect(parameters))
            {
                IRecordingSequenceInquirer inquirer = await factory.Create<IRecordingSequenceInquirer>(Harness.VideoSource("vs1"));
                IReadOnlyCollection<Sequence> sequences = await inquirer.InquireAsync(At(10, 0, 0, 600), At(12, 0, 0, 900), CancellationToken.None);
                return sequences.Select(sequence => (sequence.StartTime, sequence.EndTime, sequence.FileName)).ToArray();
            }
        }

        private static FindEventResult Event(string trackToken, DateTime time, string isDataPresent)
        {
            // With null, the message has no IsDataPresent item at all, which is different from an
            // empty value.
            var message = new Message
            {
                Data = new ItemList { SimpleItem = isDataPresent == null ? new ItemListSimpleItem[0] : new[] { new ItemListSimpleItem { Name = "IsDataPresent", Value = isDataPresent } } },
            };
            return new FindEventResult { RecordingToken = "rec1", TrackToken = trackToken, Time = time, Event = new NotificationMessageHolderType { Message = new XmlSerializer<Message>().Serialize(message) } };
        }
    }
}
