using System.Collections.Generic;
using System.Linq;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Selects the rules we need to operate to set the device in the same state as the wanted rules.
	/// </summary>
	internal class MotionRuleSelector
	{
		private static readonly RuleNameComparer s_ruleNameComparer = new RuleNameComparer();

		private static readonly RuleEquivalenceComparer s_ruleEquivalenceComparer = new RuleEquivalenceComparer();

		public MotionRuleSelector(IReadOnlyCollection<MotionRule> currentMotionRules, IReadOnlyCollection<MotionRule> wantedMotionRules)
		{
			// Delete and create are decided by name only, so a renamed rule is deleted and created
			// again rather than modified.
			RulesToDelete = GetRulesToRemove(currentMotionRules, wantedMotionRules);

			RulesToCreate = GetRulesToAdd(currentMotionRules, wantedMotionRules);

			RulesToModify = GetRulesToModify(currentMotionRules, wantedMotionRules);
		}

		/// <summary>
		/// Rules to delete
		/// </summary>
		public IReadOnlyList<MotionRule> RulesToDelete { get; }

		/// <summary>
		/// Rules to create
		/// </summary>
		public IReadOnlyList<MotionRule> RulesToCreate { get; }

		/// <summary>
		/// Rules that needs their config to be modified
		/// </summary>
		public IReadOnlyList<MotionRule> RulesToModify { get; }

		/// <summary>
		/// Gets the motion rules that needs to be removed because they arent wanted. Only takes account for the name.
		/// </summary>
		/// <param name="currentMotionRules">Current motion rules on the device</param>
		/// <param name="wantedMotionRules">Wanted motion rules</param>
		/// <returns></returns>
		private IReadOnlyList<MotionRule> GetRulesToRemove(IReadOnlyCollection<MotionRule> currentMotionRules, IReadOnlyCollection<MotionRule> wantedMotionRules)
		{
			return currentMotionRules.Except(wantedMotionRules, s_ruleNameComparer).ToList();
		}

		/// <summary>
		/// Gets the motion rules that needs to be added because they arent on the device. Only takes account for the name.
		/// </summary>
		/// <param name="currentMotionRules">Current motion rules on the device</param>
		/// <param name="wantedMotionRules">Wanted motion rules</param>
		/// <returns></returns>
		private IReadOnlyList<MotionRule> GetRulesToAdd(IReadOnlyCollection<MotionRule> currentMotionRules, IReadOnlyCollection<MotionRule> wantedMotionRules)
		{
			return wantedMotionRules.Except(currentMotionRules, s_ruleNameComparer).ToList();
		}

		/// <summary>
		/// Gets the motion rules that needs to be modified. The name is the same on device but the rule is different.
		/// </summary>
		/// <param name="currentMotionRules">Current motion rules on the device</param>
		/// <param name="wantedMotionRules">Wanted motion rules</param>
		/// <returns></returns>
		private IReadOnlyList<MotionRule> GetRulesToModify(IReadOnlyCollection<MotionRule> currentMotionRules, IReadOnlyCollection<MotionRule> wantedMotionRules)
		{
			// Keeps the wanted version of each same-named rule, then drops those equivalent to a
			// current rule, so only changed rules are sent as modifications.
			return wantedMotionRules.Intersect(currentMotionRules, s_ruleNameComparer).Except(currentMotionRules, s_ruleEquivalenceComparer).ToList();
		}

		/// <summary>
		/// Compares two motion rule name. Must be used to get rid of motion rules that dont need anything configured
		/// </summary>
		private class RuleNameComparer : EqualityComparer<MotionRule>
		{
			/// <summary>
			/// Two nulls compare equal here, but GetHashCode throws on a null rule or a null name,
			/// so sets must hold rules with names.
			/// </summary>
			public override bool Equals(MotionRule x, MotionRule y)
			{
				return x?.Name == y?.Name;
			}

			public override int GetHashCode(MotionRule obj)
			{
				return obj.Name.GetHashCode();
			}

		}

		/// <summary>
		/// Compares motion rule equivalence
		/// </summary>
		private class RuleEquivalenceComparer : EqualityComparer<MotionRule>
		{
			/// <summary>
			/// Names are hashed so that candidate matches share a bucket by name; equality itself
			/// relies on MotionRule.IsEquivalentTo.
			/// </summary>
			public override bool Equals(MotionRule x, MotionRule y)
			{
				// A null left side never equals anything, including another null.
				return x?.IsEquivalentTo(y) ?? false;
			}

			public override int GetHashCode(MotionRule obj)
			{
				return obj.Name.GetHashCode();
			}
		}

	}
}
