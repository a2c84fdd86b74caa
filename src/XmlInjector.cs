/*
 * Writes media version permissions directly into the UnitConfiguration passed at construction, so
 * anything else reading that same configuration object sees the change; each setter touches only
 * its own flag.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using Lantedor.DeviceIntegration.Drivers.Common.Features;

    internal class XmlInjector : IXmlInjector
    {
        private readonly UnitConfiguration m_unitConfiguration;

        public XmlInjector(UnitConfiguration unitConfiguration)
        {
            Guard.ArgumentNotNull(unitConfiguration, nameof(unitConfiguration));

            m_unitConfiguration = unitConfiguration;
        }

        public void SetMedia1Allowed(bool isMedia1Allowed)
        {
            m_unitConfiguration.MediaConfiguration.IsMedia1Allowed = isMedia1Allowed;
        }

        public void SetMedia2Allowed(bool isMedia2Allowed)
        {
            m_unitConfiguration.MediaConfiguration.IsMedia2Allowed = isMedia2Allowed;
        }
    }
}
