/*
 * Reads and writes this application's settings in the Windows registry under
 * SOFTWARE\CloudMigrationAssessment. Installation paths are read from HKLM, trying the 64-bit view
 * before the 32-bit one. Per-user values such as the license key, run GUID, in-process flag,
 * display flags and recent-files list live under HKCU. Most readers and writers catch and log
 * exceptions and fall back to null or a default, while EnableAutoUpdates,
 * GetGroupWiseFileLocation, the Java and IE checks and GetGeneralizationState let exceptions reach
 * the caller. Boolean flags are saved as strings and parsed back, and the recent-files methods
 * share one lock.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;

namespace mireza.Migration.Core.Windows
{
    public static class RegistryHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger("RegistryHelper");
        /// <summary>
        /// Serializes LoadRecentFiles and UpdateRecentFiles within this process; because C# lock is
        /// reentrant, UpdateRecentFiles can call LoadRecentFiles while already holding it.
        /// </summary>
        private static readonly object _recentFilesLockObject = new Object();

        public static string GetStatsProcessorInstallationPath()
        {
            return GetInstallationPath("StatsProcessorPath", ExecutablePathUtil.GetStatsProcessorDebugPath);
        }

        public static string GetResultsGeneratorInstallationPath()
        {
            return GetInstallationPath("ResultsGeneratorPath", ExecutablePathUtil.GetResultsGeneratorDebugPath);
        }

        public static string GetMigrationWorkerInstallationPath()
        {
            return GetInstallationPath("FileCrawlerPath", ExecutablePathUtil.GetMigrationWorkerDebugPath);
        }

        /// <summary>
        /// Tries the 64-bit registry view first and the 32-bit view, which is WOW6432Node on a
        /// 64-bit system, only when the first gives null or empty; returns null if both miss.
        /// </summary>
        private static string GetInstallationPath(string installationPathName, Func<string, string> debugPathResolver)
        {
            string installationPath = null;

            if (string.IsNullOrEmpty(installationPath))
            {
                installationPath = GetInstallationPathFromRegistryView(RegistryView.Registry64, installationPathName);

                if (string.IsNullOrEmpty(installationPath))
                {
                    installationPath = GetInstallationPathFromRegistryView(RegistryView.Registry32, installationPathName);
                }
            }

            _logger.Trace("Installation path for {0} is: {1}", installationPathName, installationPath);
            return installationPath;
        }

        /// <summary>
        /// Returns null when the subkey or value is missing or on any exception; a value stored as
        /// a non-string type makes the cast throw, which is logged and also yields null.
        /// </summary>
        private static string GetInstallationPathFromRegistryView(RegistryView view, string registryKey)
        {
            string retVal = null;

            try
            {
                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var installedSoftwareKey = localMachineKey.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                {
                    if (installedSoftwareKey != null)
                    {
                        retVal = (string)installedSoftwareKey.GetValue(registryKey);
                    }
                    else
                    {
                        _logger.Debug("Subkey: {0}; does not exists for hive: {1}", "FileCrawlerPath", @"SOFTWARE\CloudMigrationAssessment", view);
                    }

                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return retVal;
        }


        public static void WriteLicenseKey(string key)
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it on first use; the string is
                // stored as REG_SZ, and failures are only logged.
                using (var key2 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                    key2.SetValue("LicenseKey", key);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Returns null when the key or value is absent, or when the stored value is not a string
        /// and the logged cast fails.
        /// </summary>
        public static string GetLicenseKey()
        {
            try
            {
                using (var key2 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                    if (key2 != null)
                        return (string)key2.GetValue("LicenseKey");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }
        public static void WriteToolRunGuid(string guid)
        {
            try
            {
                using (var key2 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                    key2.SetValue("ToolRunGuid", guid);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Stores the configuration path itself as the flag; GetMigrationInProcessFlag returns that
        /// path, or null.
        /// </summary>
        public static void WriteMigrationInProcessFlag(string pathToConfig)
        {
            try
            {
                using (var key2 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                {
                    if (key2 != null) key2.SetValue("MigrationInProcess", pathToConfig);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public static string GetMigrationInProcessFlag()
        {
            try
            {
                using (var key2 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                {
                    if (key2 != null) return (string)key2.GetValue("MigrationInProcess");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }
        /// <summary>
        /// Same lookup as GetLicenseKey, for the ToolRunGuid value.
        /// </summary>
        public static string GetToolRunGuid()
        {
            try
            {
                using (var key2 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                {
                    if (key2 != null) return (string)key2.GetValue("ToolRunGuid");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        public static void MarkCheckUpdatesFlag(bool autoCheck)
        {
            // Saved through SaveRegistryFlag as the text True or False, which GetCheckUpdatesFlag
            // parses back.
            SaveRegistryFlag(RegistryKeyNameConstants.AutoCheckUpdates, autoCheck);
        }

        public static bool GetCheckUpdatesFlag()
        {
            // Defaults to true when the key or value is missing; a present but unparseable value
            // such as yes yields false, not the default.
            return GetFlagFromRegistry(RegistryKeyNameConstants.AutoCheckUpdates, @"SOFTWARE\CloudMigrationAssessment", true);
        }

        public static void MarkShow64VersionFlag(bool show64)
        {
            SaveRegistryFlag(RegistryKeyNameConstants.Show64VersionFlag, show64);
        }

        public static bool GetShow64VersionFlag()
        {
            return GetFlagFromRegistry(RegistryKeyNameConstants.Show64VersionFlag, @"SOFTWARE\CloudMigrationAssessment", true);
        }

        //Wordwrap
        public static void MarkWordWrapFlag(bool wrap)
        {
            SaveRegistryFlag(RegistryKeyNameConstants.WordWrapFlag, wrap);
        }

        public static bool GetWordWrapFlag()
        {
            return GetFlagFromRegistry(RegistryKeyNameConstants.WordWrapFlag, @"SOFTWARE\CloudMigrationAssessment", true);
        }

        /// <summary>
        /// Same HKCU string lookup as GetLicenseKey for any value name; null when missing or not a
        /// string.
        /// </summary>
        private static string GetRegistryKeyValue(string keyName)
        {
            try
            {
                using (var key2 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                    if (key2 != null)
                        return (string)key2.GetValue(keyName);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return null;
        }

        public static bool IsWebInstalled()
        {
            // True when the value parses to 1, and also when the WebClient key or value is
            // missing, because the default is 1; a non-numeric value parses to 0 and gives false.
            return GetIntegerValueFromRegistry(RegistryKeyNameConstants.WeSvcStart, @"SYSTEM\CurrentControlSet\Services\WebClient", 1) == 1;
        }

        //Auto Update
        public static bool IsWindowsUpdateDisabled()
        {
            // Any NoAutoUpdate value above zero counts as disabled; a missing key or value, or an
            // error, leaves false.
            bool isDisabled = false;

            try
            {
                using (var key2 = Registry.LocalMachine.OpenSubKey(RegistryKeyNameConstants.WindowsUpdatePath))
                {
                    if (key2 != null)
                    {
                        isDisabled = GetValueFromRegistry(key2, RegistryKeyNameConstants.NoAutoUpdate, 0) > 0;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return isDisabled;
        }

        public static void EnableAutoUpdates()
        {
            // Writing under HKLM needs administrative rights; the int is stored as REG_DWORD 0,
            // and no exception is caught here.
            var key = Registry.LocalMachine.OpenSubKey(RegistryKeyNameConstants.WindowsUpdatePath, true);
            key.SetValue("NoAutoUpdate", 0);
        }

        private static bool GetFlagFromRegistry(string registryKeyValueName, string subKey, bool defaultValue)
        {
            try
            {
                // Always reads from HKCU, whatever subKey is passed, unlike
                // GetIntegerValueFromRegistry, which reads HKLM.
                using (var key2 = Registry.CurrentUser.OpenSubKey(subKey))
                {
                    if (key2 != null)
                    {
                        return GetValueFromRegistry(key2, registryKeyValueName, defaultValue);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike the bool and int readers, an unparseable value here falls back to defaultValue;
        /// parsing follows the current culture.
        /// </summary>
        private static DateTime? GetDateTimeFromRegistry(string registryKeyValueName, string subKey, DateTime? defaultValue)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        return GetValueFromRegistry(key, registryKeyValueName, defaultValue);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return defaultValue;
        }

        private static int GetIntegerValueFromRegistry(string registryKeyValueName, string subKey, int defaultValue)
        {
            try
            {
                // Reads from HKLM; a missing key or value, or an exception, returns defaultValue.
                using (var key2 = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    if (key2 != null)
                    {
                        return GetValueFromRegistry(key2, registryKeyValueName, defaultValue);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return defaultValue;
        }

        private static void SaveRegistryFlag(string registryKeyValueName, object value)
        {
            try
            {
                // Stores value.ToString() as REG_SZ, so a bool becomes True or False, which
                // bool.TryParse reads back regardless of case.
                using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CloudMigrationAssessment"))
                {
                    if (key != null)
                        key.SetValue(registryKeyValueName, value.ToString(), RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// A present value is parsed from its text and yields false if parsing fails; only an
        /// absent value returns the supplied default.
        /// </summary>
        private static bool GetValueFromRegistry(RegistryKey key, string registryKeyValueName, bool value)
        {
            var check = key.GetValue(registryKeyValueName);

            if (check != null)
            {
                bool.TryParse(check.ToString(), out var parsedValue);
                return parsedValue;
            }

            return value;
        }

        /// <summary>
        /// A REG_DWORD 1 becomes the text 1 and parses to 1; a present non-numeric value yields 0
        /// rather than the default.
        /// </summary>
        private static int GetValueFromRegistry(RegistryKey key, string registryKeyValueName, int value)
        {
            var check = key.GetValue(registryKeyValueName);

            if (check != null)
            {
                int.TryParse(check.ToString(), out var parsedValue);
                return parsedValue;
            }

            return value;
        }

        private static DateTime? GetValueFromRegistry(RegistryKey key, string registryKeyValueName, DateTime? value)
        {
            var check = key.GetValue(registryKeyValueName);

            if (check != null && DateTime.TryParse(check.ToString(), out var parsedValue))
            {
                return parsedValue;
            }

            return value;
        }

        /// <summary>
        /// Returns default(T) when the value is missing; otherwise the text goes to
        /// Enum&lt;T&gt;.Parse.
        /// </summary>
        private static T GetValueFromRegistry<T>(RegistryKey key, string registryKeyValueName)
        {
            var check = key.GetValue(registryKeyValueName);

            if (check != null)
                return Enum<T>.Parse(check.ToString());

            return default;
        }

        /// <summary>
        /// Keeps a most-recent-first list: the path is removed if present and inserted at index 0,
        /// then up to eight entries are written as values 0 to 7 under TelemetrySettings. With a,
        /// b, c stored, updating with b writes b, a, c, and a null path just rewrites the current
        /// list. Matching is case-sensitive. With eight entries already stored, a new path makes
        /// nine in the returned list, but only the first eight are written. Returns null after a
        /// logged exception.
        /// </summary>
        public static System.Collections.Generic.List<string> UpdateRecentFiles(string configLocation)
        {
            try
            {
                lock (_recentFilesLockObject)
                {
                    var configs = LoadRecentFiles();

                    if (configLocation != null)
                    {
                        if (configs.Contains(configLocation))
                        {
                            configs.Remove(configLocation);
                        }

                        configs.Insert(0, configLocation);
                    }

                    using (var rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\CloudMigrationAssessment\TelemetrySettings"))
                    {
                        for (var i = 0; i < configs.Count && i < 8; i++)
                        {
                            rk.SetValue(i.ToString(), configs[i]);
                        }
                    }
                    return configs;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Reads values 0 to 7 in order and skips missing slots, so gaps close up; the list is
        /// created before the try, so an exception such as a non-string value failing the cast
        /// returns the entries read so far.
        /// </summary>
        public static List<string> LoadRecentFiles()
        {
            var configs = new List<string>();

            try
            {
                lock (_recentFilesLockObject)
                {
                    using (var rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment\TelemetrySettings"))
                    {
                        if (rk != null)
                        {
                            for (var i = 0; i < 8; i++)
                            {
                                var config = (string)rk.GetValue(i.ToString());

                                if (config != null)
                                {
                                    configs.Add(config);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return configs;
        }

        public static string GetGroupWiseFileLocation()
        {
            // Reads HKLM and catches nothing; returns null when the key or the groupWisePath value
            // is missing, and a non-string value makes the cast throw.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CloudMigrationAssessment"))
            {
                if (key == null)
                    return null;

                if ((string)key.GetValue(@"groupWisePath") is string keyValue)
                    return keyValue;
            }

            return null;
        }

        /// <summary>
        /// Verifies if JAVA activescript is enabled through registry edit. This is independent from the jre version
        /// Returns true if active scripting is enabled - false otherwise.
        /// </summary>
        public static bool IsJavaActiveScriptingEnabled()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyNameConstants.JavaActiveSecurityPath))
            {
                if (key == null)
                    return false;

                // A missing or non-numeric value reads as 0 through the int reader, so the result
                // is true whenever the key exists and the value is not a nonzero number.
                if (GetValueFromRegistry(key, RegistryKeyNameConstants.JavaActiveOne, 0) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Verifies if IE Administrative group settings are disabled using HKLM ActiveSetup device restriction registry edit.
        /// Returns true if restriction on ActiveSetup Node is disabled
        /// </summary>
        public static bool IsInternetExplorerEnhancedSecurityConfigurationEnabledAdmin()
        {
            return CheckActiveSetupRestriction(RegistryKeyNameConstants.IntActiveSecurityRegkeyAdmin);
        }

        /// <summary>
        /// Verifies if IE User group settings are disabled using HKCU ActiveSetup device restriction registry edit.
        /// Returns true if restriction on ActiveSetup Node is disabled
        /// </summary>
        public static bool IsInternetExplorerEnhancedSecurityConfigurationEnabledUser()
        {
            return CheckActiveSetupRestriction(RegistryKeyNameConstants.IntActiveSecurityRegkeyUser);
        }

        private static bool CheckActiveSetupRestriction(string regPath)
        {
            // Builds the HKLM path by joining three constants; the value must exist as a DWORD,
            // since the unboxing cast throws otherwise and nothing here catches it.
            using (var key = Registry.LocalMachine.OpenSubKey(
                        RegistryKeyNameConstants.RegPath + regPath + RegistryKeyNameConstants.RegSubPath))
            {
                if (key == null)
                    return false;

                if ((int)key.GetValue(RegistryKeyNameConstants.RegDWord) == 1)
                    return true;
            }

            return false;
        }

        public static int? GetGeneralizationState()
        {
            int? generalizationState = null;

            using( var key = Registry.LocalMachine.OpenSubKey ( RegistryKeyNameConstants.GeneralizationPath)) 
            {
                if (key != null)
                {
                    // The int? cast gives null when the value is missing; a non-DWORD value throws
                    // to the caller.
                    generalizationState = (int?)key.GetValue(RegistryKeyNameConstants.GeneralizationState);
                    key.Close();
                }
            }

            return generalizationState;
        }
    }
}
