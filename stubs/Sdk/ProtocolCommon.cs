// Stand-in for the maker's SDK (see README.md): connection and transport settings shared by protocols.
using System;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    /// <summary>
    /// Where a device is.
    /// </summary>
    public sealed class ConnectionParameters
    {
        /// <summary>
        /// Takes the device's host name or address, which must not be null or empty.
        /// </summary>
        public ConnectionParameters(string address)
        {
            Guard.ArgumentNotNullOrEmptyString(address, nameof(address));

            Address = address;
        }

        /// <summary>
        /// The device's host name or address.
        /// </summary>
        public string Address { get; }
    }

    /// <summary>
    /// Date and time helpers.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Drops the part below one second, keeping the kind.
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - (dateTime.Ticks % TimeSpan.TicksPerSecond), dateTime.Kind);
        }
    }
}

namespace Lantedor.DeviceIntegration.Protocol.Common.Configuration
{
    /// <summary>
    /// HTTP client settings.
    /// </summary>
    public sealed class HttpClientConfiguration
    {
    }

    /// <summary>
    /// Session settings.
    /// </summary>
    public sealed class SessionConfiguration
    {
    }

    /// <summary>
    /// Local network binding settings.
    /// </summary>
    public sealed class NetworkBindingConfiguration
    {
    }

    /// <summary>
    /// Settings of the connections to one device.
    /// </summary>
    public sealed class ServicePointConfiguration
    {
        /// <summary>
        /// The most connections open at once to the device; 2 by default.
        /// </summary>
        public int ConnectionLimit { get; private set; } = 2;

        /// <summary>
        /// Whether requests wait for a 100-Continue answer before sending their body; true by default.
        /// </summary>
        public bool Expect100Continue { get; private set; } = true;

        /// <summary>
        /// Sets <see cref="ConnectionLimit"/> and returns this configuration.
        /// </summary>
        public ServicePointConfiguration WithConnectionLimit(int connectionLimit)
        {
            ConnectionLimit = connectionLimit;
            return this;
        }

        /// <summary>
        /// Sets <see cref="Expect100Continue"/> and returns this configuration.
        /// </summary>
        public ServicePointConfiguration WithExpect100Continue(bool expect100Continue)
        {
            Expect100Continue = expect100Continue;
            return this;
        }
    }
}
