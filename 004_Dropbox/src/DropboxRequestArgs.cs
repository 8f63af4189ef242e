/*
 * Request bodies that Newtonsoft.Json turns into snake_case JSON through their JsonProperty names:
 * folder-listing options, folder-metadata options and an account id. The bool and int properties
 * are value types, so a value left unset is still written, as false or 0.
 */
using Newtonsoft.Json;

internal sealed class ListFolderArgs
{
    private bool _recursive;
    private bool _includeMediaInfo;
    private bool _includeHasExplicitSharedMembers;
    /// <summary>
    /// Backs Limit; it stays 0 when the caller never sets it, and that 0 is serialized like any
    /// other value.
    /// </summary>
    private int _limit;

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("recursive")]
    public bool Recursive
    {
        get { return this._recursive; }
        set { this._recursive = value; }
    }

    [JsonProperty("include_media_info")]
    public bool IncludeMediaInfo
    {
        get { return this._includeMediaInfo; }
        set { this._includeMediaInfo = value; }
    }

    [JsonProperty("include_has_explicit_shared_members")]
    public bool IncludeHasExplicitSharedMembers
    {
        get { return this._includeHasExplicitSharedMembers; }
        set { this._includeHasExplicitSharedMembers = value; }
    }

    [JsonProperty("limit")]
    public int Limit
    {
        get { return this._limit; }
        set { this._limit = value; }
    }
}

/// <summary>
/// Carries the same path and flag keys as ListFolderArgs, but without recursive or limit.
/// </summary>
internal sealed class FolderMetadataOptions
{
    private bool _includeMediaInfo;
    private bool _includeHasExplicitSharedMembers;

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("include_media_info")]
    public bool IncludeMediaInfo
    {
        get { return this._includeMediaInfo; }
        set { this._includeMediaInfo = value; }
    }

    [JsonProperty("include_has_explicit_shared_members")]
    public bool IncludeHasExplicitSharedMembers
    {
        get { return this._includeHasExplicitSharedMembers; }
        set { this._includeHasExplicitSharedMembers = value; }
    }
}

/// <summary>
/// Wraps a single id so that it serializes as an object with one key.
/// </summary>
internal sealed class AccountIdArg
{
    [JsonProperty("account_id")]
    public string AccountId { get; set; }
}
