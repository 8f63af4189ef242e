/*
 * Office 365 online archive export settings, with nothing added to OfficeExportModel.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
	public class Office365OnlineArchiveExportSettingsModel : OfficeExportModel
	{
	}
}
