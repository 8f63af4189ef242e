/*
 * Streams every element with a given name out of an XML reader and deserializes each one into a T
 * with XmlSerializer, handing results back lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace mireza.Common.Extensions
{
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// As an iterator, this does nothing until it is enumerated, and it advances the caller's
        /// reader. Matching compares the element's qualified Name exactly and case-sensitively, so
        /// a prefixed element only matches a prefixed name.
        /// </summary>
        public static IEnumerable<T> ReadXml<T>(this XmlReader xmlReader, string nameOfElement, string defaultNamespace = null)
        {
            var mySerializer = string.IsNullOrEmpty(defaultNamespace) ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), defaultNamespace);

            // MoveToContent lands on the root element and Read steps past its start tag, so the
            // root itself is never tested against nameOfElement.
            xmlReader.MoveToContent();
            xmlReader.Read();

            while (!xmlReader.EOF && xmlReader.ReadState == ReadState.Interactive)
            {
                // Non-matching nodes are passed with a single Read, which descends into children,
                // so matches are found at any depth. Once an element matches, its descendants are
                // not examined on their own.
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals(nameOfElement))
                {
                    // ReadFrom consumes the whole element and leaves the reader on the node after
                    // it, which is why this branch has no Read of its own.
                    if (!(XNode.ReadFrom(xmlReader) is XElement element))
                    {
                        continue;
                    }

                    yield return (T)mySerializer.Deserialize(element.CreateReader());
                }
                else
                {
                    xmlReader.Read();
                }
            }
        }
    }
}
