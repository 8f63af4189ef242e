/*
 * Holds one email attachment: its file name, raw bytes and MIME content type.
 */
namespace Torletra.MailMigration.Models
{
    public class EmailAttachment
    {
        public string Name;
        public byte[] Data;
        public string ContentType;
    }
}
