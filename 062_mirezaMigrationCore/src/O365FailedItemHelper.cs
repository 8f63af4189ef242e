/*
 * Converts failed mail and document items to and from string dictionaries so their identifiers can
 * be stored as source ids and read back. Mail items carry a message id and a folder id. Document
 * items carry a library id, a library creation time written in FailedItemDateFormat, and an item
 * id. That item id is an integer list item id for on-premises SharePoint and a GUID unique id
 * otherwise. The readers report missing keys or unparsable ids through false or null instead of
 * throwing.
 */
using mireza.Migration.Core.FailedItems.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace mireza.Migration.Core
{
    public class O365FailedItemHelper
    {
        /// <summary>How dates are written into (and read back from) a failed item's source ids.</summary>
        private const string FailedItemDateFormat = "yyyy-MM-dd'T'HH:mm:ss.fff";

        public struct O365IDs
        {
            public const string DOCUMENT_ITEM_ID = "DocumentID";
            public const string DOCUMENT_LIBRARY_ID = "LibraryID";
            public const string DOCUMENT_LIBRARY_CREATED = "LibraryCreated";
            public const string FOLDER_ID = "FolderID";
            public const string MESSAGE_ID = "MessageID";
        }

        /// <summary>
        /// Returns true only when both the message and folder keys are present; otherwise both
        /// outputs stay null.
        /// </summary>
        public static bool GetFailedMailItem(Dictionary<string, string> keyValuePairs, out string messageId, out string folderId)
        {
            messageId = null;
            folderId = null;

            if (keyValuePairs == null || !keyValuePairs.Any())
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(O365IDs.MESSAGE_ID))
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(O365IDs.FOLDER_ID))
            {
                return false;
            }

            messageId = keyValuePairs[O365IDs.MESSAGE_ID];
            folderId = keyValuePairs[O365IDs.FOLDER_ID];

            return true;
        }

        public static Dictionary<string, string> CreateFailedMailItemDictionary(string mailId, string folderId)
        {
            return new Dictionary<string, string>
            {
                { O365IDs.MESSAGE_ID,mailId},
                { O365IDs.FOLDER_ID,folderId}
            };
        }

        public static O365FailedDocumentItem GetFailedDocumentItem(bool isSharePointOnPremise, Dictionary<string, string> keyValuePairs)
        {
            if (keyValuePairs == null || !keyValuePairs.Any())
            {
                return null;
            }

            if (!keyValuePairs.ContainsKey(O365IDs.DOCUMENT_ITEM_ID))
            {
                return null;
            }

            if (!keyValuePairs.ContainsKey(O365IDs.DOCUMENT_LIBRARY_ID))
            {
                return null;
            }

            if (!keyValuePairs.ContainsKey(O365IDs.DOCUMENT_LIBRARY_CREATED))
            {
                return null;
            }

            // Document ID
            Guid documentUniqueId = Guid.Empty;

            // The same DocumentID text is parsed one of two ways depending on the flag. For
            // example, "42" parses as a list item id on-premises, but fails the GUID parse
            // otherwise and returns null.
            if (!isSharePointOnPremise && !Guid.TryParse(keyValuePairs[O365IDs.DOCUMENT_ITEM_ID], out documentUniqueId))
            {
                return null;
            }

            int documentListItemId = 0;

            if (isSharePointOnPremise && !int.TryParse(keyValuePairs[O365IDs.DOCUMENT_ITEM_ID], out documentListItemId))
            {
                return null;
            }

            O365FailedDocumentItem o365FailedDocumentItem = new O365FailedDocumentItem();

            if (isSharePointOnPremise)
            {
                o365FailedDocumentItem.DocumentListItemId = documentListItemId;
            }
            else
            {
                o365FailedDocumentItem.DocumentUniqueId = documentUniqueId;
            }

            o365FailedDocumentItem.LibraryId = keyValuePairs[O365IDs.DOCUMENT_LIBRARY_ID];

            // An empty creation value leaves LibraryCreated at its default. A non-empty value that
            // does not match the format makes ParseExact throw, and nothing here catches that
            // exception.
            if (!string.IsNullOrEmpty(keyValuePairs[O365IDs.DOCUMENT_LIBRARY_CREATED]))
            {
                o365FailedDocumentItem.LibraryCreated = DateTime.ParseExact(keyValuePairs[O365IDs.DOCUMENT_LIBRARY_CREATED],
                    FailedItemDateFormat, CultureInfo.InvariantCulture);
            }

            return o365FailedDocumentItem;
        }

        /// <summary>
        /// Writes the same three keys and date format that GetFailedDocumentItem reads, so its
        /// output can be parsed back with the same on-premises flag.
        /// </summary>
        public static Dictionary<string, string> CreateFailedDocumentItem(bool isSharePointOnPremise, InternalSharePointItem internalSharePointItem)
        {
            return new Dictionary<string, string>
            {
                { O365IDs.DOCUMENT_LIBRARY_ID,internalSharePointItem.LibraryIdTitle.Id},
                { O365IDs.DOCUMENT_LIBRARY_CREATED,internalSharePointItem.LibraryIdTitle.Created.ToString(FailedItemDateFormat)},
                { O365IDs.DOCUMENT_ITEM_ID,isSharePointOnPremise ? internalSharePointItem.ItemId.ToString() : internalSharePointItem.UniqueId}
            };
        }
    }
}
