/*
 * Holds transfer and mail options for a Google Vault import: a timeout, a maximum batch count, two
 * retry counts and a limited-scopes flag. Each of the four integers carries LocalizedRequired,
 * IntegerOnly and a declared range, and all four sit in TransferSettings; the flag sits in
 * EmailOptions.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    using mireza.Migration.Core;
    using PoweredBy.Domain.ZenroVoApi.Attributes;
    using PoweredBy.Localization.Attributes;

    public class GoogleVaultImportAdvancedModel
    {
        private int timeout;
        private int maximumBatchCount;
        private int retryCount;
        private int lockRetryCount;
        private bool googleMailLimitedScopes;

        public GoogleVaultImportAdvancedModel()
        {
        }

        /// <summary>
        /// The upper bound equals int.MaxValue, so the range excludes only negative numbers; zero
        /// is inside it and is also the field's starting value.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_Timeout_Name", "Configuration.Import_GoogleApps_Timeout_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Unlike the other integers this one is capped: the declared range runs from 0 to 100
        /// inclusive, so 100 fits and 101 falls outside.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_MaximumBatchCount_Name", "Configuration.Import_GoogleApps_MaximumBatchCount_Description")]
        [LocalizedRange(0, 100)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int MaximumBatchCount
        {
            get
            {
                return maximumBatchCount;
            }

            set
            {
                maximumBatchCount = value;
            }
        }

        /// <summary>
        /// Same 0 to int.MaxValue range as Timeout, so any non-negative count fits, and a new model
        /// starts at 0.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_RetryCount_Name", "Configuration.Import_GoogleApps_RetryCount_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int RetryCount
        {
            get
            {
                return retryCount;
            }

            set
            {
                retryCount = value;
            }
        }

        /// <summary>
        /// Has the same bounds and starting value as RetryCount but is kept as its own setting.
        /// </summary>
        [Localization("Configuration.Import_GoogleApps_LockRetryCount_Name", "Configuration.Import_GoogleApps_LockRetryCount_Description")]
        [LocalizedRange(0, int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [SettingsSection("TransferSettings")]
        public int LockRetryCount
        {
            get
            {
                return lockRetryCount;
            }

            set
            {
                lockRetryCount = value;
            }
        }

        /// <summary>
        /// Starts as false and, unlike the integer settings, carries no required attribute.
        /// </summary>
        [Localization("Configuration.Google_Use_Limited_Scopes_Name", "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        [SettingsSection("EmailOptions")]
        public bool GoogleMailLimitedScopes
        {
            get
            {
                return googleMailLimitedScopes;
            }

            set
            {
                googleMailLimitedScopes = value;
            }
        }
    }
}
