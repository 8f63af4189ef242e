/*
 * Holds the request options shared by Google imports: timeout, batch count, retry count, request
 * modification and limited-scope mail access, each with a Localization key pair.
 * GoogleAppsImportAdvancedModel extends this class.
 */
using PoweredBy.Localization.Attributes;


namespace PoweredBy.Web.Models.Configuration
{
    public class GoogleVaultImportAdvancedModel
    {
        /// <summary>
        /// With bounds of 0 to int.MaxValue, only the lower bound restricts anything, so zero is
        /// accepted and negative values are rejected.
        /// </summary>
        [Localization(name: "Configuration.Import_GoogleApps_Timeout_Name", description: "Configuration.Import_GoogleApps_Timeout_Description")]
        [LocalizedRequired]
        [LocalizedRange(min: 0, max: int.MaxValue)]
        [IntegerOnly]
        public int Timeout { get; set; }

        [IntegerOnly]
        [LocalizedRange(min: 0, max: int.MaxValue)]
        [Localization(name: "Configuration.Import_GoogleApps_MaximumBatchCount_Name", description: "Configuration.Import_GoogleApps_MaximumBatchCount_Description")]
        [LocalizedRequired]
        public int MaximumBatchCount { get; set; }

        [LocalizedRange(min: 0, max: int.MaxValue)]
        [LocalizedRequired]
        [IntegerOnly]
        [Localization(name: "Configuration.Import_GoogleApps_RetryCount_Name", description: "Configuration.Import_GoogleApps_RetryCount_Description")]
        public int RetryCount { get; set; }

        [Localization(name: "Configuration.Import_GoogleApps_ModifyRequest_Name", description: "Configuration.Import_GoogleApps_ModifyRequest_Description")]
        public bool ModifyRequest { get; set; }

        /// <summary>
        /// GoogleAppsImportAdvancedModel hides this property with its own declaration. A derived
        /// instance keeps two separate values, and which one is used depends on the static type of
        /// the reference.
        /// </summary>
        [Localization(name: "Configuration.Google_Use_Limited_Scopes_Name", description: "Configuration.Google_Use_Limited_Scopes_Export_Desc")]
        public bool GoogleMailLimitedScopes { get; set; }
    }
}
