using System.Xml;
using System.Xml.Serialization;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Class that allows the serialization of XML.
    /// </summary>
    /// <typeparam name="TRequest">The type of the object that is being serialized to an XmlElement.</typeparam>
    internal class XmlSerializer<TRequest> : IXmlSerializer<TRequest>
    {
        /// <inheritdoc />
        public XmlElement Serialize(TRequest request)
        {
            Guard.ArgumentNotNull(request, nameof(request));

            var xmlDoc = new XmlDocument();
            // Writing through the navigator builds the serialized request straight into this
            // document, and disposing the writer finishes it before the root element is read.
            using (var writer = xmlDoc.CreateNavigator().AppendChild())
            {
                var serializer = new XmlSerializer(typeof(TRequest));

                serializer.Serialize(writer, request);
            }

            return xmlDoc.DocumentElement;
        }
    }
}
