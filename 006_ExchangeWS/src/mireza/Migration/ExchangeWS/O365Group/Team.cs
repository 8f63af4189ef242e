using System.Collections.Generic;

namespace mireza.Migration.Core  // the newer callers (029: Core.Team) find it with Core's other team settings
{
    /// <summary>
    /// Create and/or retrieve a team from a group.
    /// https://docs.microsoft.com/en-us/graph/api/resources/team?view=graph-rest-1.0
    /// Also, see 
    /// https://docs.microsoft.com/en-us/graph/api/team-put-teams?view=graph-rest-1.0&tabs=csharp
    /// </summary>
    public class Team
    {
        /// <summary>
        /// Written even when null, as are the other properties without NullValueHandling.Ignore.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("template@odata.bind")]
        public string TemplateOdataBind { get; set; }       // String containing the OData template binding.

        /// <summary>
        /// Ignore leaves owners out of the serialized JSON when the array is null, instead of
        /// sending null. MembersODataBind works the same way.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("owners@odata.bind", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string[] OwnersODataBind { get; set; }       // String containing the OData owners binding.

        [Newtonsoft.Json.JsonProperty("members@odata.bind", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string[] MembersODataBind { get; set; }      // String containing the OData members binding.

        [Newtonsoft.Json.JsonProperty("visibility")]
        public string Visibility { get; set; }              // Private or public visibility of the group the team is based on.

        /// <summary>
        /// A name for the team.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("displayName")]
        public string DisplayName { get; set; }             // A name for the team. This is sometimes identical to the associated group's name property.

        /// <summary>
        /// An optional description for the team.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }             // An optional description for the team. This is set from the group’s description property.

        /// <summary>
        /// <seealso cref="https://docs.microsoft.com/en-us/graph/api/channel-list?view=graph-rest-1.0&tabs=csharp"/>
        /// </summary>
        [Newtonsoft.Json.JsonProperty("channels")]
        public List<Channel> Channels { get; set; }

        /// <summary>
        /// When left null, the settings objects serialize as JSON null instead of being omitted.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("memberSettings")]
        public MemberSettings MemberSettings { get; set; }

        [Newtonsoft.Json.JsonProperty("guestSettings")]
        public GuestSettings GuestSettings { get; set; }

        [Newtonsoft.Json.JsonProperty("funSettings")]
        public FunSettings FunSettings { get; set; }

        [Newtonsoft.Json.JsonProperty("messagingSettings")]
        public MessagingSettings MessagingSettings { get; set; }

        [Newtonsoft.Json.JsonProperty("installedApps")]
        public IList<InstalledApp> InstalledApps { get; set; }
    }
}
