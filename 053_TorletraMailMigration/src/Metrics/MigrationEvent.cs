/*
 * Builds a named analytics event for one migration run. It drops three client-platform properties,
 * tags the platform as the migration library, and records the migration id, the vendor and vendor
 * version (null becomes empty) and the creation time in UTC from the config.
 */
using System;
using Torletra.Analytics.Model;

namespace Torletra.MailMigration.Metrics
{
    internal class MigrationEvent : BaseEvent
    {
        internal MigrationEvent(string name, Config config) : base(null)
        {
            Properties.Remove("user.platform.channel");
            Properties.Remove("user.platform.clientVersion");
            Properties.Remove("user.platform.clientCulture");

            Name = name;
            Properties["user.platform"] = "data_migration_library";
            Properties.Add("user.migration", config.MigrationUuId);
            Properties.Add("user.migration.version", config.MigrationVendorVersion ?? string.Empty);
            Properties.Add("user.migration.vendor", config.MigrationVendor ?? string.Empty);
            Properties.Add("user.migration.timestamp", DateTime.UtcNow.ToString("u"));
        }
    }
}
