/*
 * Marks whether mail processing handles mail messages or chat messages.
 */
namespace mireza.Migration.Google
{
    public enum MailProcessingMode
    {
        Mail,
        Chat
    }
}
