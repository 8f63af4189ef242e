/*
 * Groups the switches for document export from a file system: resolving AD email addresses,
 * top-level folder, sharing type, excluded AD accounts and setting the migrating user as owner.
 * Unlike the Exchange models, it has no base class and no validator.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using mireza.Migration.Core;


namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class FileSystemExport 
    {
        [ConfigurationMap("DocumentsResolveAdEmailAddresses")]
        public bool  DocumentsResolveAdEmailAddresses { get; set; }

        [ConfigurationMap("DocumentsTopLevelFolder")]
        public bool DocumentsTopLevelFolder { get; set; }

        [ConfigurationMap("DocumentFileSystemSharingType")]
        public DocumentEmailSharingType DocumentSharingType { get; set; }

        /// <summary>
        /// The list has no initializer, so it stays null until something assigns it.
        /// </summary>
        [ConfigurationMap("DocumentsExcludedActiveDirectoryAccounts")]
        public List<String> DocumentsExcludedADAccounts { get; set; }

        [ConfigurationMap("DocumentsSetMigratingUserAsOwner")]
        public Boolean DocumentsSetMigratingUserAsOwner { get; set; }
    }


  
}
