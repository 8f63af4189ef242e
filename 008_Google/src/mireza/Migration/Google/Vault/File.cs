/*
 * Represents one file entry of a document in the export metadata XML: an optional ExternalFile
 * plus a FileType attribute. CacheMetaData reads only the first entry of each document.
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
    public class File
    {
        public ExternalFile ExternalFile { get; set; }

		[XmlAttribute]
        public String FileType { get; set; }
    }
}
