/*
 * Carries the inputs for one profile migration: old and new email, password, domain, Outlook
 * version, new profile name, a proceed flag and an update URL.
 */
namespace CloudConfig.Models
{
    internal class OutlookProfileMigrateParameters
    {
        public string OldEmail { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool ProceedMigration { get; set; }
        public int OutLookVersion { get; set; }
        public string NewProfileName { get; set; }
        public string Office365UpdateForOffice2010Url { get; set; }
    }
}
