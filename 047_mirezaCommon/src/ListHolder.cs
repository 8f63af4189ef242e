/*
 * Wraps a string list that XML serialization writes as repeated item elements, with no enclosing
 * list element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace mireza.Common
{
    [Serializable]
    public class ListHolder
    {
        [XmlElement("item")]
        public List<string> Items { get; set; }
    }
}
