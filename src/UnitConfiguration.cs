/*
 * Holds the unit's media settings; the parameterless constructor keeps a new MediaConfiguration,
 * where both media flags start false.
 */
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Holds all configuration parameters
	/// </summary>
	internal class UnitConfiguration
	{
		public UnitConfiguration()
		{}

		public UnitConfiguration(MediaConfiguration mediaConfiguration)
		{
			// A null argument is stored as is, replacing the default instance.
			MediaConfiguration = mediaConfiguration;
		}

		public MediaConfiguration MediaConfiguration { get; set; } = new MediaConfiguration();
	}
}
