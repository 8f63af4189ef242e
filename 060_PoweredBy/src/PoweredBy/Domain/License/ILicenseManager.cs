/*
 * Checks a license key, reads or refreshes a project's license info, updates its key, and gets a
 * key's state for a domain and platform pair.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using System;

namespace PoweredBy.Domain.License;

public interface ILicenseManager
{
	ActionResult<LicenseInfo> CheckLicense( string licenseKey );
	ActionResult<LicenseInfo> GetLicenseInfo( Guid projectId, bool refresh = false );
	LicenseUpdateResult UpdateLicense( Guid projectId, string key );
	LicenseState GetLicenseState( string key, string domain, MigrationPlatformExport source, MigrationPlatformImport destination );
}
