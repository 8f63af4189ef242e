namespace mireza.Migration.Core;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

public class Channel
{
    /// <summary>
    /// Gets or sets odataType.
    /// </summary>
    [JsonPropertyName("@odata.type")]
    public string OdataType { get; set; }

    /// <summary>
    /// Gets or sets id.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets displayName.
    /// </summary>
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets description.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets isFavoriteByDefault.
    /// </summary>
    [JsonPropertyName("isFavoriteByDefault")]
    public bool? IsFavoriteByDefault { get; set; }

    /// <summary>
    /// Gets or sets email.
    /// </summary>
    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>
    /// Gets or sets webUrl.
    /// </summary>
    [JsonPropertyName("webUrl")]
    public string WebUrl { get; set; }

    /// <summary>
    /// Gets or sets membershipType.
    /// </summary>
    [JsonPropertyName("membershipType")]
    public string MembershipType { get; set; }

    /// <summary>
    /// Gets or sets channelMembers.
    /// </summary>
    [JsonPropertyName("members")]
    public List<ChannelMember> ChannelMembers { get; set; }

    /// <summary>
    /// Gets or sets createdDateTime.
    /// </summary>
    [JsonPropertyName("createdDateTime")]
    public DateTimeOffset? CreatedDateTime { get; set; }
}
