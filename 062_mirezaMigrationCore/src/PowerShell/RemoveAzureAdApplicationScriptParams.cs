namespace mireza.Migration.Core.PowerShell
{
    /// <summary>
    /// Parameters of the script that removes an Azure AD application: the credentials of the app
    /// doing the removal (AppId, ClientSecret, TenantId) and the id of the app removed.
    /// </summary>
    public class RemoveAzureAdApplicationScriptParams
    {
        public string AppId { get; set; }

        public string TenantId { get; set; }

        public string ClientSecret { get; set; }

        public string AppIdDelete { get; set; }
    }
}
