/*
 * Builds contacts-response JSON from a list of URIs, with the literal "addressbook" in front of
 * it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Oracle.Communications.Models.Wrappers
{
    public class AddressBookResponseWrapper
    {
        public static string GenerateResponseJSON(IEnumerable<string> uris, int totalResults)
        {
            ContactsResponse addressBook = new()
            {
                entry = uris?.Select(x => new AddressBookItem { uri = x }).ToArray(),
                totalResults = totalResults.ToString()
            };
            // The prefix is added outside the serialized object, so callers get it before the
            // opening brace.
            return "addressbook" + JsonConvert.SerializeObject(addressBook);
        }
    }
}
