/*
 * Keeps the current SettingsInfo and moves it between the installer Model and registry storage.
 * Load first migrates settings from the 32-bit registry view and then reads them, which may leave
 * Settings null; GenerateNewSettings instead creates fresh settings with a generated embedded
 * connection string. Register, RegisterDB and Unregister copy values in and persist them, while
 * RestoreComponentsState copies stored choices back into the model. All four of these need
 * Settings to be non-null.
 */
using mireza.Common;
using Microsoft.Win32;
using PoweredBy.BA.Enums;
using PoweredBy.Common.User;
using System;

namespace PoweredBy.BA.Utilities
{
    public class SettingsManager
    {
        private readonly SettingsStorage _storage;

        public SettingsManager()
        {
            _storage = new SettingsStorage();
        }

        public SettingsInfo Settings { get; set; }

        public void Load()
        {
            // Migration must run first so that the read below already sees the copied legacy
            // values.
            _storage.TryResolveSettingFromPreviousVersionWix();
            // Null when the key is missing, or when nothing is installed and no PostgreSQL server
            // is found.
            Settings = _storage.Load();
        }

        public void ApplyBackupSettings()
        {
            if (Settings is null)
                return;

            _storage.ApplyBackupSettings(Settings);
        }

        public void Register(Model model)
        {
            // The model's SqlConnectionString is stored as ConnectionString, which storage writes
            // under the PostgreDB value name.
            Settings.ConnectionString = model.SqlConnectionString;
            Settings.EmbeddedConnectionString = model.EmbeddedConnectionString;
            Settings.MasterInstalled = model.InstallMaster;
            Settings.SlaveInstalled = model.InstallSlave;
            Settings.WebInstalled = model.InstallWebApp;
            Settings.InstallPath = model.InstallDir;
            Settings.MaxUsersPerNode = model.MaxUsersPerSlave;
            Settings.PrimaryServicePort = model.PrimaryServicePort;
            Settings.SecondaryServicePort = model.SecondaryServicePort;
            Settings.LogServicePort = model.LogServicePort;
            Settings.ServiceControllerPort = model.ServiceControllerPort;
            Settings.PersistDatabaseBackups = model.PersistDatabaseBackups;
            Settings.DatabaseBackupFolder = model.DatabaseBackupFolder;
            // The version comes from the running installer, not from the model.
            Settings.InstalledVersion = VersionHelper.GetAppVersionString();

            _storage.Save(Settings);
        }

        public void RegisterDB(Model model)
        {
            Settings.ConnectionString = model.SqlConnectionString;
            Settings.EmbeddedConnectionString = model.EmbeddedConnectionString;

            // SaveDb writes only the two connection strings and creates the registry key if
            // needed.
            _storage.SaveDb(Settings);
        }

        /// <summary>
        /// Clears the component flags, path, user limit and version but keeps the connection
        /// strings, ports and backup settings, then saves.
        /// </summary>
        public void Unregister()
        {
            Settings.MasterInstalled = false;
            Settings.SlaveInstalled = false;
            Settings.WebInstalled = false;
            Settings.InstallPath = string.Empty;
            Settings.MaxUsersPerNode = null;
            Settings.InstalledVersion = string.Empty;

            _storage.Save(Settings);
        }

        public void RestoreComponentsState(Model model)
        {
            model.IsBasicMode = false;
            model.InstallMaster = Settings.MasterInstalled;
            model.InstallSlave = Settings.SlaveInstalled;
            model.InstallWebApp = Settings.WebInstalled;
            model.PersistDatabaseBackups = Settings.PersistDatabaseBackups;
            // An empty stored folder keeps whatever folder the model already has.
            if (!string.IsNullOrEmpty(Settings.DatabaseBackupFolder))
            {
                model.DatabaseBackupFolder = Settings.DatabaseBackupFolder;
            }
        }

        public void PrepareSettings(Model model)
        {
            if (model.InstallationMode == InstallationMode.Install && model.IsBasicMode)
            {
                SetBasicMode(model);
            }
        }

        public void SetPasswordHash(Model model)
        {
            // With no password entered, any existing PasswordHash is left unchanged.
            if (!string.IsNullOrEmpty(model.AdminPassword))
            {
                string hashedPassword = PoweredBy.Common.User.PasswordHash.CreateHash(model.AdminPassword);
                model.PasswordHash = hashedPassword;
            }
        }

        public void SetBasicMode(Model model)
        {
            model.IsBasicMode = true;
            model.InstallWebApp = true;
            model.InstallMaster = true;
            model.InstallSlave = true;
            model.UseExistingSql = model.NoSql;
        }

        public void GenerateNewSettings()
        {
            Settings = new SettingsInfo();
            string password = GeneratePassword();
            string machineName = GetMachineName();
            // Host is the fully qualified machine name, and the password is generated fresh on
            // each call.
            Settings.EmbeddedConnectionString = $"Host={machineName};Username=obbeno;Password={password};Database=obbeno;";
            Settings.InstalledVersion = VersionHelper.GetAppVersionString();
        }

        public static string GetMachineName()
        {
            string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostname = System.Net.Dns.GetHostName();
            // Appends the domain when it is missing: host "srv01" with domain "corp.local" becomes
            // "srv01.corp.local". With no domain, EndsWith("") is true and the bare host name is
            // kept.
            if (!hostname.EndsWith(domainName))
            {
                hostname += $".{domainName}";
            }
            return hostname;
        }

        public static string GeneratePassword()
        {
            string allowedChars = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ!$#%";
            // The pattern passed to the generator requires at least 8 characters, a digit, a
            // lowercase letter and an uppercase letter.
            string pattern = @"^.*(?=.{8,})(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).*$";
            SecurePasswordGenerator passwordGenerator = new SecurePasswordGenerator(allowedChars, pattern);
            return passwordGenerator.Generate(20);
        }

    }
}
