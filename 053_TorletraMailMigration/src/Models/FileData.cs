namespace Torletra.MailMigration.Models
{
    /// <summary>
    /// The object that wraps the incoming file information.
    /// </summary>
    public class FileData
    {
        /// <summary>
        /// Arguments are stored as given; nothing is checked or copied here.
        /// </summary>
        public FileData(string fileName, byte[] fileBytes, string fileOwnerEmail, string[] fileRecipients)
        {
            FileBytes = fileBytes;
            FileOwnerEmail = fileOwnerEmail;
            FileRecipients = fileRecipients;
            FileName = fileName;
        }
        
        public string FileName { get; }
        /// <summary>
        /// Byte[] of the file to be encrypted and base64 encoded.
        /// </summary>
        public byte[] FileBytes { get; }

        /// <summary>
        /// The owner of this file.
        /// </summary>
        public string FileOwnerEmail { get; }

        /// <summary>
        /// The recipients of the encrypted file object.
        /// </summary>
        public string[] FileRecipients { get; }
    }
}
