using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.License;

/// <summary>
/// The projects' licences: the key is kept with the project (IProjectRepository), what it allows
/// comes from the licence server (IServerLicenseVerifier). Nothing here makes or assumes a
/// licence: an unknown key, or a server that cannot be reached, gives no licence data.
/// </summary>
public class LicenseManager : ILicenseManager
{
    private readonly IServerLicenseVerifier _licenseVerifier;
    private readonly IProjectRepository _projectRepository;

    public LicenseManager(IServerLicenseVerifier licenseVerifier, IProjectRepository projectRepository)
    {
        _licenseVerifier = licenseVerifier ?? throw new ArgumentNullException(nameof(licenseVerifier));
        _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
    }

    /// <summary>What the licence server says this key allows; failed with its message otherwise.</summary>
    public ActionResult<LicenseInfo> CheckLicense(string licenseKey)
    {
        try
        {
            var data = _licenseVerifier.GetLicenseData(licenseKey);
            return Succeeded(new LicenseInfo { Key = licenseKey, DomainLicense = data });
        }
        catch (Exception ex)
        {
            return Failed(new LicenseInfo { Key = licenseKey }, ex.Message);
        }
    }

    /// <summary>
    /// The project's key and what it allows. A project without a key succeeds with a LicenseInfo
    /// that has neither. The verifier keeps the server's answer for its cache time, which refresh
    /// does not shorten.
    /// </summary>
    public ActionResult<LicenseInfo> GetLicenseInfo(Guid projectId, bool refresh = false)
    {
        var info = new LicenseInfo { ProjectId = projectId };
        try
        {
            var entry = _projectRepository.GetLicense(projectId);
            info.Key = entry?.LicenseKey;
            if (string.IsNullOrEmpty(info.Key))
            {
                return Succeeded(info);
            }
            info.DomainLicense = _licenseVerifier.GetLicenseData(info.Key);
            return Succeeded(info);
        }
        catch (Exception ex)
        {
            return Failed(info, ex.Message);
        }
    }

    /// <summary>
    /// Keeps a new key with the project, but only a key the licence server knows; the project's
    /// old key stays otherwise.
    /// </summary>
    public LicenseUpdateResult UpdateLicense(Guid projectId, string key)
    {
        var info = new LicenseInfo { ProjectId = projectId, Key = key };
        try
        {
            info.DomainLicense = _licenseVerifier.GetLicenseData(key);
        }
        catch (Exception ex)
        {
            return new LicenseUpdateResult { Success = false, Message = ex.Message, LicenseInfo = info };
        }

        _projectRepository.SetLicense(new ProjectLicenseEntry
        {
            ProjectId = projectId,
            LicenseKey = key,
            UpdatedOn = DateTime.UtcNow
        });
        return new LicenseUpdateResult { Success = true, LicenseInfo = info };
    }

    public LicenseState GetLicenseState(string key, string domain, MigrationPlatformExport source, MigrationPlatformImport destination)
    {
        return _licenseVerifier.GetLicenseState(key, domain, source, destination);
    }

    private static ActionResult<LicenseInfo> Succeeded(LicenseInfo info) =>
        new ActionResult<LicenseInfo> { Status = new Status(true), Value = info };

    private static ActionResult<LicenseInfo> Failed(LicenseInfo info, string message) =>
        new ActionResult<LicenseInfo> { Status = new Status(false, message), Value = info };
}
