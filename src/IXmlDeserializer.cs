namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// To deserialize XML.
    /// </summary>
    /// <typeparam name="TReturn">The type of the object that the XML string will be deserialized into.</typeparam>
    internal interface IXmlDeserializer<out TReturn>
    {
        /// <summary>
        /// Deserializes an XML into an object of type T.
        /// </summary>
        /// <param name="response">XML string.</param>
        /// <returns>An object built from the <paramref name="response"/> XML string.</returns>
        TReturn Deserialize(string response);
    }
}
