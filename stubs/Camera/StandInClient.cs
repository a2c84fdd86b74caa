// Stand-in camera (see README.md): the service clients of the stand-in camera, one class for every
// client interface; each area of the camera adds its calls in a file of its own.
using System;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Stubs
{
    /// <summary>
    /// Hands out clients bound to the camera at one address.
    /// </summary>
    internal sealed class StandInClientFactory : IOnvifClientFactory
    {
        private readonly string m_address;

        public StandInClientFactory(string address)
        {
            m_address = address;
        }

        public Task<TClient> CreateAsync<TClient>() where TClient : class, IDisposable
        {
            if (!(new StandInClient(m_address) is TClient client))
            {
                throw new NotSupportedException($"The stand-in camera has no {typeof(TClient).Name}.");
            }
            return Task.FromResult(client);
        }

        public IDeviceClient CreateDeviceClient()
        {
            return new StandInClient(m_address);
        }
    }

    /// <summary>
    /// A client of the camera at one address; each call is answered from the camera's state.
    /// </summary>
    internal sealed partial class StandInClient
    {
        private readonly string m_address;

        public StandInClient(string address)
        {
            m_address = address;
        }

        public void Dispose()
        {
        }

        private Task<T> Answer<T>(string requestName, Func<StandInCamera, T> request)
        {
            return Task.FromResult(StandInCamera.Answer(m_address, requestName, request));
        }

        private Task Answer(string requestName, Action<StandInCamera> request)
        {
            return Answer(requestName, camera =>
            {
                request(camera);
                return true;
            });
        }
    }
}
