/*
 * Chooses a metadata streaming capabilities query that matches the device's media service version.
 * Each call first asks the version inquirer. It then builds a fresh Media1 or Media2 inquirer from
 * the same client factory and profile identity and awaits that inquirer's result.
 */
namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Lantedor.DeviceIntegration.Drivers.Common;
    using Lantedor.DeviceIntegration.Drivers.Common.Exception;
    using Lantedor.DeviceIntegration.Drivers.Common.Features;
    using Lantedor.DeviceIntegration.Drivers.Common.Model;
    using Lantedor.DeviceIntegration.Protocol.Onvif;

    [FeatureImplementation(typeof(IMetadataStreamingCapabilitiesInquirer))]
    internal sealed class MetadataStreamingCapabilitiesInquirer : IMetadataStreamingCapabilitiesInquirer
    {
        private readonly IOnvifClientFactory m_clientFactory;

        private readonly IMediaServiceVersionInquirer m_mediaServiceVersionInquirer;

        private readonly MetadataProfileIdentity m_metadataProfileIdentity;

        public MetadataStreamingCapabilitiesInquirer(
            IMediaServiceVersionInquirer mediaServiceVersionInquirer,
            IOnvifClientFactory clientFactory,
            MetadataProfileIdentity metadataProfileIdentity)
        {
            // All three dependencies are required because each call passes them on to whichever
            // version-specific inquirer is chosen.
            Guard.ArgumentNotNull(mediaServiceVersionInquirer, nameof(mediaServiceVersionInquirer));
            Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));
            Guard.ArgumentNotNull(metadataProfileIdentity, nameof(metadataProfileIdentity));

            m_mediaServiceVersionInquirer = mediaServiceVersionInquirer;
            m_clientFactory = clientFactory;
            m_metadataProfileIdentity = metadataProfileIdentity;
        }

        public async Task<MetadataStreamingCapabilities> InquireAsync(CancellationToken ct)
        {
            var mediaServiceVersion = await m_mediaServiceVersionInquirer.InquireAsync(ct);

            IMetadataStreamingCapabilitiesInquirer metadataStreamingCapabilitiesInquirer;

            // Only the major number matters: for example, version 2.6 goes to Media2, while 3.0
            // raises FeatureNotSupportedException, whose message names the full version.
            switch (mediaServiceVersion.Major)
            {
                case 1:
                    metadataStreamingCapabilitiesInquirer = new Media1MetadataStreamingCapabilitiesInquirer(
                        m_clientFactory,
                        m_metadataProfileIdentity);
                    break;
                case 2:
                    metadataStreamingCapabilitiesInquirer = new Media2MetadataStreamingCapabilitiesInquirer(
                        m_clientFactory,
                        m_metadataProfileIdentity);
                    break;
                default:
                    throw new FeatureNotSupportedException(
                        $"The feature {nameof(MetadataStreamingCapabilitiesInquirer)} is not supported for media client version {mediaServiceVersion}.");
            }

            // The cancellation token is passed on to the chosen inquirer.
            return await metadataStreamingCapabilitiesInquirer.InquireAsync(ct);
        }
    }
}
