/*
 * Project categories, each tied to a localization key for its label. All is -1, so the implicit
 * values of the rest restart at 0: InProgress is 0, InQueue 1 and so on up to LicenseErrors at 5.
 */
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.Models.Projects
{
	public enum ProjectConfigurationType
	{
		[Localization("Configuration.ProjectType_All")]
		All = -1,

		[Localization("Configuration.ProjectType_InProgress")]
		InProgress,

		[Localization("Configuration.ProjectType_InQueue")]
		InQueue,

		[Localization("Configuration.ProjectType_Scheduled")]
		Scheduled,

		[Localization("Configuration.ProjectType_Ready")]
		Ready,

		[Localization("Configuration.ProjectType_ConfigurationErrors")]
		ConfigurationErrors,

		[Localization("Configuration.ProjectType_LicenseErrors")]
		LicenseErrors
	}
}
