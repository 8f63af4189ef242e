/// <summary>
/// Holds account details that Newtonsoft.Json reads from JSON. The JsonProperty attributes map each
/// snake_case key to a property, and the nested UserName type takes the parts of the name from the
/// "name" object. Each accessor only stores or returns its backing field, with no checks or
/// conversion. So a key missing from the JSON leaves a string or object property null and a bool
/// property false.
/// </summary>
internal sealed class AccountInfo
{
    private string accountId;
    /// <summary>
    /// Filled from the nested "name" JSON object as a UserName instance; it stays null when the
    /// response has no "name" key.
    /// </summary>
    private AccountInfo.UserName name;
    private string email;
    private bool emailVerified;
    private bool disabled;
    private bool isTeammate;
    private string profilePhotoUrl;

    [Newtonsoft.Json.JsonProperty("account_id")]
    public string AccountId
    {
        get
        {
            return accountId;
        }

        set
        {
            accountId = value;
        }
    }

    [Newtonsoft.Json.JsonProperty("name")]
    public AccountInfo.UserName Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    [Newtonsoft.Json.JsonProperty("email")]
    public string Email
    {
        get
        {
            return email;
        }

        set
        {
            email = value;
        }
    }

    /// <summary>
    /// Bound as a plain bool, so an absent or null-free missing key reads as false rather than
    /// unknown.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("email_verified")]
    public bool EmailVerified
    {
        get
        {
            return emailVerified;
        }

        set
        {
            emailVerified = value;
        }
    }

    /// <summary>
    /// Also defaults to false when the key is absent, so a missing value cannot be told apart from
    /// an account reported as enabled.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("disabled")]
    public bool Disabled
    {
        get
        {
            return disabled;
        }

        set
        {
            disabled = value;
        }
    }

    [Newtonsoft.Json.JsonProperty("is_teammate")]
    public bool IsTeammate
    {
        get
        {
            return isTeammate;
        }

        set
        {
            isTeammate = value;
        }
    }

    /// <summary>
    /// Kept as the raw string from the JSON; no URI parsing happens here, and it is null when the
    /// key is absent.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("profile_photo_url")]
    public string ProfilePhotoUrl
    {
        get
        {
            return profilePhotoUrl;
        }

        set
        {
            profilePhotoUrl = value;
        }
    }

    /// <summary>
    /// Receives the fields of the "name" object. Every part is an independent string with no
    /// derivation between them, so a display name is never built from the given name and surname
    /// here.
    /// </summary>
    public sealed class UserName
    {
        private string givenName;
        private string surname;
        private string familiarName;
        private string displayName;
        private string abbreviatedName;

        [Newtonsoft.Json.JsonProperty("given_name")]
        public string GivenName
        {
            get
            {
                return givenName;
            }

            set
            {
                givenName = value;
            }
        }

        [Newtonsoft.Json.JsonProperty("surname")]
        public string Surname
        {
            get
            {
                return surname;
            }

            set
            {
                surname = value;
            }
        }

        [Newtonsoft.Json.JsonProperty("familiar_name")]
        public string FamiliarName
        {
            get
            {
                return familiarName;
            }

            set
            {
                familiarName = value;
            }
        }

        /// <summary>
        /// Stored exactly as supplied, with no fallback to the other name parts when it is missing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("display_name")]
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
            }
        }

        [Newtonsoft.Json.JsonProperty("abbreviated_name")]
        public string AbbreviatedName
        {
            get
            {
                return abbreviatedName;
            }

            set
            {
                abbreviatedName = value;
            }
        }
    }
}
