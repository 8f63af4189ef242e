/*
 * Records address book outcomes. SaveAddressBookResult stores a book not yet present and, for
 * CalDAV imports with group creation on, also writes a group export success for any non-default
 * book. SaveAddressBookError writes a contact export failure for the book.
 */
using mireza.Common;
using mireza.Migration.Core;
using System;

namespace mireza.Migration.Oracle.Communications
{
    public class OracleCommunicationsAddressBookProcessor : IOracleCommunicationsAddressBookProcessor
    {
        private Configuration _configuration;
        private UserConfiguration _userConfiguration;
        private IUserStatistics _userStatistics;

        public OracleCommunicationsAddressBookProcessor(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics)
        {
            // All three dependencies are checked here, so later calls can use them without null
            // checks.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            _configuration = configuration;
            _userStatistics = userStatistics;
            _userConfiguration = userConfiguration;
        }

        public void SaveAddressBookResult(InternalAddressBook addressBook)
        {
            // A book that already exists is neither saved again nor given another group result.
            if (!addressBook.Exists())
            {
                addressBook.Save();
                // "Default" is the name the exporter gives the user's own /me book, which gets no
                // group entry.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.CalDAV &&
                    _configuration.CreateAddressBookGroups && addressBook.Name != "Default")
                {
                    ItemResult.SaveGroupExportResult(_configuration, _userStatistics, addressBook.Id, _userConfiguration.ImportName, "Group:" + addressBook.Name, null, ItemResult.RESULT_SUCCESS);
                }
            }
        }

        public void SaveAddressBookError(InternalAddressBook addressBook, Exception ex = null)
        {
            // addressBook may be null. The ?. then passes a null Id and leaves the name text as
            // just "AddressBook Error:".
            ItemResult.SaveContactExportResult(_configuration, _userStatistics, addressBook?.Id, _userConfiguration.ImportName, "AddressBook Error:" + addressBook?.Name, ex, ItemResult.RESULT_FAILURE);
        }
    }
}
