using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Adjusts automation rules for motion.
    /// </summary>
    internal interface IMotionRulesConfigurator
    {
        /// <summary>
        /// Configures rules for motion.
        /// </summary>
        /// <param name="currentRules">The currently configured motion rules.</param>
        /// <param name="wantedRules">The motion rule that should be configured.</param>
        /// <param name="analyticsConfigurationToken">The analytics configuration token of which the rules should be configured.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>An awaitable task.</returns>
        Task ConfigureAsync(IReadOnlyCollection<MotionRule> currentRules, IReadOnlyCollection<MotionRule> wantedRules, VideoAnalyticsConfigurationToken analyticsConfigurationToken, CancellationToken ct);
    }
}
