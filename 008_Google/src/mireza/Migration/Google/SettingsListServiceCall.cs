/*
 * Callback signature mapping a domain name string to a list of strings.
 */
using System.Collections.Generic;

namespace mireza.Migration.Google
{    
    internal delegate List<string> SettingsListServiceCall(string domainName);
}
