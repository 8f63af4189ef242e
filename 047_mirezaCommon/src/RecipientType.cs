/*
 * Recipient roles, with All valued 0 ahead of To, Cc, Bcc and From.
 */
namespace mireza.Common
{
    public enum RecipientType
    {
        All,
        To,
        Cc,
        Bcc,
        From
    }

}
