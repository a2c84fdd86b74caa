/*
 * Hands out driver features from an Autofac lifetime scope that the factory holds and disposes
 * with itself. A feature is created only if its type is registered in that scope; otherwise a
 * FeatureNotSupportedException names the type. Resolution is synchronous, and the result is
 * wrapped in an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;

using Autofac;

using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Identification;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal sealed class FeatureFactory : IFeatureFactory
    {
        private readonly ILifetimeScope m_scope;

        public FeatureFactory(ILifetimeScope scope)
        {
            Guard.ArgumentNotNull(scope, nameof(scope));

            m_scope = scope;
        }

        /// <summary>
        /// Resolved from the scope on every read rather than stored.
        /// </summary>
        public IOnvifClientFactory ClientFactory => m_scope.Resolve<IOnvifClientFactory>();

        public void Dispose()
        {
            m_scope.Dispose();
        }

        public Task<TIFeature> CreateAsync<TIFeature>(CancellationToken token) where TIFeature : IFeature
        {
            if (m_scope.IsRegistered(typeof(TIFeature)))
            {
                TIFeature feature = m_scope.Resolve<TIFeature>();
                return Task.FromResult(feature);
            }

            throw new FeatureNotSupportedException("Feature " + typeof(TIFeature).Name + " isn't supported.");
        }

        public Task<TIFeature> CreateAsync<TIFeature>(Identity identity, CancellationToken token) where TIFeature : IFeature
        {
            if (m_scope.IsRegistered(typeof(TIFeature)))
            {
                // Supplies the identity twice, once under its runtime type and once as Identity,
                // so a constructor may ask for either one. A null identity fails on GetType before
                // resolution starts.
                var feature = m_scope.Resolve<TIFeature>(
                    new TypedParameter(identity.GetType(), identity),
                    new TypedParameter(typeof(Identity), identity));
                return Task.FromResult(feature);
            }

            throw new FeatureNotSupportedException("Feature " + typeof(TIFeature).Name + " isn't supported.");
        }
    }
}
