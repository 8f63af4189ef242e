/*
 * XML-serializable triple of tag name, data type and value. XmlType with AnonymousType leaves the
 * type unnamed in the schema, and each property maps to an XML attribute rather than an element.
 */
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
    [XmlType(AnonymousType = true)]
    public class Tag
    {
        private string _tagName;
        private string _tagDataType;
        private string _tagValue;

        [XmlAttribute]
        public string TagName
        {
            get { return _tagName; }
            set { _tagName = value; }
        }

        [XmlAttribute]
        public string TagDataType
        {
            get { return _tagDataType; }
            set { _tagDataType = value; }
        }

        [XmlAttribute]
        public string TagValue
        {
            get { return _tagValue; }
            set { _tagValue = value; }
        }
    }
}
