using mireza.Migration.Core;
using System;

namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// Defines an interface for Oracle communications Address Book related actions
    /// </summary>
    public interface IOracleCommunicationsAddressBookProcessor
    {
        /// <summary>
        /// Save AddressBook Result
        /// </summary>
        /// <param name="addressBook"></param>
        void SaveAddressBookResult(InternalAddressBook addressBook);

        /// <summary>
        /// Track Save Address Book Error
        /// </summary>
        /// <param name="addressBook"></param>
        /// <param name="ex"></param>
        void SaveAddressBookError(InternalAddressBook addressBook, Exception ex = null);
    }
}
