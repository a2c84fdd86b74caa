// Stand-in for the maker's SDK (see README.md): argument checks used across the driver.
using System;

namespace Lantedor.DeviceIntegration
{
    /// <summary>
    /// Argument checks that throw the framework's argument exceptions.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when <paramref name="argument"/> is null.
        /// </summary>
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when <paramref name="argument"/> is null or empty.
        /// </summary>
        public static void ArgumentNotNullOrEmptyString(string argument, string argumentName)
        {
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentException("The value must not be null or empty.", argumentName);
            }
        }
    }
}
