/*
 * Packs a Dropbox id into a string dictionary under the "DropboxId" key and reads it back, so
 * CreateDocumentId output round-trips through GetDocumentId.
 */
using System.Collections.Generic;
using System.Linq;

using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core
{
    public static class DropboxFailedItemHelper
    {
        public const string DROPBOX_ID = "DropboxId";

        /// <summary>
        /// Returns false with a null out value for a null, empty or keyless dictionary; a present
        /// key is returned even when its value is null.
        /// </summary>
        public static bool GetDocumentId(Dictionary<string, string> keyValuePairs, out string dropboxId)
        {
            dropboxId = null;

            if (keyValuePairs?.Any() == true)
            {
                if (keyValuePairs.ContainsKey(DROPBOX_ID))
                {
                    dropboxId = keyValuePairs[DROPBOX_ID];
                    return true;
                }
            }

            return false;
        }

        public static Dictionary<string, string> CreateDocumentId(string dropboxId)
        {
            return new Dictionary<string, string>
            {
                { DROPBOX_ID, dropboxId }
            };
        }
    }
}
