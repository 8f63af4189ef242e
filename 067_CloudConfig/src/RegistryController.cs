/*
 * Writes and reads a per-user registry flag that marks the Outlook profile migration as finished.
 * Both methods log and swallow any exception, so a registry failure reads as not completed.
 */
using CloudConfig.Loggers;
using Microsoft.Win32;
using System;

namespace CloudConfig
{
    public class RegistryController
    {
        public const string OUTLOOK_PROFILE_MIGRATION_COMPLETED_REGISTRY_PATH = @"Software\RenriRex\OutlookConfig";
        public const string MIGRATION_COMPLETED_KEY = "Migration Completed";

        private static readonly CloudConfigLogger _logger = new CloudConfigLogger("RegistryController");

        public static void MigrateOutlookProfileCompletedWritekey()
        {
            try
            {
                var subKey = Registry.CurrentUser.CreateSubKey(OUTLOOK_PROFILE_MIGRATION_COMPLETED_REGISTRY_PATH);
                // A bool is not a native registry type, so it is stored as the text "True"; the
                // reader therefore compares text.
                subKey?.SetValue(MIGRATION_COMPLETED_KEY, true);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Write registry key error");
            }   
        }

        public static bool MigrateOutlookProfileCompletedReadKey()
        {
            var migrationCompletedKeyValue = false;
            try
            {
                // CreateSubKey also creates the key when it is missing; the value is then null and
                // the result stays false.
                var subKey = Registry.CurrentUser.CreateSubKey(OUTLOOK_PROFILE_MIGRATION_COMPLETED_REGISTRY_PATH);
                if (subKey != null)
                {
                    var storedValue = subKey.GetValue(MIGRATION_COMPLETED_KEY);
                    if (storedValue != null)
                    {
                        // Only "true" in any letter case counts, so a stored "1" yields false.
                        migrationCompletedKeyValue =
                            string.Compare(storedValue.ToString(), "true", StringComparison.CurrentCultureIgnoreCase) == 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Read registry key error");
            }

            return migrationCompletedKeyValue;
        }
    }
}
