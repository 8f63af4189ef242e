/*
 * Models a Graph user-list response: "@odata.context" plus a "value" array of users, each mapped
 * from its JSON names by Newtonsoft.Json.
 */
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.O365Group
{
    /// <summary>
    /// Deserialization fills the context and the Values list. User is nested here and holds each
    /// directory user's fields.
    /// </summary>
    public class O365User
    {
        [Newtonsoft.Json.JsonProperty("@odata.context")]
        public string OdataContext { get; set; }
        [Newtonsoft.Json.JsonProperty("value")]
        public IList<User> Values { get; set; }
        public class User
        {
            [Newtonsoft.Json.JsonProperty("businessPhones")]
            public IList<string> BusinessPhones { get; set; }
            [Newtonsoft.Json.JsonProperty("displayName")]
            public string DisplayName { get; set; }
            [Newtonsoft.Json.JsonProperty("givenName")]
            public string GivenName { get; set; }
            /// <summary>
            /// JobTitle and OfficeLocation are typed object, so a null or any other JSON value for
            /// them deserializes without a type error.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("jobTitle")]
            public object JobTitle { get; set; }
            [Newtonsoft.Json.JsonProperty("mail")]
            public string Mail { get; set; }
            [Newtonsoft.Json.JsonProperty("mobilePhone")]
            public string MobilePhone { get; set; }
            [Newtonsoft.Json.JsonProperty("officeLocation")]
            public object OfficeLocation { get; set; }
            [Newtonsoft.Json.JsonProperty("preferredLanguage")]
            public string PreferredLanguage { get; set; }
            [Newtonsoft.Json.JsonProperty("surname")]
            public string Surname { get; set; }
            [Newtonsoft.Json.JsonProperty("userPrincipalName")]
            public string UserPrincipalName { get; set; }
            /// <summary>
            /// Id holds the user's directory id as text.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("id")]
            public string Id { get; set; }

        }
    }
}
