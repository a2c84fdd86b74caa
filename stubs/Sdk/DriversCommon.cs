// Stand-in for the maker's SDK (see README.md): driver plumbing shared by every driver.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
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
        IFeatureFactory CreateFeatureFactory(ConnectionParameters connectParams);

        DeviceDiscoveryCapabilities GetDeviceDiscoveryCapabilities();
    }

    /// <summary>
    /// Driver settings read from the environment.
    /// </summary>
    public sealed class DriversSettings
    {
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
        public FeatureImplementationAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public Type InterfaceType { get; }
    }

    /// <summary>
    /// A feature implementation and the interface it implements.
    /// </summary>
    public sealed class FeatureImplementation
    {
        public FeatureImplementation(Type featureType, Type interfaceType)
        {
            FeatureType = featureType;
            InterfaceType = interfaceType;
        }

        public Type FeatureType { get; }

        public Type InterfaceType { get; }
    }

    /// <summary>
    /// Finds the classes marked with <see cref="FeatureImplementationAttribute"/>.
    /// </summary>
    public static class FeatureImplementationProvider
    {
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
        public Point(uint x, uint y)
        {
            X = x;
            Y = y;
        }

        public uint X { get; }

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

        public float Value { get; }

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
        public Percentage(float value)
        {
            if (value < 0f || value > 100f || float.IsNaN(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "A percentage lies between 0 and 100.");
            }
            Value = value;
        }

        public Percentage(NormalizedValue value)
            : this(value.Value * 100f)
        {
        }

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
        public MotionDetectionCapabilities(bool isSupported, uint maximumNumberOfMotionZones, MotionZoneCapabilities motionZoneCapabilities)
        {
            IsSupported = isSupported;
            MaximumNumberOfMotionZones = maximumNumberOfMotionZones;
            MotionZoneCapabilities = motionZoneCapabilities;
        }

        public bool IsSupported { get; }

        public uint MaximumNumberOfMotionZones { get; }

        public MotionZoneCapabilities MotionZoneCapabilities { get; }
    }

    /// <summary>
    /// The abilities of one motion zone.
    /// </summary>
    public sealed class MotionZoneCapabilities
    {
        public MotionZoneCapabilities(bool isSupported, bool hasCircularShapeSupport, bool hasRectangularShapeSupport, uint maximumWidth, uint maximumHeight)
        {
            IsSensitivitySupported = isSupported;
            HasCircularShapeSupport = hasCircularShapeSupport;
            HasRectangularShapeSupport = hasRectangularShapeSupport;
            MaximumWidth = maximumWidth;
            MaximumHeight = maximumHeight;
        }

        public bool IsSensitivitySupported { get; }

        public bool HasCircularShapeSupport { get; }

        public bool HasRectangularShapeSupport { get; }

        public uint MaximumWidth { get; }

        public uint MaximumHeight { get; }
    }

    /// <summary>
    /// The motion detection settings of a video source.
    /// </summary>
    public sealed class MotionDetectionConfiguration
    {
        public MotionDetectionConfiguration(bool isEnabled, IEnumerable<MotionZoneConfiguration> motionZoneConfigs)
        {
            IsEnabled = isEnabled;
            MotionZoneConfigs = motionZoneConfigs.ToList();
        }

        public bool IsEnabled { get; }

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
        public MotionZoneConfiguration(uint id, IEnumerable<Point> boundaries, Percentage? sensitivity)
        {
            Id = id;
            Boundaries = boundaries.ToList();
            Sensitivity = sensitivity;
        }

        public uint Id { get; }

        public IReadOnlyList<Point> Boundaries { get; }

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
        System.Threading.Tasks.Task<MotionDetectionCapabilities> InquireAsync(System.Threading.CancellationToken ct);
    }

    /// <summary>
    /// Reads the motion detection settings of a video source.
    /// </summary>
    public interface IMotionDetectionAcquirer : IFeature
    {
        System.Threading.Tasks.Task<MotionDetectionConfiguration> AcquireAsync(System.Threading.CancellationToken ct);
    }

    /// <summary>
    /// Writes the motion detection settings of a video source.
    /// </summary>
    public interface IMotionDetectionConfigurator : IFeature
    {
        System.Threading.Tasks.Task ConfigureAsync(MotionDetectionConfiguration configuration, System.Threading.CancellationToken ct);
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
