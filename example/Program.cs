using System;
using System.Threading;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Onvif;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Stubs;

namespace Lantedor.DeviceIntegration.Drivers.Onvif.Example
{
    /// <summary>
    /// Does the host's part: puts a stand-in camera on this machine, loads the driver and connects it.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            const string address = "localhost:8080";
            StandInCamera.PutAt(address);
            try
            {
                using (var bootstrap = new DriverBootstrap())
                using (IFeatureFactory factory = bootstrap.CreateFeatureFactory(new ConnectionParameters(address)))
                {
                    IXmlInjector injector = factory.CreateAsync<IXmlInjector>(CancellationToken.None).Result;
                    injector.SetMedia2Allowed(true);
                    Console.WriteLine($"J4 media service version: {factory.CreateAsync<IMediaServiceVersionInquirer>(CancellationToken.None).Result.InquireAsync(CancellationToken.None).Result}");
                }
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                return 1;
            }
        }
    }
}
