/*
 * Lists license check outcomes; None is 0 and so the default of an unset value.
 */
namespace PoweredBy.Domain.License;

public enum LicenseStatus
{
	None,
	NotFoundOnServer,
	NotValidForCurrentPlatform,
	Expired,
	Valid,
	InvalidDomain
}
