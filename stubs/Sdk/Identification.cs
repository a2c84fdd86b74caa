// Stand-in for the maker's SDK (see README.md): identities of the parts of a device.
using System;
using System.Linq;

namespace Lantedor.DeviceIntegration.Drivers.Common.Identification
{
    /// <summary>
    /// Base of the identities a driver hands to the host.
    /// </summary>
    public abstract class Identity
    {
    }

    /// <summary>
    /// Builds a textual identifier of an identity.
    /// </summary>
    public interface IIdentifierBuilder
    {
        /// <summary>
        /// Adds <paramref name="macAddress"/> to the identifier and returns this builder.
        /// </summary>
        IIdentifierBuilder WithMacAddress(MacAddress macAddress);
    }

    /// <summary>
    /// A MAC address; equal when the six bytes are.
    /// </summary>
    public sealed class MacAddress : IEquatable<MacAddress>
    {
        private readonly string m_value;

        /// <summary>
        /// Takes six hexadecimal bytes, separated by ':' or '-' or not at all.
        /// </summary>
        public MacAddress(string value)
        {
            Guard.ArgumentNotNullOrEmptyString(value, nameof(value));
            string digits = value.Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
            if (digits.Length != 12 || !ulong.TryParse(digits, System.Globalization.NumberStyles.HexNumber, null, out _))
            {
                throw new ArgumentException($"'{value}' is not a MAC address.", nameof(value));
            }
            m_value = digits;
        }

        /// <summary>
        /// True when both addresses hold the same six bytes.
        /// </summary>
        public bool Equals(MacAddress other)
        {
            return other != null && m_value == other.m_value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MacAddress);
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(":", Enumerable.Range(0, 6).Select(i => m_value.Substring(i * 2, 2)));
        }
    }

    /// <summary>
    /// An index counted from zero; equal when the values are.
    /// </summary>
    public sealed class ZeroBasedIndex : IEquatable<ZeroBasedIndex>
    {
        /// <summary>
        /// Takes a value of zero or more; a negative one throws <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        public ZeroBasedIndex(int value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "An index is not negative.");
            }
            Value = value;
        }

        /// <summary>
        /// The index.
        /// </summary>
        public int Value { get; }

        /// <summary>
        /// True when both indexes hold the same value.
        /// </summary>
        public bool Equals(ZeroBasedIndex other)
        {
            return other != null && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ZeroBasedIndex);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
