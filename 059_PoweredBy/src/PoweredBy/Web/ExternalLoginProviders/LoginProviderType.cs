/*
 * Identifies the external sign-in provider in use, Google or Microsoft.
 */
namespace PoweredBy.Web.ExternalLoginProviders
{
    public enum LoginProviderType
    {
        Google,
        Microsoft
    }
}
