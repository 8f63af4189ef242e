/*
 * Persists installer settings as values under one HKLM registry key and wraps every registry read
 * and write in a retry executor, labelled per operation. Load builds a SettingsInfo from the key
 * and flags upgrades from versions before 4.4. ApplyBackupSettings overlays only the backup
 * options, Save writes the full set and deletes values for unset optional numbers, and SaveDb
 * writes just the connection strings. TryResolveSettingFromPreviousVersionWix moves settings left
 * in the 32-bit registry view into the default view and must run before Load for the copied values
 * to be read.
 */
using mireza.Common;
using Microsoft.Win32;
using System;
using static PoweredBy.BA.Helpers.SqlHelper;

namespace PoweredBy.BA.Utilities
{
    public class SettingsStorage
    {
        /// <summary>
        /// Value names for the older SQL connection strings; Load still reads them into the Sql*
        /// properties, but Save never writes them.
        /// </summary>
        public const string DB_KEY = "DB";
        public const string LOCAL_DB_KEY = "LocalDB";

        /// <summary>
        /// Value names under which the current connection strings are read and written.
        /// </summary>
        public const string POSTGRE_DB_KEY = "PostgreDB";
        public const string POSTGRE_LOCAL_DB_KEY = "PostgreLocalDB";
        private const string MASTER_KEY = "Master";
        private const string SLAVE_KEY = "Slave";
        private const string WEB_KEY = "Web";
        private const string MAX_USERS_KEY = "MaxUsersPerNode";
        private const string PATH_KEY = "Path";
        private const string PRIMARY_SERVICE_PORT_KEY = "PrimaryServicePort";
        private const string SECONDARY_SERVICE_PORT_KEY = "SecondaryServicePort";
        private const string LOG_SERVICE_PORT_KEY = "LogServicePort";
        private const string SERVICE_CONTROLLER_PORT_KEY = "ServiceControllerPort";
        private const string INSTALLED_VERSION = "InstalledVersion";

        private const string PERSIST_DB_BACKUPS_KEY = "PersistDatabaseBackups";
        private const string DB_BACKUP_FOLDER_KEY = "DatabaseBackupFolder";

        /// <summary>
        /// Installed versions below 4.4 (major 4, minor 4) mark an upgrade from SQL to PostgreSQL
        /// in Load.
        /// </summary>
        private const int MAJOR_VERSION = 4;
        private const int MINOR_VERSION = 4;

