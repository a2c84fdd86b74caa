/*
 * Immutable description of one motion rule, holding its name, armed flag, sensitivity and polygon.
 * It validates its input on construction and offers a tolerant comparison with another rule.
 */
using Lantedor.DeviceIntegration.Drivers.Common;
using Lantedor.DeviceIntegration.Drivers.Common.Exception;
using Lantedor.DeviceIntegration.Drivers.Common.Model.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class MotionRule
    {
        /// <summary>
        /// Tolerance for comparing sensitivities in IsEquivalentTo, since they are floating-point
        /// values.
        /// </summary>
        public const float SensitivityEpsilon = 0.0005f;

        public string Name { get; }

        public bool Armed { get; }

        public NormalizedValue Sensitivity { get; }

        public IReadOnlyList<Vector> Polygon { get; }

        public MotionRule(string name, bool armed, NormalizedValue sensitivity, IReadOnlyList<Vector> polygon)
        {
            Guard.ArgumentNotNull(name, "name");
            Guard.ArgumentNotNull(polygon, "polygon");
            ThrowIfInvalidPolygon(polygon);
            Name = name;
            Armed = armed;
            Sensitivity = sensitivity;
            // Copied into a new list so that later changes to the caller's list cannot alter the
            // rule.
            Polygon = polygon.ToList();
        }

        public bool IsEquivalentTo(MotionRule other)
        {
            if (other == null)
            {
                return false;
            }
            // Reference equality short-circuits the field comparison.
            if (this == other)
            {
                return true;
            }
            // Name must match exactly, while sensitivity may differ by up to the epsilon and
            // polygons are compared with IsEquivalentTo.
            if (Name == other.Name && Armed == other.Armed && Sensitivity.Value.IsEquivalentTo(other.Sensitivity.Value, SensitivityEpsilon) && Polygon.IsEquivalentTo(other.Polygon))
            {
                return true;
            }
            return false;
        }

        private static void ThrowIfInvalidPolygon(IReadOnlyList<Vector> polygon)
        {
            // Fewer than three vertices cannot enclose an area, so a polygon of two points, for
            // instance, throws InvalidParameterException.
            if (polygon.Count < 3)
            {
                throw new InvalidParameterException($"Invalid polygon. Vector count: {polygon.Count}");
            }
        }
    }
}
