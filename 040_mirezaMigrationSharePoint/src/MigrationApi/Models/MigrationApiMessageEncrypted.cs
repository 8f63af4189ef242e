using System;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// The encrypted envelope of a Migration API queue message: the job it belongs to, the
    /// Base64 AES-256-CBC initialization vector and the Base64 encrypted JSON of the message.
    /// </summary>
    public class MigrationApiMessageEncrypted
    {
        public Guid? JobId { get; set; }
        public string Iv { get; set; }
        public string Content { get; set; }
    }
}
