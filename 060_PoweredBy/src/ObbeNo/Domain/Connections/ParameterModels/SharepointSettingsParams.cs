/*
 * Holds the settings for a SharePoint connection: admin credentials, domain, site and central
 * administration URLs, the server version and values for a test check.
 */
using PoweredBy.Domain.Common;

namespace PoweredBy.Domain.Connections.ParameterModels;

public class SharepointSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminDetails { get; set; } = string.Empty;
    public string AdminPassword { get; set; } = string.Empty;
    /// <summary>
    /// These URL and test strings have no initializer and stay null until set, while the
    /// credential, domain and test-user strings start empty.
    /// </summary>
    public string CentralAdministrationUrl { get; set; }
    public string DomainName { get; set; } = string.Empty;
    public string MySitesUrl { get; set; }
    public string SharepointUrl { get; set; }
    public SharePointVersion SharePointVersion { get; set; }
    public string TestSharepointSitePathAndLibraryTitle { get; set; }
    public string TestUsername { get; set; } = string.Empty;
}
