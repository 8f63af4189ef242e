/*
 * Holds mail archive export options, all read under FileSystemArchive-prefixed ConfigurationMap
 * keys: special folder names, message ID generation, destination folder layout, archive label and
 * format.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class MailArchiveExportSettings
    {
        [ConfigurationMap("FileSystemArchiveSpecialFolderNames")]
        public List<string> SpecialFolderNames { get; set; }

        [ConfigurationMap("FileSystemArchiveAutoMessageIds")]
        public bool AutoMessageIds { get; set; }

        /// <summary>
        /// With no initializer, both enum properties start at their enum's zero value, unlike the
        /// Google Vault folder type, which is preset.
        /// </summary>
        [ConfigurationMap("FileSystemArchiveDestinationFolderType")]
        public FileSystemArchiveDestinationFolderType DestinationFolderType { get; set; }

        [ConfigurationMap("FileSystemArchiveLabel")]
        public string ArchiveLabel { get; set; }

        [ConfigurationMap("FileSystemArchiveFormatType")]
        public FileSystemArchiveFormatType FormatType { get; set; }
    }
}
