/*
 * Kind of primary contact address: SMTP (0) or SIP (1).
 */
namespace mireza.Migration.Core
{
    public enum PrimaryContactType
    {
        SMTP,
        SIP,
    }
}
