/*
 * Yields objects of type T deserialized from each element with the given name, at any depth, one
 * at a time as the sequence is enumerated; Name is compared ordinally and includes any prefix.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace mireza.Common.Extensions
{
    public static class XmlReaderExtensions
    {
        public static IEnumerable<T> ReadXml<T>(this XmlReader xmlReader, string nameOfElement)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            xmlReader.MoveToContent();
            // Stepping past the root means the root element itself is never yielded, even when its
            // name matches.
            xmlReader.Read();

            while (!xmlReader.EOF && xmlReader.ReadState == ReadState.Interactive)
            {
                if (xmlReader.NodeType != XmlNodeType.Element || !xmlReader.Name.Equals(nameOfElement))
                {
                    xmlReader.Read();
                    continue;
                }

                // ReadFrom consumes the whole element and leaves the reader on the node after it,
                // so no extra Read is needed here, and elements nested inside a match are not
                // yielded separately.
                if (!(XNode.ReadFrom(xmlReader) is XElement element))
                {
                    continue;
                }

                using (var childReader = element.CreateReader())
                {
                    var result = (T)xmlSerializer.Deserialize(childReader);

                    yield return result;
                }
            }
        }
    }
}
