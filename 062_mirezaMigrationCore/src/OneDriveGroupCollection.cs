/*
 * Newtonsoft.Json fills these nested types when a group listing is deserialized into Data. D
 * carries one Page holding Result entries and the next-page link; callers keep reading while Next
 * is set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    /// <summary>
    /// The site groups as the SharePoint REST API returns them (verbose OData: "d" holds the
    /// results and the link to the next page).
    /// </summary>
    public class OneDriveGroupCollection
    {
        public class Data
        {
            [JsonProperty("d")]
            public Page D { get; set; }
        }

        public class Page
        {
            [JsonProperty("results")]
            public List<Result> Results { get; set; }

            [JsonProperty("__next")]
            public string Next { get; set; }
        }

        public class Result
        {
            /// <summary>
            /// Result properties carry no JsonProperty attributes, so they bind by property name,
            /// which Newtonsoft.Json matches case-insensitively.
            /// </summary>
            public int Id { get; set; }

            public string Title { get; set; }

            public string LoginName { get; set; }

            public string Description { get; set; }

            public string OwnerTitle { get; set; }

            public int PrincipalType { get; set; }
        }
    }
}
