/*
 * Describes the external file that an exported XML document points to, with its name, size and
 * hash taken from XML attributes. CacheMetaData uses FileName as the cache key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
	[SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules",
		 "SA1402:FileMayOnlyContainASingleClass",
		 Justification = "Automatically generated code")]
	[XmlType(AnonymousType = true)]
    public class ExternalFile
    {
		[XmlAttribute]
        public String FileName { get; set; }

		[XmlAttribute]
        public UInt32 FileSize { get; set; }

		[XmlAttribute]
        public String Hash { get; set; }
    }
}
