namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum GoogleAuthenticationMethod
    {
        ApplicationDefault,
        Certificate,
        CertificateAuthentication,
        Google2Loauth,
        GoogleServiceAccount,
        Json,
        JsonAuthentication,
        JsonKey,
        JsonKeyFile,
        OAuthToken,
        P12,
        P12Key,
        PrivateKey,
        ServiceAccount,
        ServiceAccountWithJson,
        Standard
    }
}
