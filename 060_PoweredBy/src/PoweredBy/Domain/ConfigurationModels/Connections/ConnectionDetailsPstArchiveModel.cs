/*
 * Holds the options for writing PST archives as serializable auto-properties with no logic of
 * their own. Each property carries a localization key pair, IsHashed and a single
 * ConnectionConfigMap for PlatformConnectionType.Export with no Import mapping, so the model only
 * has keys for the export side. PstArchiveLabel is the one property marked LocalizedRequired.
 */
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.Attributes;
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using mireza.Common;

namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    [Serializable]
    public class ConnectionDetailsPstArchiveModel : ConnectionsDetailsBase
    {
        /// <summary>
        /// The empty constructor leaves both lists null, every bool false and PstArchiveNaming at
        /// its enum zero value, so code reading PstSpecialFolderNames or PstExcludedItemTypes must
        /// allow for null.
        /// </summary>
        public ConnectionDetailsPstArchiveModel() { }

        [Localization("Export_Pst_ArchiveNaming_Name",
         "Export_Pst_ArchiveNaming_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstArchiveNaming", PlatformConnectionType.Export)]
        public PstArchiveNaming PstArchiveNaming { get; set; }


        [Localization("Export_Pst_IncludeFolderWithMissingContainerClass_Name",
          "Export_Pst_IncludeFolderWithMissingContainerClass_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstIncludeFolderWithMissingContainerClass", PlatformConnectionType.Export)]
        public bool PstIncludeFolderWithMissingContainerClass { get; set; }


        [Localization("Export_Pst_ArchiveLabel_Name",
            "Export_Pst_ArchiveLabel_Description")]
        [LocalizedRequired]
        [IsHashed]
        [ConnectionConfigMap("PstArchiveLabel", PlatformConnectionType.Export)]
        public string PstArchiveLabel { get; set; }


        /// <summary>
        /// The type is a List of NameValueStringPair entries rather than a dictionary, so the type
        /// itself does not reject two entries with the same name.
        /// </summary>
        [Localization("Export_Pst_SpecialFolderNames_Name",
            "Export_Pst_SpecialFolderNames_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstSpecialFolderNames", PlatformConnectionType.Export)]
        public List<NameValueStringPair> PstSpecialFolderNames { get; set; }


        [Localization("Export_Pst_AutoGenMissingMessageIds_Name",
            "Export_Pst_AutoGenMissingMessageIds_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstAutoGenMissingMessageIds", PlatformConnectionType.Export)]
        public bool PstAutoGenMissingMessageIds { get; set; }

        [Localization("Export_Pst_AllowDrafts_Name",
            "Export_Pst_AllowDrafts_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstAllowDrafts", PlatformConnectionType.Export)]
        public bool PstAllowDrafts { get; set; }


        [Localization("Export_Pst_ExcludedItemTypes_Name",
            "Export_Pst_ExcludedItemTypes_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstExcludedItemTypes", PlatformConnectionType.Export)]
        public List<string> PstExcludedItemTypes { get; set; }

        /// <summary>
        /// PstEncoding is a free string with no pattern or required rule, so nothing in this class
        /// checks it against a known encoding name.
        /// </summary>
        [Localization("Export_Pst_Encoding_Name",
            "Export_Pst_Encoding_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstEncoding", PlatformConnectionType.Export)]
        public string PstEncoding { get; set; }


        [Localization("Export_Pst_AllowDuplicateMessages_Name",
            "Export_Pst_AllowDuplicateMessages_Description")]
        [IsHashed]
        [ConnectionConfigMap("PstAllowDuplicateMessages", PlatformConnectionType.Export)]
        public bool PstAllowDuplicateMessages { get; set; }


    }
}
