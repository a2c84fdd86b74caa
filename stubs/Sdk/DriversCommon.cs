// Stand-in for the maker's SDK (see README.md): driver plumbing shared by every driver.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Drivers.Common.Features;
using Lantedor.DeviceIntegration.Drivers.Common.Model;
using Lantedor.DeviceIntegration.Protocol.Common;

namespace Lantedor.DeviceIntegration.Drivers.Common
{
    /// <summary>
    /// Marks a driver feature; the host creates features through <see cref="IFeatureFactory"/>.
    /// </summary>
    public interface IFeature
    {
    }

    /// <summary>
    /// The entry point that the host loads from a driver assembly.
    /// </summary>
    public interface IDriverBootstrap : IDisposable
    {
        /// <summary>
        /// Creates the feature factory of the device reached through <paramref name="connectParams"/>.
        /// </summary>
        IFeatureFactory CreateFeatureFactory(ConnectionParameters connectParams);

        /// <summary>
        /// Returns the ways in which the driver can discover devices.
        /// </summary>
        DeviceDiscoveryCapabilities GetDeviceDiscoveryCapabilities();
    }

    /// <summary>
    /// Driver settings read from the environment.
    /// </summary>
    public sealed class DriversSettings
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        public static DriversSettings Instance { get; } = new DriversSettings();

