/*
 * An attribute with no state; its constructor discards the given message.
 */
using System;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    internal class DeprecatedAttribute : Attribute
    {
        #region Constructor

        public DeprecatedAttribute(string message)
        {

        }
        #endregion
    }
}
