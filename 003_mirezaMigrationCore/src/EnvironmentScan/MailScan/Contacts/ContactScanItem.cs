/*
 * One contact read during a scan. The contact aggregator counts each one and tallies HasPicture
 * and HasAttachments.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    public class ContactScanItem
    {
        public string Surname { get; set; }

        public string Forenames { get; set; }

        public string EmailAddress { get; set; }

        public string EmailDisplayName { get; set; }

        public bool HasPicture { get; set; }

        public bool HasAttachments { get; set; }
    }
}
