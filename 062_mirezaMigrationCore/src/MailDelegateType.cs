/*
 * String names of the three mailbox delegate permission types.
 */
namespace mireza.Migration.Core
{
    public class MailDelegateType
    {
        public const string SendAs = "SendAs";
        public const string SendOnBehalf = "SendOnBehalf";
        public const string FullAccess = "FullAccess";
    }
}
