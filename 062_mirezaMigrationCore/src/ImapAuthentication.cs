/*
 * Lists IMAP authentication modes with fixed values 0 to 2, each with display text in a
 * Description attribute.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum ImapAuthentication
    {
        [Description("Admin Credentials")]
        AdminCredentials = 0,

        [Description("User Credentials")]
        UserCredentials = 1,

        [Description("Proxy Auth")]
        ProxyAuth = 2
    }
}
