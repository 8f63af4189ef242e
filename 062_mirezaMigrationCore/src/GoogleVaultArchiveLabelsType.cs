namespace mireza.Migration.Core
{
    /// <summary>
    /// System labels of the messages in a Google Vault mail export (compared by name with the
    /// message's labels).
    /// </summary>
    public enum GoogleVaultArchiveLabelsType
    {
        Trash
    }
}
