/*
 * Builds an analytics event for data migration. It starts from a base event made with no user
 * settings and removes three client-platform properties. It then marks the platform as the
 * migration library and adds the migration id, version, vendor and a UTC timestamp.
 */
using System;
using Torletra.Analytics.Model;
using Torletra.Analytics.Client.Model;

namespace Torletra.MailMigration.Metrics
{
    internal class MigrationEvent : BaseEvent
    {
        internal MigrationEvent(String name, Config config)
            : base((Torletra.Json.Outlook.UserSettingsOutlook)null)
        {
            Properties.Remove("user.platform.channel");
            Properties.Remove("user.platform.clientVersion");
            Properties.Remove("user.platform.clientCulture");

            Name = name;
            Properties["user.platform"] = "data_migration_library";

            Properties.Add("user.migration", config.MigrationUuId);
            // A missing version or vendor is stored as an empty string rather than null.
            Properties.Add("user.migration.version", config.MigrationVendorVersion ?? String.Empty);
            Properties.Add("user.migration.vendor", config.MigrationVendor ?? String.Empty);

            // The "u" format is the universal sortable pattern, which ends in Z.
            Properties.Add("user.migration.timestamp", DateTime.UtcNow.ToString("u"));
        }
    }
}
