using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// The site users as the SharePoint REST API returns them (verbose OData: "d" holds the
    /// results and the link to the next page).
    /// </summary>
    public class OneDriveUserCollection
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
            public int Id { get; set; }

            public string Title { get; set; }

            public string Email { get; set; }

            public string LoginName { get; set; }

            public bool IsSiteAdmin { get; set; }

            public int PrincipalType { get; set; }
        }
    }
}
