/*
 * Identifies a physical device solely by its MAC address, which the constructor requires to be
 * non-null. Several other identity types in this driver hold a DeviceIdentity as their parent and
 * include its equality and hash in their own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Lantedor.DeviceIntegration.Drivers.Common.Identification;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Represents the device identity.
    /// </summary>
    public sealed class DeviceIdentity : Identity, IEquatable<Identity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdentity"/> class.
        /// </summary>
        /// <param name="macAddress">The device's MAC address.</param>
        public DeviceIdentity(MacAddress macAddress)
        {
            Guard.ArgumentNotNull(macAddress, nameof(macAddress));

            MacAddress = macAddress;
        }

        /// <summary>
        /// Gets the device's MAC address.
        /// </summary>
        public MacAddress MacAddress { get; }

        /// <inheritdoc/>
        public bool Equals(Identity other)
        {
            // Equality rests only on the MAC address, so two instances built from equal addresses
            // are interchangeable as keys.
            return other is DeviceIdentity identity && MacAddress.Equals(identity.MacAddress);
        }

        /// <inheritdoc/>
        [SuppressMessage("ReSharper", "BaseObjectGetHashCodeCallInGetHashCode", Justification = "Meh.")]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Identity other && Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The seed 5161 (13 * 397) XORed with the MAC address hash, so equal addresses give
            // equal hashes, consistent with Equals.
            return (unchecked((13 * 397)) ^ MacAddress.GetHashCode());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"Device (MAC address: {MacAddress})";
        }

        /// <inheritdoc/>
        public IIdentifierBuilder GetIdentifierBuilder(IIdentifierBuilder identifierBuilder)
        {
            // Adds this device's MAC address to the caller's builder and returns whatever
            // WithMacAddress returns.
            return identifierBuilder.WithMacAddress(MacAddress);
        }
    }
}
