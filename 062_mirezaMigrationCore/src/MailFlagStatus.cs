/*
 * Lists a mail flag's status; None, with value 0, is the default.
 */
namespace mireza.Migration.Core
{
    public enum MailFlagStatus
    {
        None,
        Complete,
        Marked
    }
}
