/*
 * A data holder for one mailbox migration record. It holds identifiers, user name and SMTP
 * address, mailbox size, license, migrate and deleted flags, and a status string.
 */
namespace CloudConfig.Models
{
    public class Migration
    {
        public int MigID { get; set; }
        public string MigUsername { get; set; }
        public string MigSMTPEmail { get; set; }
        public int MbSize { get; set; }
        public bool ToMigrate { get; set; }
        public string migStatus { get; set; }
        public int ProjectID { get; set; }
        public int UserID { get; set; }
        public string License { get; set; }
        public bool Deleted { get; set; }
    }
}
