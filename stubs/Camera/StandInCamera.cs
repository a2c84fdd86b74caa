// Stand-in camera (see README.md): a device is not rebuilt here. This class holds the state of one
// camera, set by its caller, and the StandInClient of the files beside it answers every call from that state.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Stubs
{
    /// <summary>
    /// A camera put at an address. The clients that <c>OnvifProtocol.Create</c> binds to that address
    /// read and change its state; with no camera there, every call throws <see cref="NetworkException"/>.
    /// </summary>
    public sealed partial class StandInCamera
    {
        private static readonly ConcurrentDictionary<string, StandInCamera> s_cameras = new ConcurrentDictionary<string, StandInCamera>();

        private readonly object m_lock = new object();

        private StandInCamera(string host)
        {
            Host = host;
        }

        /// <summary>
        /// The host that the camera's stream addresses name.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// The name of every request the camera received, in order.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// Names of requests that the camera refuses with a communication problem.
        /// </summary>
        public HashSet<string> FailingRequests { get; } = new HashSet<string>();

        /// <summary>
        /// Puts a new camera at <paramref name="address"/>, replacing any camera there.
        /// </summary>
        public static StandInCamera PutAt(string address)
        {
            var camera = new StandInCamera(address);
            s_cameras[address] = camera;
            return camera;
        }

        /// <summary>
        /// Takes the camera away from <paramref name="address"/>.
        /// </summary>
        public static void RemoveFrom(string address)
        {
            s_cameras.TryRemove(address, out _);
        }

        /// <summary>
        /// Runs <paramref name="request"/> on the camera at <paramref name="address"/>, under the
        /// camera's lock, after logging it under <paramref name="requestName"/>.
        /// </summary>
        internal static T Answer<T>(string address, string requestName, System.Func<StandInCamera, T> request)
        {
            if (!s_cameras.TryGetValue(address, out StandInCamera camera))
            {
                throw new NetworkException(NetworkStatusCode.CommunicationProblem, $"No camera answers at {address}.");
            }
            lock (camera.m_lock)
            {
                camera.Requests.Add(requestName);
                if (camera.FailingRequests.Contains(requestName))
                {
                    throw new NetworkException(NetworkStatusCode.CommunicationProblem, $"The camera at {address} failed {requestName}.");
                }
                return request(camera);
            }
        }

        internal static NetworkException BadRequest(string message)
        {
            return new NetworkException(NetworkStatusCode.BadRequest, message);
        }
    }
}
