/*
 * Maps a configuration type to its YAML file name and loads that type from the file.
 */
using System;
using System.Collections.Generic;
using Lantedor.DeviceIntegration.Drivers.Common.Utilities;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal static class YamlConfigurationProvider
    {
        /// <summary>
        /// DriverConfiguration is the only type registered here; a new type needs an entry before
        /// it can be loaded.
        /// </summary>
        private static readonly Dictionary<Type, string> s_filePathForConfigurationTypes = new Dictionary<Type, string>()
        {
            { typeof(DriverConfiguration), @"OnvifDriverConfiguration.yml" }
        };

        public static T GetConfiguration<T>() where T : class, new()
        {
            if (!s_filePathForConfigurationTypes.TryGetValue(typeof(T), out string filePath))
            {
                // Unregistered types fail here, before any file is read.
                throw new ArgumentException($"Type {typeof(T)} is not supported for yaml deserialization.");
            }

            return YamlDeserializer.Deserialize<T>(filePath);
        }
    }
}