        /// <summary>
        /// Returns the environment variable <paramref name="key"/> converted to the default's type,
        /// or <paramref name="defaultValue"/> when it is absent or does not convert.
        /// </summary>
        public T GetValueOrDefault<T>(T defaultValue, string key)
        {
            string value = Environment.GetEnvironmentVariable(key);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// Marks a class as the implementation of a feature interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class FeatureImplementationAttribute : Attribute
    {
        /// <summary>
        /// Marks the class as the implementation of <paramref name="interfaceType"/>.
        /// </summary>
        public FeatureImplementationAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        /// <summary>
        /// The feature interface that the class implements.
        /// </summary>
        public Type InterfaceType { get; }
    }

    /// <summary>
    /// A feature implementation and the interface it implements.
    /// </summary>
    public sealed class FeatureImplementation
    {
        /// <summary>
        /// Pairs <paramref name="featureType"/> with the interface it implements.
        /// </summary>
        public FeatureImplementation(Type featureType, Type interfaceType)
        {
            FeatureType = featureType;
            InterfaceType = interfaceType;
        }

        /// <summary>
        /// The class that implements the feature.
        /// </summary>
        public Type FeatureType { get; }

        /// <summary>
        /// The feature interface that the class implements.
        /// </summary>
        public Type InterfaceType { get; }
    }

    /// <summary>
    /// Finds the classes marked with <see cref="FeatureImplementationAttribute"/>.
    /// </summary>
    public static class FeatureImplementationProvider
    {
        /// <summary>
        /// Returns the marked concrete classes of <paramref name="assembly"/> with their interfaces.
        /// </summary>
        public static IEnumerable<FeatureImplementation> GetFromAssembly(Assembly assembly)
        {
            return assembly.GetTypes()
                           .Where(type => type.IsClass && !type.IsAbstract)
                           .Select(type => (type, attribute: type.GetCustomAttribute<FeatureImplementationAttribute>()))
                           .Where(pair => pair.attribute != null)
                           .Select(pair => new FeatureImplementation(pair.type, pair.attribute.InterfaceType))
                           .ToList();
        }
    }

    /// <summary>
    /// A point in pixels.
    /// </summary>
    public sealed class Point
    {
        /// <summary>
        /// Creates the point (<paramref name="x"/>, <paramref name="y"/>).
        /// </summary>
        public Point(uint x, uint y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The horizontal coordinate, in pixels.
        /// </summary>
        public uint X { get; }

        /// <summary>
        /// The vertical coordinate, in pixels.
        /// </summary>
        public uint Y { get; }

        public override string ToString()
        {
            return $"({X}, {Y})";
        }
    }

    /// <summary>
    /// A value from 0 to 1.
    /// </summary>
    public readonly struct NormalizedValue
    {
        /// <summary>
        /// Takes a value from 0 to 1; any other value throws <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        public NormalizedValue(float value)
            : this(value, 0f)
        {
        }

        /// <summary>
        /// A value outside 0..1 by no more than <paramref name="epsilon"/> is clamped; further out it
        /// throws <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        public NormalizedValue(float value, float epsilon)
        {
            if (value < -epsilon || value > 1f + epsilon || float.IsNaN(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "A normalized value lies between 0 and 1.");
            }
            Value = Math.Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// The value, from 0 to 1.
        /// </summary>
        public float Value { get; }

        /// <summary>
        /// Returns the value as a float.
        /// </summary>
        public static explicit operator float(NormalizedValue value)
        {
            return value.Value;
        }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A value from 0 to 100.
    /// </summary>
    public readonly struct Percentage
    {
        /// <summary>
        /// Takes a value from 0 to 100; any other value throws <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        public Percentage(float value)
        {
            if (value < 0f || value > 100f || float.IsNaN(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "A percentage lies between 0 and 100.");
            }
            Value = value;
        }

        /// <summary>
        /// Converts a value from 0 to 1 into a percentage.
        /// </summary>
        public Percentage(NormalizedValue value)
            : this(value.Value * 100f)
        {
        }

        /// <summary>
        /// The value, from 0 to 100.
        /// </summary>
        public float Value { get; }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        }
    }

    /// <summary>
    /// The motion detection abilities of a video source.
    /// </summary>
    public sealed class MotionDetectionCapabilities
    {
        /// <summary>
        /// Creates the capabilities from the given values.
        /// </summary>
        public MotionDetectionCapabilities(bool isSupported, uint maximumNumberOfMotionZones, MotionZoneCapabilities motionZoneCapabilities)
        {
            IsSupported = isSupported;
            MaximumNumberOfMotionZones = maximumNumberOfMotionZones;
            MotionZoneCapabilities = motionZoneCapabilities;
        }

        /// <summary>
        /// Whether the video source supports motion detection.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// The most motion zones the video source takes.
        /// </summary>
        public uint MaximumNumberOfMotionZones { get; }

        /// <summary>
        /// The abilities of each motion zone.
        /// </summary>
        public MotionZoneCapabilities MotionZoneCapabilities { get; }
    }

    /// <summary>
    /// The abilities of one motion zone.
    /// </summary>
    public sealed class MotionZoneCapabilities
    {
        /// <summary>
        /// Creates the capabilities; <paramref name="isSupported"/> is whether zone sensitivity can be set.
        /// </summary>
        public MotionZoneCapabilities(bool isSupported, bool hasCircularShapeSupport, bool hasRectangularShapeSupport, uint maximumWidth, uint maximumHeight)
        {
            IsSensitivitySupported = isSupported;
            HasCircularShapeSupport = hasCircularShapeSupport;
            HasRectangularShapeSupport = hasRectangularShapeSupport;
            MaximumWidth = maximumWidth;
            MaximumHeight = maximumHeight;
        }

        /// <summary>
        /// Whether a zone's sensitivity can be set.
        /// </summary>
        public bool IsSensitivitySupported { get; }

        /// <summary>
        /// Whether a zone can be a circle.
        /// </summary>
        public bool HasCircularShapeSupport { get; }

        /// <summary>
        /// Whether a zone can be a rectangle.
        /// </summary>
        public bool HasRectangularShapeSupport { get; }

        /// <summary>
        /// The greatest width of a zone.
        /// </summary>
        public uint MaximumWidth { get; }

        /// <summary>
        /// The greatest height of a zone.
        /// </summary>
        public uint MaximumHeight { get; }
    }

    /// <summary>
    /// The motion detection settings of a video source.
    /// </summary>
    public sealed class MotionDetectionConfiguration
    {
        /// <summary>
        /// Creates the settings; the zones are copied.
        /// </summary>
        public MotionDetectionConfiguration(bool isEnabled, IEnumerable<MotionZoneConfiguration> motionZoneConfigs)
        {
            IsEnabled = isEnabled;
            MotionZoneConfigs = motionZoneConfigs.ToList();
        }

        /// <summary>
        /// Whether motion detection is on.
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// The motion zones.
        /// </summary>
        public IReadOnlyList<MotionZoneConfiguration> MotionZoneConfigs { get; }

        public override string ToString()
        {
            return $"IsEnabled={IsEnabled}, Zones=[{string.Join("; ", MotionZoneConfigs)}]";
        }
    }

    /// <summary>
    /// One motion zone: its number, its outline and its sensitivity.
    /// </summary>
    public sealed class MotionZoneConfiguration
    {
        /// <summary>
        /// Creates a zone; the outline points are copied.
        /// </summary>
        public MotionZoneConfiguration(uint id, IEnumerable<Point> boundaries, Percentage? sensitivity)
        {
            Id = id;
            Boundaries = boundaries.ToList();
            Sensitivity = sensitivity;
        }

        /// <summary>
        /// The zone's number.
        /// </summary>
        public uint Id { get; }

        /// <summary>
        /// The points of the zone's outline.
        /// </summary>
        public IReadOnlyList<Point> Boundaries { get; }

        /// <summary>
        /// The zone's sensitivity, or null when it has none.
        /// </summary>
        public Percentage? Sensitivity { get; }

        public override string ToString()
        {
            return $"Id={Id}, Sensitivity={Sensitivity}, Boundaries={string.Join(" ", Boundaries)}";
        }
    }

    /// <summary>
    /// Inquires the motion detection capabilities of a video source.
    /// </summary>
    public interface IMotionDetectionCapabilitiesInquirer : IFeature
    {
        /// <summary>
        /// Returns the motion detection capabilities of the video source.
        /// </summary>
        Task<MotionDetectionCapabilities> InquireAsync(CancellationToken ct);
    }

    /// <summary>
    /// Reads the motion detection settings of a video source.
    /// </summary>
    public interface IMotionDetectionAcquirer : IFeature
    {
        /// <summary>
        /// Returns the motion detection settings of the video source.
        /// </summary>
        Task<MotionDetectionConfiguration> AcquireAsync(CancellationToken ct);
    }

    /// <summary>
    /// Writes the motion detection settings of a video source.
    /// </summary>
    public interface IMotionDetectionConfigurator : IFeature
    {
        /// <summary>
        /// Applies <paramref name="configuration"/> to the video source.
        /// </summary>
        Task ConfigureAsync(MotionDetectionConfiguration configuration, CancellationToken ct);
    }
}

namespace Lantedor.DeviceIntegration.Drivers.Common.Model.Mathematics
{
    /// <summary>
    /// Float comparisons.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// True when the two values differ by less than <paramref name="epsilon"/>.
        /// </summary>
        public static bool IsEquivalentTo(this float value, float other, float epsilon)
        {
            return Math.Abs(value - other) < epsilon;
        }
    }
}

namespace Lantedor.DeviceIntegration.Drivers.Common.Utilities
{
    using YamlDotNet.Serialization;

    /// <summary>
    /// Reads YAML files into objects.
    /// </summary>
    public static class YamlDeserializer
    {
        /// <summary>
        /// Reads <paramref name="path"/>; a missing file gives a new <typeparamref name="T"/>.
        /// </summary>
        public static T Deserialize<T>(string path) where T : class, new()
        {
            if (!System.IO.File.Exists(path))
            {
                return new T();
            }
            IDeserializer deserializer = new DeserializerBuilder().IncludeNonPublicProperties().IgnoreUnmatchedProperties().Build();
            return deserializer.Deserialize<T>(System.IO.File.ReadAllText(path)) ?? new T();
        }
    }
}

namespace Lantedor.DeviceIntegration.Drivers.Common.Extensions
{
    /// <summary>
    /// Connection type helpers.
    /// </summary>
    public static class ConnectionTypeSecurityExtensions
    {
        /// <summary>
        /// True for the secure (Lantedor) transports.
        /// </summary>
        public static bool IsSrtp(this ConnectionType connectionType)
        {
            return connectionType >= ConnectionType.LantedorReliableTcp;
        }
    }
}
