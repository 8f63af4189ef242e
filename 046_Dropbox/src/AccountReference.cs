/*
 * Binds the single JSON key account_id to AccountId, which stays null when that key is absent.
 */
using Newtonsoft.Json;

internal sealed class AccountReference
{
    [JsonProperty("account_id")]
    public string AccountId
    {
        get => this.accountId;
        set => this.accountId = value;
    }

    public AccountReference()
    {
    }

    private string accountId;
}
