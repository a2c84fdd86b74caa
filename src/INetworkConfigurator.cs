using System.Threading.Tasks;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// This interface stands for the gateway configurator
    /// </summary>
    public interface INetworkConfigurator
    {
        /// <summary>
        ///     Configure the device's gateway address
        /// </summary>
        /// <param name="isIpv4Address">Boolean representing if the address is Ipv4 or Ipv6 (true -> Ipv4, false -> Ipv6) </param>
        /// <param name="addressToSet">Value of the IPV4 address (ex: "127.22.156.24"), No precision required if its an Ipv6 </param>
        Task ConfigureGatewayAsync(bool isIpv4Address, string addressToSet);
    }
}
