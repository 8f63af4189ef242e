using System.Text.Json.Serialization;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Payload object whose single property is written under the OData binding name that
    /// System.Text.Json emits.
    /// </summary>
    public class InstalledApp
    {
        [JsonPropertyName("teamsApp@odata.bind")]
        public string TeamsAppOdataBind { get; set; }
    }
}
