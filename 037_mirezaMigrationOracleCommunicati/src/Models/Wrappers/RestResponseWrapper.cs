/*
 * Builds address-book-list JSON from URIs, naming each book by its position, with "addressbook" in
 * front.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Oracle.Communications.Models.Wrappers
{
    public class RestResponseWrapper
    {
        public static string GenerateResponseJSON(IEnumerable<string> uris)
        {
            AddressBookListResponse response = new()
            {
                addressbook = uris?.Select((x, i) => new AddressBookEntry
                {
                    uri = x,
                    displayname = i.ToString()
                }).ToArray()
            };
            return "addressbook" + JsonConvert.SerializeObject(response);
        }
    }
}
