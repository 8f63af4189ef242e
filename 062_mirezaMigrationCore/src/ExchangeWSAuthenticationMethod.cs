namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum ExchangeWSAuthenticationMethod
    {
        ApplicationImpersonation,
        Basic,
        CertificateBased,
        ClientCertificateOAuth,
        EwsOAuthCertificateBased,
        Google,
        Impersonation,
        Mapi,
        Modern,
        ModernAuthentication,
        ModernOAuth2Token,
        OAuthAppOnly,
        OAuthAppOnlyToken,
        OAuthDelegated,
        OAuth
    }
}
