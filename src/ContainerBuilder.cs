/*
 * Builds the Autofac container for the ONVIF driver from one DriverConfiguration. Build registers
 * a single OnvifProtocol, either built from the stored sub-configurations or the one passed to
 * WithOnvifProtocol, then a client factory made by that protocol, the configuration objects, the
 * feature classes, the feature factory and an XML deserializer, and finally builds the container.
 * WithOnvifProtocol must be called before Build to change which protocol Build registers.
 */
using Autofac;
using Autofac.Core;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Utilities;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Configuration;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Class responsible for generating the main <see cref="IContainer"/> of the ONVIF Driver.
    /// </summary>
    internal class ContainerBuilder
    {
        #region Fields
        /// <summary>
        /// The sub-configuration references are taken from the DriverConfiguration once, in the
        /// constructor, so replacing them on that object afterwards does not change what this
        /// builder registers.
        /// </summary>
        private readonly SessionConfiguration m_sessionConfiguration;
        private readonly ServicePointConfiguration m_servicePointConfiguration;
        private readonly HttpClientConfiguration m_httpClientConfiguration;

        private readonly NetworkBindingConfiguration m_networkBindingConfiguration;

        private readonly DriverConfiguration m_driverConfiguration;

        /// <summary>
        /// This attribute is intended to be used only for testing purpose.
        /// </summary>
        private OnvifProtocol m_injectedProtocol;
        #endregion

        /// <summary>
        /// Constructor which takes the <see cref="DriverConfiguration"/>.
        /// </summary>
        /// <param name="driverConfiguration">Parameters defined by the user that should overrides the default configurations.</param>
        public ContainerBuilder(DriverConfiguration driverConfiguration)
        {
            Guard.ArgumentNotNull(driverConfiguration, "driverConfiguration");

            m_sessionConfiguration = driverConfiguration.SessionConfiguration;
            m_servicePointConfiguration = driverConfiguration.ServicePointConfiguration;
            m_httpClientConfiguration = driverConfiguration.HttpClientConfiguration;
            m_networkBindingConfiguration = driverConfiguration.NetworkBindingConfiguration;
            m_driverConfiguration = driverConfiguration;
        }

        /// <summary>
        /// Builds the ONVIF Driver <see cref="IContainer"/>.
        /// </summary>
        /// <returns>The built <see cref="IContainer"/>.</returns>
        public IContainer Build()
        {
            var containerBuilder = new Autofac.ContainerBuilder();

            // With no injected protocol, the delegate creates the OnvifProtocol on first
            // resolution, and SingleInstance makes every scope of the container share that one
            // object.
            if (m_injectedProtocol == null)
            {
                containerBuilder.Register(ctx => new OnvifProtocol(
                    m_httpClientConfiguration,
                    m_sessionConfiguration,
                    m_servicePointConfiguration,
                    m_networkBindingConfiguration)).AsSelf().SingleInstance();
            }
            else
            {
                // The injected instance is handed out as it is; because the delegate returns
                // OnvifProtocol, it is exposed as that type, which the client factory registration
                // below resolves.
                containerBuilder.Register(context => m_injectedProtocol).SingleInstance();
            }

            // Each resolution must pass a ConnectionParameters as a typed parameter, which goes to
            // OnvifProtocol.Create. The factory is kept per lifetime scope, so later resolutions
            // in the same scope get the first factory whatever parameters they pass.
            containerBuilder
                .Register((context, parameters) => context.Resolve<OnvifProtocol>().Create(parameters.TypedAs<ConnectionParameters>()))
                .As<IOnvifClientFactory>()
                .InstancePerLifetimeScope();

            RegisterConfigurations(containerBuilder);
            RegisterFeatures(containerBuilder);
            RegisterFeatureFactory(containerBuilder);
            RegisterDeserializers(containerBuilder);
            // Order matters only where two registrations expose the same service, in which case
            // Autofac uses the last one registered.
            return containerBuilder.Build();
        }

        /// <summary>
        /// In test environment, it can be useful to override the <see cref="OnvifProtocol"/>.
        /// </summary>
        /// <param name="onvifProtocol">The <see cref="OnvifProtocol"/> to inject.</param>
        /// <returns>Itself.</returns>
        public ContainerBuilder WithOnvifProtocol(OnvifProtocol onvifProtocol)
        {
            // Passing null makes Build fall back to a protocol built from the configuration.
            m_injectedProtocol = onvifProtocol;

            return this;
        }

        private static void RegisterFeatures(Autofac.ContainerBuilder containerBuilder)
        {
            containerBuilder
                .RegisterType<MotionRulesConfigurator>()
                .As<IMotionRulesConfigurator>()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterType<NtpSettingsConfigurator>()
                .As<INtpSettingsConfigurator>()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterType<NtpActivator>()
                .As<INtpActivator>()
                .InstancePerLifetimeScope();

            // Each type and interface pair the provider returns for this assembly is registered
            // with Autofac's default lifetime, a new instance per resolution.
            // TimeServerConfigurator, one of the classes marked with FeatureImplementation,
            // depends on the NTP configurator and activator registered above.
            foreach (var featureImplementation in FeatureImplementationProvider.GetFromAssembly(System.Reflection.Assembly.GetExecutingAssembly()))
            {
                containerBuilder.RegisterType(featureImplementation.FeatureType).As(featureImplementation.InterfaceType);
            }

            RegisterPlaybackFeatures(containerBuilder);
        }

        private static void RegisterPlaybackFeatures(Autofac.ContainerBuilder containerBuilder)
        {
            containerBuilder
                .RegisterType<SourceReferenceFinder>()
                .As<ISourceReferenceFinder>()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterType<TimeRangeFinder>()
                .As<ITimeRangeFinder>()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterType<SequenceBoundaryQuerier>()
                .As<ISequenceBoundaryQuerier>()
                .InstancePerLifetimeScope();

            containerBuilder
                .RegisterType<RecordingInformationLogger>()
                .As<IRecordingInformationLogger>()
                .InstancePerLifetimeScope();
        }

        private static void RegisterFeatureFactory(Autofac.ContainerBuilder containerBuilder)
        {
            // ExternallyOwned keeps the container and its scopes from disposing the feature
            // factory, so whoever resolves it must dispose it.
            containerBuilder
                .RegisterType<FeatureFactory>()
                .As<IFeatureFactory>()
                .InstancePerLifetimeScope()
                .ExternallyOwned();
        }

        private static void RegisterDeserializers(Autofac.ContainerBuilder containerBuilder)
        {
            // A single deserializer instance is shared by the whole container.
            containerBuilder.RegisterType<XmlDeserializer<MotionRegionConfigOptions>>().As<IXmlDeserializer<MotionRegionConfigOptions>>().SingleInstance();
        }

        private void RegisterConfigurations(Autofac.ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<XmlInjector>().As<IXmlInjector>().InstancePerLifetimeScope();

            // The DriverConfiguration given to the constructor is shared, so features read the
            // settings loaded at start-up.
            containerBuilder.RegisterType<UnitConfiguration>().InstancePerLifetimeScope();
            containerBuilder.RegisterInstance(m_driverConfiguration);
            // The three sub-configurations are registered as instances too, so a feature resolving
            // one of them gets the same object that the default OnvifProtocol is built from.
            containerBuilder.RegisterInstance(m_httpClientConfiguration);
            containerBuilder.RegisterInstance(m_sessionConfiguration);
            containerBuilder.RegisterInstance(m_servicePointConfiguration);
        }
    }
}
