using System;
using mireza.Migration.Core.LicenseV2;

namespace PoweredBy.Domain.License;

/// <summary>
/// The licence of a project as the licence server reports it: the key and the domain licence data
/// (domain, platforms with their expiry, used and maximum counts) that LicenseValidator checks.
/// </summary>
public class LicenseInfo
{
	public Guid ProjectId { get; set; }

	public string Key { get; set; }

	public DomainLicenseData DomainLicense { get; set; }
}
