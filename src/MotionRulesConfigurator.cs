using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Autofac.Features.Indexed;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Device;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Implementation of IMotionRulesConfigurator
	/// </summary>
	internal class MotionRulesConfigurator : IMotionRulesConfigurator
	{
		private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MotionRulesConfigurator));

		/// <summary>
		/// OnvifClientFactory used to create the needed onvif client to configure motion rules
		/// </summary>
		private readonly IOnvifClientFactory m_clientFactory;

		public MotionRulesConfigurator(IOnvifClientFactory clientFactory)
		{
			Guard.ArgumentNotNull(clientFactory, nameof(clientFactory));

			m_clientFactory = clientFactory;
		}

		/// <inheritdoc/>
		public async Task ConfigureAsync(IReadOnlyCollection<MotionRule> currentRules, IReadOnlyCollection<MotionRule> wantedRules, VideoAnalyticsConfigurationToken analyticsConfigurationToken, CancellationToken ct)
		{
			// The selector computes all three sets up front from the same snapshot of current and
			// wanted rules.
			var ruleSelector = new MotionRuleSelector(currentRules, wantedRules);

			s_logger.Verbose?.Trace("Configuring wanted motion rules on the device based on current motion rules", new[] { currentRules, wantedRules });

			// Deletions run first, then modifications, then additions, each as a single batched
			// device call.
			await DeleteRulesAsync(ruleSelector.RulesToDelete, analyticsConfigurationToken, ct);

			await ModifyRulesAsync(ruleSelector.RulesToModify, analyticsConfigurationToken, ct);

			await AddRulesAsync(ruleSelector.RulesToCreate, analyticsConfigurationToken, ct);
		}

		/// <summary>
		/// Deletes motion rules on the unit
		/// </summary>
		/// <param name="rulesToDelete">The rules to be deleted</param>
		/// <param name="analyticsConfigurationToken">The token of the video analytics configuration</param>
		/// <param name="ct"> The cancellation token</param>
		private async Task DeleteRulesAsync(IReadOnlyCollection<MotionRule> rulesToDelete, VideoAnalyticsConfigurationToken analyticsConfigurationToken, CancellationToken ct)
		{
			string[] configsToDelete = rulesToDelete.Select(rule => rule.Name).ToArray();

			s_logger.Verbose?.Trace("Deleting the following motion rules", configsToDelete);
			if (configsToDelete.Any())
			{
				// A client is created only when there is work to send, so empty sets cause no
				// device traffic.
				var ruleEnginePortClient = await m_clientFactory.CreateAsync<IRuleEnginePortClient>();

				// Cancellation is checked before each device call and after it, but not during it.
				ct.ThrowIfCancellationRequested();

				try
				{
					await ruleEnginePortClient.DeleteRulesAsync(analyticsConfigurationToken.Token, configsToDelete);
				}
				catch (Exception e)
				{
					s_logger.Warning?.Trace($"Exception {e.GetType()} while trying to delete motion rules", e);
					throw;
				}
				ct.ThrowIfCancellationRequested();
			}
		}

		/// <summary>
		/// Modifies motion rules on the unit
		/// </summary>
		/// <param name="rulesToModify">The rules to be modified</param>
		/// <param name="analyticsConfigurationToken">The token of the video analytics configuration</param>
		/// <param name="ct"> The cancellation token</param>
		private async Task ModifyRulesAsync(IReadOnlyCollection<MotionRule> rulesToModify, VideoAnalyticsConfigurationToken analyticsConfigurationToken, CancellationToken ct)
		{
			// Converted before the emptiness check, so a rule that fails to convert throws before
			// any device call in this step.
			Config[] configsToModify = rulesToModify.Select(rule => rule.ToConfig()).ToArray();

			s_logger.Verbose?.Trace("Modifying the following motion rules", configsToModify);
			if (configsToModify.Any())
			{
				var ruleEnginePortClient = await m_clientFactory.CreateAsync<IRuleEnginePortClient>();

				ct.ThrowIfCancellationRequested();

				try
				{
					await ruleEnginePortClient.ModifyRulesAsync(analyticsConfigurationToken.Token, configsToModify);
				}
				catch (Exception e)
				{
					s_logger.Warning?.Trace($"Exception {e.GetType()} while trying to modify motion rules", e);
					throw;
				}
				ct.ThrowIfCancellationRequested();
			}
		}

		/// <summary>
		/// Creates motion rules on the unit
		/// </summary>
		/// <param name="rulesToAdd">The rules to be created</param>
		/// <param name="analyticsConfigurationToken">The token of the video analytics configuration</param>
		/// <param name="ct"> The cancellation token</param>
		private async Task AddRulesAsync(IReadOnlyCollection<MotionRule> rulesToAdd, VideoAnalyticsConfigurationToken analyticsConfigurationToken, CancellationToken ct)
		{
			// New rules carry the names from the wanted set, for example the LantedorMotionRule
			// prefix for zone-derived rules.
			Config[] configsToAdd = rulesToAdd.Select(rule => rule.ToConfig()).ToArray();

			s_logger.Verbose?.Trace("Adding the following motion rules", configsToAdd);
			if (configsToAdd.Any())
			{
				var ruleEnginePortClient = await m_clientFactory.CreateAsync<IRuleEnginePortClient>();

				ct.ThrowIfCancellationRequested();

				try
				{
					await ruleEnginePortClient.CreateRulesAsync(analyticsConfigurationToken.Token, configsToAdd);
				}
				catch (Exception e)
				{
					s_logger.Warning?.Trace($"Exception {e.GetType()} while trying to add motion rules", e);
					throw;
				}
				ct.ThrowIfCancellationRequested();
			}
		}
	}
}
