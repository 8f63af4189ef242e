using System.Globalization;
using NLog;

namespace mireza.Common
{
    /// <summary>
    /// The values that log layouts and log file names read: the process-wide ones in NLog's global
    /// context (${gdc:CustomerId}, ${gdc:ApplicationName}, ${gdc:ConfigurationName},
    /// ${gdc:LastMigrationStartTime}, ${gdc:UriScheme}, ${gdc:UserName}, ${gdc:ExportUserName},
    /// ${gdc:Domain}) and the ones of the current call flow in the logical context
    /// (${mdlc:ExportUserName}, ${mdlc:UserNameLogFileNamePrefix}, ${mdlc:ConfigurationName}).
    /// A null value removes the entry.
    /// </summary>
    public static class NLogContext
    {
        public const string CustomerIdKey = "CustomerId";
        public const string ApplicationNameKey = "ApplicationName";
        public const string ConfigurationNameKey = "ConfigurationName";
        public const string LastMigrationStartTimeKey = "LastMigrationStartTime";
        public const string UriSchemeKey = "UriScheme";
        public const string UserNameKey = "UserName";
        public const string ExportUserNameKey = "ExportUserName";
        public const string DomainKey = "Domain";
        public const string UserNameLogFileNamePrefixKey = "UserNameLogFileNamePrefix";

        private static readonly string[] GlobalKeys =
        {
            CustomerIdKey, ApplicationNameKey, ConfigurationNameKey, LastMigrationStartTimeKey, UriSchemeKey,
            UserNameKey, ExportUserNameKey, DomainKey
        };

        /// <summary>
        /// The start time is written as yyyyMMdd_HHmmss, so it can be part of a file name.
        /// </summary>
        public static void Set(Guid customerId, string applicationName, string configurationName = null,
            DateTime? lastMigrationStartTime = null, string uriScheme = null, string exportUserName = null)
        {
            SetGlobal(CustomerIdKey, customerId == Guid.Empty ? null : customerId.ToString());
            SetGlobal(ApplicationNameKey, applicationName);
            SetGlobal(ConfigurationNameKey, configurationName);
            SetGlobal(LastMigrationStartTimeKey,
                lastMigrationStartTime?.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            SetGlobal(UriSchemeKey, uriScheme);
            if (exportUserName != null)
            {
                SetExportUserNameGlobalContext(exportUserName);
            }
        }

        public static void SetUserNameGlobalContext(string userName) => SetGlobal(UserNameKey, userName);

        public static void SetExportUserNameGlobalContext(string exportUserName) => SetGlobal(ExportUserNameKey, exportUserName);

        public static void SetDomain(string domain) => SetGlobal(DomainKey, domain);

        /// <summary>
        /// The export user name also becomes the prefix that this flow's log file names start with.
        /// </summary>
        public static void SetExportUserNameMappedDiagnosticsLogicalContext(string exportUserName)
        {
            SetLogical(ExportUserNameKey, exportUserName);
            SetLogical(UserNameLogFileNamePrefixKey, exportUserName);
        }

        public static void SetConfigurationNameMappedDiagnosticsLogicalContext(string configurationName) =>
            SetLogical(ConfigurationNameKey, configurationName);

        /// <summary>
        /// Empty when the current call flow has no such value (as NLog's own context answers).
        /// </summary>
        public static string GetParameterValueFromDiagnosticsLogicalContect(string name)
        {
            return MappedDiagnosticsLogicalContext.Get(name);
        }

        /// <summary>
        /// Removes every value set here, global and logical.
        /// </summary>
        public static void Reset()
        {
            foreach (var key in GlobalKeys)
            {
                GlobalDiagnosticsContext.Remove(key);
            }

            MappedDiagnosticsLogicalContext.Clear();
        }

        private static void SetGlobal(string key, string value)
        {
            if (value == null)
            {
                GlobalDiagnosticsContext.Remove(key);
            }
            else
            {
                GlobalDiagnosticsContext.Set(key, value);
            }
        }

        private static void SetLogical(string key, string value)
        {
            if (value == null)
            {
                MappedDiagnosticsLogicalContext.Remove(key);
            }
            else
            {
                MappedDiagnosticsLogicalContext.Set(key, value);
            }
        }
    }
}
