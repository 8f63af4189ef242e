/*
 * Holds an account record read from JSON. Each property is bound by a JsonProperty attribute to a
 * snake_case key, and the nested AccountName carries the name parts found under the "name" key.
 * Newtonsoft.Json creates both types through their public parameterless constructors and then
 * fills them through the setters, which only store into private backing fields. Keys absent from
 * the JSON leave the strings and Name null and the three flags false, so readers must allow for
 * null.
 */
using Newtonsoft.Json;

internal sealed class AccountInfo
{
    [JsonProperty("account_id")]
    public string AccountId
    {
        get => this.accountId;
        set => this.accountId = value;
    }

    /// <summary>
    /// Null when the JSON has no "name" object, so check it before reading any name part.
    /// </summary>
    [JsonProperty("name")]
    public AccountName Name
    {
        get => this.name;
        set => this.name = value;
    }

    [JsonProperty("email")]
    public string Email
    {
        get => this.email;
        set => this.email = value;
    }

    [JsonProperty("email_verified")]
    public bool EmailVerified
    {
        get => this.emailVerified;
        set => this.emailVerified = value;
    }

    /// <summary>
    /// A missing key and an explicit false look the same here, since bool defaults to false.
    /// </summary>
    [JsonProperty("disabled")]
    public bool Disabled
    {
        get => this.disabled;
        set => this.disabled = value;
    }

    [JsonProperty("is_teammate")]
    public bool IsTeammate
    {
        get => this.isTeammate;
        set => this.isTeammate = value;
    }

    [JsonProperty("profile_photo_url")]
    public string ProfilePhotoUrl
    {
        get => this.profilePhotoUrl;
        set => this.profilePhotoUrl = value;
    }

    /// <summary>
    /// Every part is an independent string, and any of them may be null if its key is missing.
    /// </summary>
    public sealed class AccountName
    {
        [JsonProperty("given_name")]
        public string GivenName
        {
            get => this.givenName;
            set => this.givenName = value;
        }

        [JsonProperty("surname")]
        public string Surname
        {
            get => this.surname;
            set => this.surname = value;
        }

        [JsonProperty("familiar_name")]
        public string FamiliarName
        {
            get => this.familiarName;
            set => this.familiarName = value;
        }

        [JsonProperty("display_name")]
        public string DisplayName
        {
            get => this.displayName;
            set => this.displayName = value;
        }

        [JsonProperty("abbreviated_name")]
        public string AbbreviatedName
        {
            get => this.abbreviatedName;
            set => this.abbreviatedName = value;
        }

        public AccountName()
        {
        }

        private string givenName;
        private string surname;
        private string familiarName;
        private string displayName;
        private string abbreviatedName;
    }

    public AccountInfo()
    {
    }

    private string accountId;
    private AccountName name;
    private string email;
    private bool emailVerified;
    private bool disabled;
    private bool isTeammate;
    private string profilePhotoUrl;
}
