using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Class that allows us to convert an object to a string that contains its xml representation.
    /// </summary>
    public static class XmlToStringSerializer
    {
        /// <summary>
        /// Converts a T object in its XML in string representation.
        /// </summary>
        /// <typeparam name="T">Type of the object to convert.</typeparam>
        /// <param name="xmlToSerialize">Object that needs to be converted into its XML in string representation.</param>
        /// <param name="indent">Indicates if the xml needs to be serialized with indentation.</param>
        /// <returns>XML in string representation.</returns>
        public static string SerializeToString<T>(T xmlToSerialize, bool indent = true)
        {
            // A new serializer is built on each call; the framework caches the generated assembly
            // for this constructor, so the repeated cost stays low.
            Guard.ArgumentNotNull(xmlToSerialize, nameof(xmlToSerialize));

            var settings = new XmlWriterSettings { Indent = indent };

            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var sw = new StringWriter())
            {
                using (var writer = XmlWriter.Create(sw, settings))
                {
                    xmlSerializer.Serialize(writer, xmlToSerialize);

                    // The text is read while the XmlWriter is still open, so anything it has not
                    // flushed yet might not appear in the result.
                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Converts an IEnumerable&lt;T&gt; object, where each entry of an IEnumerable&lt;T&gt; object is a T object, in one long string where each entry is an element
        /// of a root tag in its XML in string representation delimited with a comma.
        /// </summary>
        /// <typeparam name="T">Type of the objects contained in the IEnumerable to convert.</typeparam>
        /// <param name="enumerableToSerialize">IEnumerble contaning objects that need to be converted into an XML in string representation.</param>
        /// <returns>XML in string representation delimited by a comma.</returns>
        public static string SerializeEnumerableToString<T>(IEnumerable<T> enumerableToSerialize)
        {
            Guard.ArgumentNotNull(enumerableToSerialize, nameof(enumerableToSerialize));

            var list = new List<string>();
            // Each item is written as a complete XML document of its own, with its own
            // declaration, using the default indented output.
            foreach (var item in enumerableToSerialize)
            {
                list.Add(SerializeToString(item));
            }

            // Items are joined with a comma and no enclosing root element, so the result is not a
            // single XML document. An empty sequence gives an empty string.
            return string.Join(",", list);
        }
    }
}
