using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Driver configuration parameters
	/// </summary>
	public class DriverConfiguration
	{
		/// <summary>
		/// Instantiates driver configuration with all default values.
		/// </summary>
		public DriverConfiguration() { }

		/// <summary>
		/// Instantiates driver configuration with provided parameters.
		/// </summary>
		public DriverConfiguration(HttpClientConfiguration httpClientConfiguration, ServicePointConfiguration servicePointConfiguration, SessionConfiguration sessionConfiguration, NetworkBindingConfiguration networkBindingConfiguration)
		{
			// All four parts are required here, unlike the parameterless constructor, which falls
			// back to the property defaults.
			Guard.ArgumentNotNull(httpClientConfiguration, nameof(httpClientConfiguration));
			Guard.ArgumentNotNull(servicePointConfiguration, nameof(servicePointConfiguration));
			Guard.ArgumentNotNull(sessionConfiguration, nameof(sessionConfiguration));
			Guard.ArgumentNotNull(networkBindingConfiguration, nameof(networkBindingConfiguration));

			// These assignments replace the property initializers, so service point settings
			// passed here never apply because that property has no setter and keeps its
			// initializer.
			HttpClientConfiguration = httpClientConfiguration;
			ServicePointConfiguration = servicePointConfiguration;
			SessionConfiguration = sessionConfiguration;
			NetworkBindingConfiguration = networkBindingConfiguration;
		}

		/// <summary>
		/// Only the conformance flag is set; the HTTP client, service point, session and network
		/// binding settings keep their defaults.
		/// </summary>
		public DriverConfiguration(bool isOnvifConformantMode)
		{
			// Overrides the default taken from DriverSettings.OnvifConformanceMode.
			IsOnvifConformantMode = isOnvifConformantMode;
		}

		/// <summary>
		/// <see cref="HttpClientConfiguration"/>
		/// </summary>
		public HttpClientConfiguration HttpClientConfiguration { get; private set; } = new HttpClientConfiguration();

		/// <summary>
		/// <see cref="ServicePointConfiguration"/>
		/// </summary>
		public ServicePointConfiguration ServicePointConfiguration { get; } = new ServicePointConfiguration()
																			  .WithConnectionLimit(DriverSettings.OnvifServicePointConnectionLimit)
																			  .WithExpect100Continue(DriverSettings.OnvifServicePointExpect100Continue);

		/// <summary>
		/// <see cref="SessionConfiguration"/>
		/// </summary>
		public SessionConfiguration SessionConfiguration { get; private set; } = new SessionConfiguration();

		/// <summary>
		/// <see cref="NetworkBindingConfiguration"/>
		/// </summary>
		public NetworkBindingConfiguration NetworkBindingConfiguration { get; private set; } = new NetworkBindingConfiguration();

                /// <summary>
                /// Indicate if we must customized media responses to be better suited for NVRs like Dahua and HikVision
                /// </summary>
                public bool IsOnvifConformantMode { get; private set; } = DriverSettings.OnvifConformanceMode;
        }
}
