using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;
using PoweredBy.Localization.Resources;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Advanced settings for an on-premises SharePoint source, grouped into the DocumentOptions and
    /// TransferSettings sections. SharePointOnPremiseBatchSize must lie between 100 and 5000. A
    /// value of 50 or 6000 fails validation, while 100 and 5000 are accepted. Retry count and
    /// timeout are required but have no range, so zero or a negative value passes these attributes.
    /// The base template list has no Required attribute and can be null or empty.
    /// </summary>
    public class SharePointExportAdvancedModel
    {
        /// <summary>
        /// Gets or sets the type of document sharing.
        /// </summary>
        /// <value>
        /// The type of document sharing.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Document_Sharing_Type_Name", "Configuration.Export_SharePointOnPremise_Document_Sharing_Type_Description")]
        [LocalizedRequired]
        [SettingsSection("DocumentOptions")]
        public DocumentEmailSharingType SharePointOnPremiseDocumentSharingType { get; set; }

        /// <summary>
        /// Gets or sets the size of the batch.
        /// </summary>
        /// <value>
        /// The size of the batch.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Batch_Size_Name", "Configuration.Export_SharePointOnPremise_Batch_Size_Description")]
        [LocalizedRequired]
        [LocalizedRange(100, 5000)]
        [SettingsSection("DocumentOptions")]
        public int SharePointOnPremiseBatchSize { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Retry_Count_Name", "Configuration.Export_SharePointOnPremise_Retry_Count_Description")]
        [LocalizedRequired]
        [SettingsSection("TransferSettings")]
        public int SharePointOnPremiseRetryCount { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        [Localization("Configuration.Export_SharePointOnPremise_Timeout_Name", "Configuration.Export_SharePointOnPremise_Timeout_Description")]
        [LocalizedRequired]
        [SettingsSection("TransferSettings")]
        public int SharePointOnPremiseTimeout { get; set; }

        /// <summary>
        /// SharePoint base templates
        /// </summary>
        [Localization("Configuration.Export_SharePointOnPremiseDocumentLibraryBaseTemplate_Name", "Configuration.Export_SharePointOnPremiseDocumentLibraryBaseTemplate_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> SharePointOnPremiseDocumentLibraryBaseTemplate { get; set; }

    }
}
