using System.Xml;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// To serialize objects into an XmlElement.
    /// </summary>
    /// <typeparam name="TRequest">Type of the object to serialize into an XmlElement.</typeparam>
    internal interface IXmlSerializer<in TRequest>
    {
        /// <summary>
        /// Serializes an object to an XmlElement.
        /// </summary>
        /// <param name="request">Object to serialize to an XmlElement.</param>
        /// <returns>An object serialized into an XmlElement.</returns>
        XmlElement Serialize(TRequest request);
    }
}
