/*
 * Stores and reads a failed Box document id under the FailedItemHelper.FailedDocument key of a
 * string dictionary. CreateFailedDocumentDictionary builds the one-entry map that
 * GetFailedDocumentItem reads back.
 */
using mireza.Migration.Core.Enums;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public static class BoxFailedItemHelper
    {
        public static string GetFailedDocumentItem(Dictionary<string, string> keyValuePairs)
        {
            // A null or empty dictionary, or one lacking the key, yields null instead of throwing.
            if (!(keyValuePairs?.Any() ?? false))
            {
                return null;
            }

            if(!keyValuePairs.ContainsKey(FailedItemHelper.FailedDocument))
            {
                return null;
            }

            return keyValuePairs[FailedItemHelper.FailedDocument];
        }

        public static Dictionary<string, string> CreateFailedDocumentDictionary(string documentId)
        {
            return new Dictionary<string, string>() { { FailedItemHelper.FailedDocument, documentId } };
        }
    }
}
