namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Keys for cached objects in the validator context, which lets validators avoid loading the same
/// data twice.
/// </summary>
public enum ValidatorContextKey
{
	/// <summary>
	/// Context key for retrieving cached <see cref="LicenseInfo"/>.
	/// </summary>
	CONFIGURATION_LICENSE_INFO,
	/// <summary>
	/// Context key for retrieving cached <see cref="MelveVia.Migrate.Migration.Core.Configuration"/>.
	/// </summary>
	CONFIGURATION_OBJECT,
	/// <summary>
	/// Context key for retrieving cached <see cref="Interfaces.IConfigurationEntry"/>.
	/// </summary>
	CONFIGURATION_ENTRY
}
