using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using Microsoft.Win32;

namespace mireza.Migration.Core
{
    public class RegistryHelper
    {
        private static readonly object historyLock = new object();

        /// <summary>
        /// Writes the license key.
        /// </summary>
        /// <param name="key">The key.</param>
        public static void WriteLicenseKey(string key)
        {
            try
            {
                using (var newKey = Registry.CurrentUser.CreateSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    newKey.SetValue("g_lkey", key);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the license key.
        /// </summary>
        /// <returns>``0.</returns>
        public static string GetLicenseKey()
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (parentKey != null)
                    {
                        return (string)parentKey.GetValue("g_lkey");
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Writes the tool run unique identifier.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        public static void WriteToolRunGuid(string guid)
        {
            try
            {
                using (var newKey = Registry.CurrentUser.CreateSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    newKey.SetValue("g_trg_uuid", guid);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the MigrationInProcess flag to enable us to check not to let them start another
        /// </summary>
        public static void WriteMigrationInProcessFlag(string pathToConfig)
        {
            try
            {
                using (var newKey = Registry.CurrentUser.CreateSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (newKey != null)
                    {
                        newKey.SetValue("po_is", pathToConfig);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the migration in process flag.
        /// </summary>
        /// <returns>``0.</returns>
        public static string GetMigrationInProcessFlag()
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (parentKey != null)
                    {
                        return (string)parentKey.GetValue("po_is");
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Gets the tool run unique identifier.
        /// </summary>
        /// <returns>``0.</returns>
        public static string GetToolRunGuid()
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (parentKey != null)
                    {
                        return (string)parentKey.GetValue("g_trg_uuid");
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Marks the hide release notes.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="hide">if set to <c>true</c> [hide].</param>
        public static void MarkHideReleaseNotes(string version, bool hide)
        {
            try
            {
                using (var newKey = Registry.CurrentUser.CreateSubKey("O365SwitchNotes" + version))
                {
                    if (newKey != null)
                    {
                        newKey.SetValue("hn", hide.ToString(), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the hide release notes.
        /// </summary>
        /// <param name="version">The version.</param>
        public static bool GetHideReleaseNotes(string version)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey("O365SwitchNotes" + version))
                {
                    if (parentKey != null)
                    {
                        return GetSettingValue(parentKey, "hn", true);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Sets whether the test scan has been run
        /// </summary>
        /// <param name="scanRan">if set to <c>true</c> [scan ran].</param>
        /// <param name="domain">The domain</param>
        public static void SetDriveScanRan(bool scanRan, string domain)
        {
            WriteRegistrySetting(CommonRegistryHelper.RegistryReadinessDriveScanTest + domain, scanRan);
        }

        /// <summary>
        /// Sets the scan exact run date
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="domain">The domain</param>
        public static void SetDriveScanCompleteDate(DateTime date, string domain)
        {
            WriteRegistrySetting(CommonRegistryHelper.RegistryReadinessDriveScanDate + domain, date);
        }

        /// <summary>
        /// Gets the scan exact run date
        /// </summary>
        /// <returns>DateTime.</returns>
        public static DateTime? GetDriveScanCompleteDate(string domain)
        {
            return GetRegistrySettingAsDateTime(CommonRegistryHelper.RegistryReadinessDriveScanDate + domain, CommonRegistryHelper.RegistrySubKey, null);
        }

        /// <summary>
        /// Whether the test scan has been run
        /// </summary>
        /// <returns><c>true</c> if the scan has been run before, <c>false</c> otherwise</returns>
        public static bool GetDriveScanRan(string domain)
        {
            return GetRegistrySettingAsBool(CommonRegistryHelper.RegistryReadinessDriveScanTest + domain, CommonRegistryHelper.RegistrySubKey, false);
        }

        /// <summary>
        /// Sets the test scan warnings
        /// </summary>
        /// <param name="warnings">The warnings.</param>
        /// <param name="domain">The domain</param>
        public static void SetDriveScanWarnings(Enum warnings, string domain)
        {
            WriteRegistrySetting(CommonRegistryHelper.RegistryReadinessDriveScanWarnings + domain, warnings);
        }

        /// <summary>
        /// Gets the test scan warnings
        /// </summary>
        /// <returns></returns>
        public static DriveReadinessWarning GetDriveScanWarnings(string domain)
        {
            return GetRegistrySettingAsEnum<DriveReadinessWarning>(CommonRegistryHelper.RegistryReadinessDriveScanWarnings + domain);
        }

        /// <summary>
        /// The results path of the last scan
        /// </summary>
        /// <param name="resultsPath">The results path.</param>
        /// <param name="domain">The domain</param>
        public static void SetDriveScanResultsPath(string resultsPath, string domain)
        {
            WriteRegistrySetting(CommonRegistryHelper.RegistryReadinessDriveScanResultsPath + domain, resultsPath);
        }

        /// <summary>
        /// The results path of the last scan
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetDriveScanResultsPath(string domain)
        {
            return GetRegistrySettingAsValue(CommonRegistryHelper.RegistryReadinessDriveScanResultsPath + domain);
        }

        /// <summary>
        /// Sets whether to check for updates automatically
        /// </summary>
        public static void MarkCheckUpdatesFlag(bool autoCheck)
        {
            WriteRegistrySetting("AutoDownloadCheck", autoCheck);
        }

        /// <summary>
        /// Whether to check for updates automatically
        /// </summary>
        /// <returns>``0.</returns>
        public static bool GetCheckUpdatesFlag()
        {
            return GetRegistrySettingAsBool("AutoDownloadCheck", CommonRegistryHelper.RegistrySubKey, true);
        }

        /// <summary>
        /// Sets whether the user wants us to show the 64 bit version in the GUI
        /// </summary>
        public static void MarkShow64VersionFlag(bool show64)
        {
            WriteRegistrySetting("Show64bitOff", show64);
        }

        /// <summary>
        /// Whether to the user wants us to show the 64 bit version in the GUI
        /// </summary>
        /// <returns>``0.</returns>
        public static bool GetShow64VersionFlag()
        {
            return GetRegistrySettingAsBool("Show64bitOff", CommonRegistryHelper.RegistrySubKey, true);
        }

        /// <summary>
        /// Sets whether the user wants word wrap
        /// </summary>
        public static void MarkWordWrapFlag(bool wrap)
        {
            WriteRegistrySetting("WordWrap", wrap);
        }

        /// <summary>
        /// Whether the user wants word wrap
        /// </summary>
        /// <returns>``0.</returns>
        public static bool GetWordWrapFlag()
        {
            return GetRegistrySettingAsBool("WordWrap", CommonRegistryHelper.RegistrySubKey, true);
        }

        /// <summary>
        /// Gets the registry setting as a string value.
        /// </summary>
        /// <returns>``0.</returns>
        private static string GetRegistrySettingAsValue(string name)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (parentKey != null)
                    {
                        return (string)parentKey.GetValue(name);
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Whether we have web browser control on our PC
        /// </summary>
        /// <returns><c>true</c> if this instance is web installed; otherwise, <c>false</c>.</returns>
        public static bool IsWebInstalled()
        {
            return GetRegistryIntSetting("svcVersion", "Software\\Microsoft\\Internet Explorer", 1) == 1;
        }

        /// <summary>
        /// Gets the registry setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns>The boolean value of the setting, or the default value.</returns>
        private static bool GetRegistrySettingAsBool(string name, string keyName, bool defaultValue)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    if (parentKey != null)
                    {
                        return GetSettingValue(parentKey, name, defaultValue);
                    }
                }
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the registry setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The date value of the setting, or the default value.</returns>
        private static DateTime? GetRegistrySettingAsDateTime(string name, string keyName, DateTime? defaultValue)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    if (parentKey != null)
                    {
                        return GetSettingDateTimeValue(parentKey, name, defaultValue);
                    }
                }
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the registry setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The integer value of the setting, or the default value.</returns>
        private static int GetRegistryIntSetting(string name, string keyName, int defaultValue)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(keyName))
                {
                    if (parentKey != null)
                    {
                        return GetSettingIntValue(parentKey, name, defaultValue);
                    }
                }
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the registry setting as enum.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <returns>T.</returns>
        private static T GetRegistrySettingAsEnum<T>(string name)
        {
            try
            {
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (parentKey != null)
                    {
                        return GetSettingEnumValue<T>(parentKey, name);
                    }
                }
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Writes the registry setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private static void WriteRegistrySetting(string name, object value)
        {
            try
            {
                using (var currentUserKey = Registry.CurrentUser.CreateSubKey(CommonRegistryHelper.RegistrySubKey))
                {
                    if (currentUserKey != null)
                    {
                        currentUserKey.SetValue(name, value.ToString(), RegistryValueKind.String);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the setting value.
        /// </summary>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns></returns>
        private static bool GetSettingValue(RegistryKey parentKey, string keyName, bool defaultValue = false)
        {
            object value = parentKey.GetValue(keyName);

            if (value != null)
            {
                bool.TryParse(value.ToString(), out bool boolValue);
                return boolValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the setting value.
        /// </summary>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private static int GetSettingIntValue(RegistryKey parentKey, string keyName, int defaultValue = 0)
        {
            object value = parentKey.GetValue(keyName);

            if (value != null)
            {
                int.TryParse(value.ToString(), out int intValue);
                return intValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the setting date time value.
        /// </summary>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private static DateTime? GetSettingDateTimeValue(RegistryKey parentKey, string keyName, DateTime? defaultValue = null)
        {
            object value = parentKey.GetValue(keyName);

            if (value != null && DateTime.TryParse(value.ToString(), out DateTime dateValue))
            {
                return dateValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the setting enum value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <returns></returns>
        private static T GetSettingEnumValue<T>(RegistryKey parentKey, string keyName)
        {
            object value = parentKey.GetValue(keyName);

            if (value != null)
            {
                return Common.Enum<T>.Parse(value.ToString());
            }

            return default(T);
        }
        #region Public Fields

        /// <summary>
        /// Refreshes the history.
        /// </summary>
        /// <param name="configLocation">The config location to add</param>
        public static List<string> UpdateRecentFiles(string configLocation)
        {
            try
            {
                lock (historyLock)
                {
                    var recents = LoadRecentFiles();

                    if (configLocation != null)
                    {
                        if (recents.Contains(configLocation))
                        {
                            recents.Remove(configLocation);
                        }

                        recents.Insert(0, configLocation);
                    }

                    using (var newKey = Registry.CurrentUser.CreateSubKey(CommonRegistryHelper.RegistryMruSubKey))
                    {
                        for (int index = 0; index < recents.Count && index < 8; index++)
                        {
                            newKey.SetValue(index.ToString(), recents[index]);
                        }
                    }

                    return recents;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Loads the recent files.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public static List<string> LoadRecentFiles()
        {
            List<string> results = new List<string>();

            try
            {
                lock (historyLock)
                {
                    using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(CommonRegistryHelper.RegistryMruSubKey))
                    {
                        if (parentKey != null)
                        {
                            for (int index = 0; index < 8; index++)
                            {
                                var value = (string)parentKey.GetValue(index.ToString());
                                if (value != null)
                                {
                                    results.Add(value);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return results;
        }

        /// <summary>
        /// Gets the group wise file location.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetGroupWiseFileLocation()
        {
            using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Novell\\Client32"))
            {
                if (parentKey == null)
                    return null;

                string value = (string)parentKey.GetValue("InstallProgramDir");

                if (value == null)
                    return null;

                return value;
            }
        }

        /// <summary>
        /// Determines whether [is java active scripting enabled].
        /// </summary>
        /// <returns><c>true</c> if [is java active scripting enabled]; otherwise, <c>false</c>.</returns>
        public static bool IsJavaActiveScriptingEnabled()
        {
            using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\Zones\\0"))
            {
                if (parentKey == null)
                    return false;

                int value = GetSettingIntValue(parentKey, "1405");

                if (value == 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Determines whether [is internet explorer enhanced security configuration enabled admin].
        /// </summary>
        /// <returns><c>true</c> if [is internet explorer enhanced security configuration enabled admin]; otherwise, <c>false</c>.</returns>
        public static bool IsInternetExplorerEnhancedSecurityConfigurationEnabledAdmin()
        {
            return IsInternetExplorerEnhancedSecurityConfigurationEnabled(Windows.RegistryKeyNameConstants.IntActiveSecurityRegkeyAdmin);
        }

        /// <summary>
        /// Determines whether [is internet explorer enhanced security configuration enabled user].
        /// </summary>
        /// <returns><c>true</c> if [is internet explorer enhanced security configuration enabled user]; otherwise, <c>false</c>.</returns>
        public static bool IsInternetExplorerEnhancedSecurityConfigurationEnabledUser()
        {
            return IsInternetExplorerEnhancedSecurityConfigurationEnabled(Windows.RegistryKeyNameConstants.IntActiveSecurityRegkeyUser);
        }

        /// <summary>
        /// Determines whether [is internet explorer enhanced security configuration enabled] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if [is internet explorer enhanced security configuration enabled] [the specified type]; otherwise, <c>false</c>.</returns>
        private static bool IsInternetExplorerEnhancedSecurityConfigurationEnabled(string type)
        {
            using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey($"{Windows.RegistryKeyNameConstants.RegPath}{type}\\"))
            {
                if (parentKey == null)
                    return false;

                if ((int)parentKey.GetValue("IsInstalled") == 1)
                    return true;

                return false;
            }
        }
        #endregion Public Fields
    }
}
