/*
 * Extends the general migration settings with a list of address domain replacement pairs, stored
 * under the DomainReplacements configuration key and shown in the DomainNames settings section.
 */
using System.Collections.Generic;
using mireza.Common;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;
public class BatchGeneralMigration : GeneralMigration
{
    public BatchGeneralMigration()
    {
    }

    /// <summary>
    /// Starts as null; nothing here creates the list, so callers must handle a missing value.
    /// </summary>
    private List<NameValueStringPair> addressDomainReplacements;

    [Localization("Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Name", "Configuration.GeneralMigrationAdvanced_AddressDomainReplacements_Description")]
    [SettingsSection("DomainNames")]
    [ConfigurationMap("DomainReplacements")]
    public List<NameValueStringPair> AddressDomainReplacements
    {
        get
        {
            return addressDomainReplacements;
        }
        set
        {
            addressDomainReplacements = value;
        }
    }
}
