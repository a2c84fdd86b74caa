using System;

using Autofac;

using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// <see cref="IDriverBootstrap"/> implementation for the Onvif driver.
    /// </summary>
    public sealed class DriverBootstrap : IDriverBootstrap
    {
        /// <summary>
        /// Root container for the whole driver. Every feature factory gets its own child lifetime
        /// scope from it, so disposing this container also tears down any scopes still open.
        /// </summary>
        private readonly IContainer m_container;
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverBootstrap"/> class.
        /// </summary>
        public DriverBootstrap()
        {
            // Settings are read once per bootstrap instance. Configuration changes need a new
            // bootstrap to take effect.
            DriverConfiguration configuration = YamlConfigurationProvider.GetConfiguration<DriverConfiguration>();

            ContainerBuilder builder = new ContainerBuilder(configuration);
            m_container = builder.Build();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            m_container.Dispose();
        }

        /// <summary>
        /// Creates a feature factory for the Onvif driver.
        /// </summary>
        /// <param name="connectParams">Parameters used to connect the device.</param>
        /// <returns>A concrete <see cref="IFeatureFactory"/>.</returns>
        /// <exception cref="NotSupportedException">If it fails to resolve a feature factory with the given connection parameters.</exception>
        public IFeatureFactory CreateFeatureFactory(ConnectionParameters connectParams)
        {
            // On success the scope is not disposed here. The resolved factory takes it over and
            // disposes it in its own Dispose, so callers must dispose the factory.
            ILifetimeScope scope = m_container.BeginLifetimeScope();

            try
            {
                // This resolves the client factory with the connection parameters inside this
                // scope, before any feature resolves it. Its result is discarded, but the scope
                // keeps the instance for later resolutions. Resolving the feature factory first
                // would build the client without these parameters.
                scope.Resolve<IOnvifClientFactory>(new TypedParameter(typeof(ConnectionParameters), connectParams));
                return scope.Resolve<IFeatureFactory>();
            }
            catch (Exception ex)
            {
                // Disposing the scope on failure releases whatever was partly created. Without
                // this the scope would stay open until the container is disposed.
                scope.Dispose();
                throw new NotSupportedException("Failed to resolve feature factory.", ex);
            }
        }

        /// <inheritdoc/>
        public DeviceDiscoveryCapabilities GetDeviceDiscoveryCapabilities()
        {
            // All six discovery capabilities are reported as unsupported.
            return new DeviceDiscoveryCapabilities(false, false, false, false, false, false);
        }
    }
}
