/*
 * Callback signature mapping a domain name string to one string result.
 */
namespace mireza.Migration.Google
{    
    internal delegate string SettingsServiceCall(string domainName);
}
