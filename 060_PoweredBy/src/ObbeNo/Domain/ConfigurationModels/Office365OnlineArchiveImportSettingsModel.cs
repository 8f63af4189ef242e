/*
 * Office 365 online archive import settings, with nothing added to OfficeImportModel.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
	public class Office365OnlineArchiveImportSettingsModel : OfficeImportModel
	{
	}
}
