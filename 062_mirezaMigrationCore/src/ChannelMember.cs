namespace mireza.Migration.Core;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The type ChannelMember.
/// </summary>
public class ChannelMember
{
    /// <summary>
    /// Gets or sets odataType.
    /// </summary>
    [JsonPropertyName("@odata.type")]
    public string OdataType { get; set; }

    /// <summary>
    /// Gets or sets userOdataBind.
    /// </summary>
    [JsonPropertyName("user@odata.bind")]
    public string UserOdataBind { get; set; }

    /// <summary>
    /// Gets or sets id.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets roles.
    /// </summary>
    [JsonPropertyName("roles")]
    public IList<string> Roles { get; set; }

    /// <summary>
    /// Gets or sets displayName.
    /// </summary>
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets userId.
    /// The associated user's ID.
    /// </summary>
    [JsonPropertyName("userId")]
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets email.
    /// The email address for the user. This might be null or empty for users on tenants with disabled email addresses.
    /// </summary>
    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>
    /// Serialises with default options, so the output uses the JSON property names from the
    /// attributes and includes null members.
    /// </summary>
    public override string ToString()
    {
        return System.Text.Json.JsonSerializer.Serialize(this);
    }
}
