using System.Linq;
using System.Xml;
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Onvif.Extensions;
using Lantedor.DeviceIntegration.Logging;
using Lantedor.DeviceIntegration.Protocol.Onvif;
using Lantedor.DeviceIntegration.Protocol.Onvif.Rules;
using Lantedor.DeviceIntegration.Protocol.Onvif.ServiceReference.Analytics;
using Point = Lantedor.DeviceIntegration.Drivers.Common.Point;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Contains all methods to transform driver and onvif protocol object to motion rules.
	/// </summary>
	internal static class MotionRuleConverter
	{

		private static readonly ILogger s_logger = LoggerFactory.CreateClassLogger(typeof(MotionRuleConverter));

		/// <summary>
		/// Rules are recognised as motion rules only by this exact qualified type name and
		/// namespace.
		/// </summary>
		private static readonly XmlQualifiedName s_motionRuleType = new XmlQualifiedName("MotionRegionDetector", "http://www.onvif.org/ver10/schema");

		private static readonly IXmlSerializer<MotionRegionConfig> s_motionRegionConfigSerializer = new XmlSerializer<MotionRegionConfig>();

		private static readonly IXmlDeserializer<MotionRegionConfig> s_motionRegionConfigDeserializer = new XmlDeserializer<MotionRegionConfig>();

		/// <summary>
		/// Name of the single parameter item that carries the serialized MotionRegionConfig, used
		/// both when writing and when reading.
		/// </summary>
		private const string MotionRegion = "MotionRegion";

		/// <summary>
		/// Checks if an analytics rule is a valid MotionRegionDetector
		/// </summary>
		/// <param name="analyticsConfig">The analytics rule to verify</param>
		public static bool IsMotionRule(this Config analyticsConfig)
		{
			Guard.ArgumentNotNull(analyticsConfig, nameof(analyticsConfig));

			// A rule with no type is rejected quietly, as a debug trace, because devices may
			// report other analytics rules.
			if (analyticsConfig.Type == null)
			{
				s_logger.Debug?.Trace($"Analytics rule config is invalid", analyticsConfig);
				return false;
			}

			return analyticsConfig.Type == s_motionRuleType;
		}

		/// <summary>
		/// Parse Config to MotionRule
		/// </summary>
		/// <param name="analyticsConfig">The config that must be converted to a motion rule</param>
		public static MotionRule ToMotionRule(this Config analyticsConfig)
		{
			Guard.ArgumentNotNull(analyticsConfig, nameof(analyticsConfig));
			Guard.ArgumentNotNull(analyticsConfig.Parameters, nameof(analyticsConfig));
			Guard.ArgumentNotNull(analyticsConfig.Parameters.ElementItem, nameof(analyticsConfig));

			// Throws InvalidParameterException for a rule that is not a MotionRegionDetector, so
			// callers should filter with IsMotionRule first.
			VerifyIfMotionRule(analyticsConfig);

			var motionRegionConfig = ExtractMotionRegionConfig(analyticsConfig);
			var points = motionRegionConfig.Polygon.Select(vector => new Vector(vector.x, vector.y));

			// A missing Armed element counts as armed; only an explicit false disarms the rule.
			var isArmed = !motionRegionConfig.ArmedSpecified || motionRegionConfig.Armed;
			// Sensitivity is read without checking SensitivitySpecified, so an absent value
			// becomes zero here.
			return new MotionRule(analyticsConfig.Name, isArmed, new Common.NormalizedValue(motionRegionConfig.Sensitivity, MotionRule.SensitivityEpsilon), points.ToList());
		}

		/// <summary>
		/// Parse MotionZoneConfiguration to MotionRule
		/// </summary>
		/// <param name="motionZoneConfiguration">The motion zone configuration that must be converted to motion rule</param>
		public static MotionRule ToMotionRule(this MotionZoneConfiguration motionZoneConfiguration)
		{
			Guard.ArgumentNotNull(motionZoneConfiguration, nameof(motionZoneConfiguration));

			// The name is built from the zone id, for example id 3 gives "LantedorMotionRule3"; the
			// selector matches device rules by this name, so changing the format makes every
			// existing rule be deleted and recreated.
			var name = $"LantedorMotionRule{motionZoneConfiguration.Id}";

			if (!motionZoneConfiguration.Sensitivity.HasValue)
			{
				throw new DriverException("Sensitivity is missing, cannot convert to MotionRule.");
			}
			var sensitivity = motionZoneConfiguration.Sensitivity.Value.Normalized();

			// Boundary coordinates are cast to float unchanged, with no scaling.
			var points = motionZoneConfiguration.Boundaries.Select(point => new Vector((float) point.X, (float) point.Y));

			// Zones always become armed rules.
			return new MotionRule(name, true, sensitivity, points.ToList());
		}

		/// <summary>
		/// Transform a MotionRule to onvif config
		/// </summary>
		/// <param name="motionRule">The motion rule config to convert to onvif Config</param>
		public static Config ToConfig(this MotionRule motionRule)
		{
			Guard.ArgumentNotNull(motionRule, nameof(motionRule));

			// Every field is marked as specified so that the serializer writes Armed, Sensitivity
			// and each coordinate.
			var region = new MotionRegionConfig
			{
				Armed = motionRule.Armed,
				ArmedSpecified = true,
				Sensitivity = (float) motionRule.Sensitivity,
				SensitivitySpecified = true,
				Polygon = motionRule.Polygon.Select(vector => new Protocol.Onvif.Rules.Vector
				{
					x = vector.X,
					xSpecified = true,
					y = vector.Y,
					ySpecified = true,
				}).ToArray(),
			};

			var config = new Config
			{
				Name = motionRule.Name,
				Type = s_motionRuleType,
			};

			config.Parameters = new ItemList
			{
				ElementItem = new ItemListElementItem[1],
			};

			// Exactly one MotionRegion item is written, which matches the one-item rule that
			// ExtractMotionRegionConfig enforces on read.
			config.Parameters.ElementItem[0] = new ItemListElementItem
			{
				Name = MotionRegion
			};

			config.Parameters.ElementItem[0].Any = s_motionRegionConfigSerializer.Serialize(region);

			return config;
		}

		/// <summary>
		/// Transforms a MotionRule to MotionZoneConfiguration
		/// </summary>
		/// <param name="motionRule">The motion rule to convert</param>
		/// <param name="id"><see cref="MotionZoneConfiguration.Id"/></param>
		/// <returns></returns>
		public static MotionZoneConfiguration ToConfig(this MotionRule motionRule, int id)
		{
			Guard.ArgumentNotNull(motionRule, nameof(motionRule));

			// Coordinates are truncated toward zero by the uint cast, for example 12.9 becomes 12;
			// the id is cast to uint, so a negative id wraps around.
			return new MotionZoneConfiguration((uint)id, motionRule.Polygon.Select(vector => new Point((uint) vector.X, (uint) vector.Y)), new Percentage(motionRule.Sensitivity));
		}

		/// <summary>
		/// Verifies if a onvif <see cref="Config"/> is a valid motion rule
		/// </summary>
		/// <param name="analyticsConfig"></param>
		private static void VerifyIfMotionRule(Config analyticsConfig)
		{
			if (!analyticsConfig.IsMotionRule())
			{
				var message = "Tried to extract motion region config from a rule that was not a valid " + s_motionRuleType.Name;
				s_logger.Warning?.Trace(message, analyticsConfig);
				throw new InvalidParameterException(message);
			}
		}

		/// <summary>
		/// Decode the item list and extract a motion region config from the rule.
		/// </summary>
		/// <param name="analyticsConfig">The analytics config returns from the device</param>
		/// <returns></returns>
		private static MotionRegionConfig ExtractMotionRegionConfig(Config analyticsConfig)
		{
			var motionRegionElem = analyticsConfig.Parameters.ElementItem
															.Where(r => r.Name == MotionRegion)
															.Select(r => r.Any.OuterXml)
															.ToList();
			// Zero or several MotionRegion items are both rejected, because the rule would be
			// ambiguous.
			if (motionRegionElem.Count != 1)
			{
				var message = $"MotionRegionDetector rule doesn't have the required amount of MotionRegion config. Requires 1, found {motionRegionElem.Count}";
				s_logger.Warning?.Trace(message, analyticsConfig);
				throw new InvalidParameterException(message);
			}

			var motionRegionConfig = s_motionRegionConfigDeserializer.Deserialize(motionRegionElem.First());
			return motionRegionConfig;
		}
	}
}
