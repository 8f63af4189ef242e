/*
 * Contract for the version-specific migrators. They store credentials, build a new mail profile
 * and report progress through the Progress event.
 */
namespace CloudConfig.Migration
{
    using System;
    using Models;

    public interface IOutlookProfileMigrator
    {
        StatusOfMigration MigrateOutlook(string email, string password, string domain, string newProfileName, string oldEmail);
        void SavePassword(string username, string password);

        event EventHandler Progress;
    }
}
