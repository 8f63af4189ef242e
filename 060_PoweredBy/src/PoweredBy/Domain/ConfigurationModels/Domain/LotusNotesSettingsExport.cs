/*
 * Holds the Lotus Notes export connection values as plain properties linked by ConfigurationMap to
 * LotusNotesAgentSetting keys. These are the same keys that ConnectionDetailsLotusNotesModel maps,
 * but this class has no validation, no sections and no database paths.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class LotusNotesSettingsExport
    {
        [ConfigurationMap(LotusNotesAgentSetting.ServerAddress)]
        public string ServerAddress { get; set; }
        [ConfigurationMap(LotusNotesAgentSetting.IdFile)]
        public string IdFile { get; set; }
        /// <summary>
        /// LotusAdminName maps to the LotusAdminUsername key, the same pairing used in
        /// ConnectionDetailsLotusNotesModel.
        /// </summary>
        [ConfigurationMap(LotusNotesAgentSetting.LotusAdminUsername)]
        public string LotusAdminName { get; set; }
        [ConfigurationMap(LotusNotesAgentSetting.LotusAdminPassword)]
        public string LotusAdminPassword { get; set; }
        [ConfigurationMap(LotusNotesAgentSetting.LotusWindowsUserName)]
        public string LotusWindowsUserName { get; set; }
        [ConfigurationMap(LotusNotesAgentSetting.LotusWindowsPassword)]
        public string LotusWindowsPassword { get; set; }
        [ConfigurationMap(LotusNotesAgentSetting.LotusNotesLogonType)]
        public LogonType LotusNotesLogonType { get; set; }
    }
}
