/*
 * Describes the basic settings for exporting from an on-premise SharePoint source: a nested
 * migration-platform block plus admin credentials, domain, a test user and test team site, and
 * several site addresses. Each property carries a ConfigurationMap key that ties it to a named
 * configuration entry, and no validation rules are defined for this type.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class SharePointExport
{
    /// <summary>
    /// The nested block maps to "MigrationPlatform", the one key in this class without the "Export"
    /// suffix.
    /// </summary>
    [ConfigurationMap("MigrationPlatform")]
    public MigrationPlatformExport MigrationPlatformExport { get; set; }

    /// <summary>
    /// The configuration key and the property name differ here, so renaming the property leaves the
    /// mapped key unchanged.
    /// </summary>
    [ConfigurationMap("SharePointOnPremiseAdminNameExport")]

    public string SharePointOnPremiseAdminName { get; set; }

    [ConfigurationMap("SharePointOnPremiseAdminPasswordExport")]

    public string SharePointOnPremiseAdminPassword { get; set; }

    [ConfigurationMap("SharePointOnPremiseDomainNameExport")]

    public string SharePointOnPremiseDomainName { get; set; }

    [ConfigurationMap("SharePointOnPremiseMySiteUrlExport")]

    public string SharePointOnPremiseMySiteUrl { get; set; }

    [ConfigurationMap("SharePointOnPremiseTestUserNameExport")]

    public string SharePointOnPremiseTestUserName { get; set; }

    [ConfigurationMap("SharePointOnPremiseTestTeamSiteExport")]

    public string SharePointOnPremiseTestTeamSite { get; set; }

    [ConfigurationMap("SharePointOnPremiseTeamSiteUrlExport")]

    public string SharePointOnPremiseTeamSiteUrl { get; set; }

    [ConfigurationMap("SharePointOnPremiseCentralAdministrationUrlExport")]

    public string SharePointOnPremiseCentralAdministrationUrl { get; set; }
}
