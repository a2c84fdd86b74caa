using System.IO;
using System.Xml.Serialization;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Class that allows the deserialization of XML.
    /// </summary>
    /// <typeparam name="TReturn">The type of the object that is being parsed from the XML.</typeparam>
    internal class XmlDeserializer<TReturn> : IXmlDeserializer<TReturn>
    {
        /// <inheritdoc />
        public TReturn Deserialize(string response)
        {
            // Empty input is refused here instead of reaching the serializer as an empty document.
            Guard.ArgumentNotNullOrEmptyString(response, nameof(response));

            var serializer = new XmlSerializer(typeof(TReturn));
            // A response that does not map onto TReturn makes the serializer throw rather than
            // return a partial object.
            var reader = new StringReader(response);

            return (TReturn)serializer.Deserialize(reader);
        }
    }
}
