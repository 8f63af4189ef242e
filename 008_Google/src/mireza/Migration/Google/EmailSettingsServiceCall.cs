/*
 * Callback signature taking domain, username and value strings and returning nothing.
 */
namespace mireza.Migration.Google
{
    internal delegate void EmailSettingsServiceCall(string domainName, string username, string value);
}
