using Newtonsoft.Json;

/// <summary>
/// Represents an access token response
/// </summary>
internal sealed class TokenResponse
{
    /// <summary>
    /// Property names follow the snake_case keys of the token endpoint's JSON, not the C# names.
    /// </summary>
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("user_id")]
    public string UserId { get; set; }
}
