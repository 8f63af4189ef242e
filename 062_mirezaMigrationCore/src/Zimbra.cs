/*
 * Provides a reporting category attribute for this platform and a helper that stores a single item
 * id in a dictionary under the ZIMBRA_ID key. For example, CreateMailId("42") gives {"ZimbraId":
 * "42"}, and GetMail on that dictionary returns true with "42".
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;
    using System.Linq;

    public class Zimbra : ReportingLayoutCategoryAttribute
    {
    }

    public class ZimbraFailedItemHelper
    {
        public const string ZIMBRA_ID = "ZimbraId";
        /// <summary>
        /// Returns false with a null id when the dictionary is null, empty, or lacks the key. A key
        /// that is present but holds null still returns true.
        /// </summary>
        public static bool GetMail(Dictionary<string, string> keyValuePairs, out string zimbraId)
        {
            zimbraId = null;

            if (keyValuePairs == null || !keyValuePairs.Any())
            {
                return false;
            }

            if (!keyValuePairs.ContainsKey(ZIMBRA_ID))
            {
                return false;
            }

            zimbraId = keyValuePairs[ZIMBRA_ID];

            return true;
        }
        public static Dictionary<string, string> CreateMailId(string zimbraId)
        {
            return new Dictionary<string, string>
            {
                { ZIMBRA_ID, zimbraId }
            };
        }
    }
}
