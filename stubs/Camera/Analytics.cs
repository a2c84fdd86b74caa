// Stand-in camera (see README.md): analytics configurations and their rules.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;

namespace Lantedor.DeviceIntegration.Stubs
{
    /// <summary>
    /// One analytics configuration of the camera.
    /// </summary>
    public sealed class StandInAnalyticsConfiguration
    {
        /// <summary>
        /// The rule types the configuration takes (local names in the ONVIF schema namespace), with the
        /// most rules of each.
        /// </summary>
        public Dictionary<string, int> SupportedRules { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Whether a MotionRegionDetector takes a single sensitivity for all its regions.
        /// </summary>
        public bool SingleSensitivitySupport { get; set; }

        /// <summary>
        /// The rules, as they were last sent.
        /// </summary>
        public List<Config> Rules { get; } = new List<Config>();
    }

    public sealed partial class StandInCamera
    {
        /// <summary>
        /// The analytics configurations, by token.
        /// </summary>
        public Dictionary<string, StandInAnalyticsConfiguration> AnalyticsConfigurations { get; } = new Dictionary<string, StandInAnalyticsConfiguration>();

        /// <summary>
        /// The analytics configuration of that token; an unknown token is refused.
        /// </summary>
        internal StandInAnalyticsConfiguration AnalyticsConfiguration(string configurationToken)
        {
            if (configurationToken == null || !AnalyticsConfigurations.TryGetValue(configurationToken, out StandInAnalyticsConfiguration configuration))
            {
                throw BadRequest($"The camera has no analytics configuration {configurationToken}.");
            }
            return configuration;
        }
    }

    internal sealed partial class StandInClient : IRuleEnginePortClient
    {
        private const string MotionRegionDetector = "MotionRegionDetector";

        public Task<ConfigDescription[]> GetSupportedRulesAsync(string configurationToken)
        {
            return Answer("GetSupportedRules", camera => camera.AnalyticsConfiguration(configurationToken).SupportedRules
                                                               .Select(rule => new ConfigDescription { Name = new XmlQualifiedName(rule.Key, OnvifNamespaces.Schema), maxInstances = rule.Value })
                                                               .ToArray());
        }

        public Task<ConfigOptions[]> GetRuleOptionsAsync(XmlQualifiedName ruleType, string configurationToken)
        {
            return Answer("GetRuleOptions", camera =>
            {
                StandInAnalyticsConfiguration configuration = camera.AnalyticsConfiguration(configurationToken);
                if (ruleType != new XmlQualifiedName(MotionRegionDetector, OnvifNamespaces.Schema) || !configuration.SupportedRules.ContainsKey(MotionRegionDetector))
                {
                    return new ConfigOptions[0];
                }
                var options = new MotionRegionConfigOptions { SingleSensitivitySupport = configuration.SingleSensitivitySupport };
                return new[] { new ConfigOptions { Any = ToElement(options) } };
            });
        }

        public Task<Config[]> GetRulesAsync(string configurationToken)
        {
            return Answer("GetRules", camera => camera.AnalyticsConfiguration(configurationToken).Rules.ToArray());
        }

        public Task CreateRulesAsync(string configurationToken, Config[] rules)
        {
            return Answer("CreateRules", camera =>
            {
                List<Config> current = camera.AnalyticsConfiguration(configurationToken).Rules;
                if (rules.Any(rule => current.Any(existing => existing.Name == rule.Name)))
                {
                    throw StandInCamera.BadRequest("A rule of that name exists already.");
                }
                current.AddRange(rules);
            });
        }

        public Task ModifyRulesAsync(string configurationToken, Config[] rules)
        {
            return Answer("ModifyRules", camera =>
            {
                List<Config> current = camera.AnalyticsConfiguration(configurationToken).Rules;
                foreach (Config rule in rules)
                {
                    int index = current.FindIndex(existing => existing.Name == rule.Name);
                    if (index < 0)
                    {
                        throw StandInCamera.BadRequest($"The camera has no rule {rule.Name}.");
                    }
                    current[index] = rule;
                }
            });
        }

        public Task DeleteRulesAsync(string configurationToken, string[] ruleNames)
        {
            return Answer("DeleteRules", camera => camera.AnalyticsConfiguration(configurationToken).Rules.RemoveAll(rule => ruleNames.Contains(rule.Name)));
        }

        internal static XmlElement ToElement<T>(T value)
        {
            var document = new XmlDocument();
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
            return document.DocumentElement;
        }
    }
}