        public const string RegistryPath = @"SOFTWARE\Cloud Technology Solutions\Installation";
        /// <summary>
        /// Shared by every operation; each call passes a label naming the operation.
        /// </summary>
        private readonly IRetryExecuter _retrier = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 250, 10000));

        public SettingsInfo Load()
        {
            SettingsInfo result = _retrier.Execute(() =>
            {
                SettingsInfo settings = null;
                // Opened read-only; a missing key leaves settings null, so Load returns null.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
                {
                    if (key != null)
                    {
                        // Flags are read as strings because Save passes booleans to SetValue,
                        // which stores them as text such as "True".
                        string master = (string)key.GetValue(MASTER_KEY);
                        string slave = (string)key.GetValue(SLAVE_KEY);
                        string web = (string)key.GetValue(WEB_KEY);
                        string path = (string)key.GetValue(PATH_KEY);
                        // Save writes numeric values as boxed ints, so they come back as DWORDs
                        // and the int? cast holds; an absent value yields null.
                        int? maxUsers = (int?)key.GetValue(MAX_USERS_KEY);
                        
                        int? primaryServicePort = (int?)key.GetValue(PRIMARY_SERVICE_PORT_KEY);
                        int? secondaryServicePort = (int?)key.GetValue(SECONDARY_SERVICE_PORT_KEY);
                        int? logServicePort = (int?)key.GetValue(LOG_SERVICE_PORT_KEY);
                        int? serviceControllerPort = (int?)key.GetValue(SERVICE_CONTROLLER_PORT_KEY);
                        string installedVersion = (string)key.GetValue(INSTALLED_VERSION);

                        // Missing or unparsable values fall back to true below, matching the
                        // SettingsInfo default.
                        object persistDatabaseBackupsValue = key.GetValue(PERSIST_DB_BACKUPS_KEY);
                        string databaseBackupFolder = (string)key.GetValue(DB_BACKUP_FOLDER_KEY);

                        // The current connection strings fill ConnectionString and
                        // EmbeddedConnectionString, while the older SQL ones go to the Sql*
                        // properties.
                        settings = new SettingsInfo
                        {
                            ConnectionString = (string)key.GetValue(POSTGRE_DB_KEY),
                            EmbeddedConnectionString = (string)key.GetValue(POSTGRE_LOCAL_DB_KEY),

                            SqlConnectionString = (string)key.GetValue(DB_KEY),
                            SqlEmbeddedConnectionString = (string)key.GetValue(LOCAL_DB_KEY),


                            InstallPath = path,
                            MaxUsersPerNode = maxUsers,
                            PrimaryServicePort = primaryServicePort,
                            SecondaryServicePort = secondaryServicePort,
                            LogServicePort = logServicePort,
                            ServiceControllerPort = serviceControllerPort,
                            InstalledVersion = installedVersion,

                            PersistDatabaseBackups = persistDatabaseBackupsValue != null && bool.TryParse(persistDatabaseBackupsValue.ToString(), out bool persistDatabaseBackups) ? persistDatabaseBackups : true,
                            DatabaseBackupFolder = databaseBackupFolder
                        };

                        // bool.Parse throws on text other than true or false in any casing; an
                        // absent value means not installed.
                        settings.MasterInstalled = master != null ? bool.Parse(master) : false;
                        settings.SlaveInstalled = slave != null ? bool.Parse(slave) : false;
                        settings.WebInstalled = web != null ? bool.Parse(web) : false;

                        if (settings.MasterInstalled || settings.SlaveInstalled)
                        {
                            // Example: "4.3.2" gives 4.3, which is an upgrade, while "4.4.0" and
                            // "5.0" are not. A missing or unparsable version becomes 0.0 and
                            // counts as an upgrade.
                            Version version = ExtractInstalledVersion(installedVersion);
                            if (version.Major < MAJOR_VERSION || (version.Major == MAJOR_VERSION && version.Minor < MINOR_VERSION))
                            {
                                settings.IsUpgradeFromSqlToPostgres = true;
                            }
                        }

                        // With nothing installed and no PostgreSQL server present, Load returns
                        // null rather than an all-false SettingsInfo.
                        if (!settings.MasterInstalled &&
                            !settings.SlaveInstalled &&
                            !settings.WebInstalled &&
                            !IsPostgreSqlServerInstalled())
                        {
                            return null;
                        }
                    }
                }

                return settings;
            }, "Load Registry Settings");

            return result;
        }

        /// <summary>
        /// Overlays only the two backup options onto an existing object. Fields change only when
        /// the registry holds a parseable flag or a non-empty folder, so a missing key leaves
        /// target untouched.
        /// </summary>
        public void ApplyBackupSettings(SettingsInfo target)
        {
            if (target is null)
                return;

            _retrier.Execute(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath))
                {
                    if (key is null)
                        return;

                    object persistDatabaseBackupsValue = key.GetValue(PERSIST_DB_BACKUPS_KEY);
                    if (persistDatabaseBackupsValue != null && bool.TryParse(persistDatabaseBackupsValue.ToString(), out bool persistDatabaseBackups))
                    {
                        target.PersistDatabaseBackups = persistDatabaseBackups;
                    }

                    string databaseBackupFolder = (string)key.GetValue(DB_BACKUP_FOLDER_KEY);
                    if (!string.IsNullOrEmpty(databaseBackupFolder))
                    {
                        target.DatabaseBackupFolder = databaseBackupFolder;
                    }
                }
            }, "Load Registry Backup Settings");
        }

        /// <summary>
        /// Writes every stored field from settings in one pass. ConnectionString is written even
        /// when the embedded string is skipped.
        /// </summary>
        public void Save(SettingsInfo settings)
        {
            _retrier.Execute(() =>
            {
                // Opens the existing key for writing; unlike SaveDb it does not create the key, so
                // the key must already exist.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath, true))
                {
                    // An empty embedded connection string is skipped so that a previously stored
                    // one is not overwritten.
                    if (!string.IsNullOrEmpty(settings.EmbeddedConnectionString))
                    {
                        key.SetValue(POSTGRE_LOCAL_DB_KEY, settings.EmbeddedConnectionString);
                    }

                    key.SetValue(POSTGRE_DB_KEY, settings.ConnectionString);
                    key.SetValue(MASTER_KEY, settings.MasterInstalled);
                    key.SetValue(SLAVE_KEY, settings.SlaveInstalled);
                    key.SetValue(WEB_KEY, settings.WebInstalled);
                    key.SetValue(PATH_KEY, settings.InstallPath);
                    key.SetValue(INSTALLED_VERSION, settings.InstalledVersion);

                    // Unset optional numbers delete their value; passing false makes DeleteValue
                    // silent when the value is already absent.
                    if (settings.MaxUsersPerNode.HasValue)
                    {
                        key.SetValue(MAX_USERS_KEY, settings.MaxUsersPerNode);
                    }
                    else
                    {
                        key.DeleteValue(MAX_USERS_KEY, false);
                    }

                    if (settings.PrimaryServicePort.HasValue)
                    {
                        key.SetValue(PRIMARY_SERVICE_PORT_KEY, settings.PrimaryServicePort);
                    }
                    else
                    {
                        key.DeleteValue(PRIMARY_SERVICE_PORT_KEY, false);
                    }
                    if (settings.SecondaryServicePort.HasValue)
                    {
                        key.SetValue(SECONDARY_SERVICE_PORT_KEY, settings.SecondaryServicePort);
                    }
                    else
                    {
                        key.DeleteValue(SECONDARY_SERVICE_PORT_KEY, false);
                    }
                    if (settings.LogServicePort.HasValue)
                    {
                        key.SetValue(LOG_SERVICE_PORT_KEY, settings.LogServicePort);
                    }
                    else
                    {
                        key.DeleteValue(LOG_SERVICE_PORT_KEY, false);
                    }
                    if (settings.ServiceControllerPort.HasValue)
                    {
                        key.SetValue(SERVICE_CONTROLLER_PORT_KEY, settings.ServiceControllerPort);
                    }
                    else
                    {
                        key.DeleteValue(SERVICE_CONTROLLER_PORT_KEY, false);
                    }

                    // Stored as text so that Load's bool.TryParse reads it back; an empty folder
                    // deletes its value.
                    key.SetValue(PERSIST_DB_BACKUPS_KEY, settings.PersistDatabaseBackups.ToString());
                    if (!string.IsNullOrEmpty(settings.DatabaseBackupFolder))
                    {
                        key.SetValue(DB_BACKUP_FOLDER_KEY, settings.DatabaseBackupFolder);
                    }
                    else
                    {
                        key.DeleteValue(DB_BACKUP_FOLDER_KEY, false);
                    }

                }
            }, "Save Registry Settings");
        }

        public void SaveDb(SettingsInfo settings)
        {
            _retrier.Execute(() =>
            {
                // Uses the 64-bit registry view explicitly, and CreateSubKey creates the key when
                // it is missing.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(RegistryPath))
                {
                    if (!string.IsNullOrEmpty(settings.EmbeddedConnectionString))
                    {
                        key.SetValue(POSTGRE_LOCAL_DB_KEY, settings.EmbeddedConnectionString);
                    }

                    // Uses the same value names as Save, so Load reads whichever method wrote
                    // last.
                    key.SetValue(POSTGRE_DB_KEY, settings.ConnectionString);
                }
            }, "Save Registry Settings");
        }

        public void TryResolveSettingFromPreviousVersionWix()
        {
            // Settings left in the 32-bit registry view by an earlier installation
            // are copied to the current view when a component was installed,
            // and the 32-bit key is removed afterwards.

            bool CopyLegacySettings(RegistryKey key)
            {
                // TryParse leaves false for absent or non-boolean values, so only a stored true
                // value (any casing) counts as installed.
                bool.TryParse((string)key.GetValue(MASTER_KEY), out bool master);
                bool.TryParse((string)key.GetValue(SLAVE_KEY), out bool slave);
                bool.TryParse((string)key.GetValue(WEB_KEY), out bool web);

                return master || slave || web;
            }

            using RegistryKey localX86 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (localX86 is not null)
            {
                using RegistryKey key = localX86.OpenSubKey(RegistryPath);
                // A key with at most one value is left alone and is not deleted.
                if (key is not null && key.ValueCount > 1)
                {
                    // The names copied across; ServiceControllerPort and the backup settings are
                    // not among them.
                    string[] rootKeys = [MASTER_KEY, SLAVE_KEY, WEB_KEY, PATH_KEY, MAX_USERS_KEY, PRIMARY_SERVICE_PORT_KEY,
                        SECONDARY_SERVICE_PORT_KEY, LOG_SERVICE_PORT_KEY, INSTALLED_VERSION, POSTGRE_DB_KEY, POSTGRE_LOCAL_DB_KEY, DB_KEY, LOCAL_DB_KEY];

                    if (CopyLegacySettings(key))
                    {
                        using RegistryKey newMachineReg = Registry.LocalMachine.CreateSubKey(RegistryPath);
                        // Copies only the values present in the legacy key and keeps whatever else
                        // the destination already holds.
                        foreach (string rootKey in rootKeys)
                        {
                            object value = key.GetValue(rootKey);
                            if (value is not null)
                            {
                                newMachineReg.SetValue(rootKey, value);
                            }
                        }
                    }

                    // Runs whether or not anything was copied, so a legacy key with all flags
                    // false is removed too.
                    localX86.DeleteSubKeyTree(RegistryPath);
                }
            }
        }

        private Version ExtractInstalledVersion(string installedVersion)
        {
            // Version.TryParse needs at least major.minor, so "4" alone fails and falls back.
            if (Version.TryParse(installedVersion, out Version version))
            {
                return version;
            }
            // Older installers did not have payload/option to store version 
            return new Version();
        }
    }
}
