/*
 * Lists modes for processing mail; Mail is 0 and so the default.
 */
namespace mireza.Migration.Core
{
    public enum MailProcessingMode
    {
        Mail,
        Chat,
        Archive,
        Backup
    }
}
