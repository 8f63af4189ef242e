/*
 * Settings for exporting documents from a file system: AD address resolution, a top-level folder
 * switch, a sharing type, excluded AD accounts and whether the migrating user becomes owner; the
 * advanced class is empty.
 */
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class FileSystemExport
    {
        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsResolveAdEmailAddresses")]
        public bool DocumentsResolveAdEmailAddresses { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsTopLevelFolder")]
        public bool DocumentsTopLevelFolder { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentFileSystemSharingType")]
        public mireza.Migration.Core.DocumentEmailSharingType DocumentSharingType { get; set; }

        /// <summary>
        /// Unassigned, this list stays null rather than empty.
        /// </summary>
        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsExcludedActiveDirectoryAccounts")]
        public List<string> DocumentsExcludedADAccounts { get; set; }

        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsSetMigratingUserAsOwner")]
        public bool DocumentsSetMigratingUserAsOwner { get; set; }
    }

    public class FileSystemExportAdvanced    
    {         
      
    }
}
