/*
 * Lists primary contact address kinds; SMTP is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum PrimaryContactType
    {
        SMTP,
        SIP
    }
}
