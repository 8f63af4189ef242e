/*
 * Exports a OneDrive or SharePoint library through the migration API and adapts exported items to
 * this library. ProcessLibrary asks the CSOM wrapper for the site URL, list ID and list URL of the
 * current library, builds an export configuration from them and hands it to the export service.
 * ResolveExporterSpecific then runs per item, tagging it with the library and turning numeric
 * author IDs into names from the service's Users map. Both depend on state set up by the base
 * class (_oneDriveServiceReader, _listDetail).
 */
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using static mireza.Migration.Core.Constants;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.MigrationApi;
using Localization = mireza.Migration.SharePoint.Properties.Resources;

internal sealed class OneDriveSharePointExporter: OneDriveExporterBase, IOneDriveExporter {
	private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("mireza_Migration_SharePoint-Library_Directory");
	private readonly IOneDriveCsom oneDriveCsom;
	private readonly IMigrationApiExportService migrationApiExportService;
	public OneDriveSharePointExporter(IOneDriveServiceReader oneDriveServiceReader, IOneDriveCsom oneDriveCsom, IMigrationApiExportService migrationApiExportService, IImportMonitor importMonitor, IUserStatistics userStatistics, Configuration config, UserConfiguration userConfiguration, IExportBatchManager exportBatchManager, IFailedItemManager failedItemManager, string sitePath = null): base(oneDriveServiceReader, userStatistics, importMonitor, config, userConfiguration, exportBatchManager, failedItemManager, sitePath) {
		ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
		ThrowIf.Argument.IsNull(migrationApiExportService, nameof(migrationApiExportService));
		this.oneDriveCsom = oneDriveCsom;
		this.migrationApiExportService = migrationApiExportService;
	}
	/// <summary>
	/// Only logs a warning; no metadata is processed by this exporter.
	/// </summary>
	public override void ProcessDocumentMetadata(string toolName) {
		logger.Warn("ProcessDocumentMetadata called on LibraryDirectoryExporter: this is an expensive operation");
	}
	public override void ProcessLibrary() {
		// The library is found by the name held in _listDetail.
		IMigrationApiConfiguration migrationApiConfiguration = oneDriveCsom.GetMigrationApiConfiguration(_oneDriveServiceReader.Config.AuthenticateUrl, _listDetail.Name, 0);
		MigrationApiExportConfiguration exportConfiguration = new MigrationApiExportConfiguration(migrationApiConfiguration.SiteUrl, migrationApiConfiguration.ListId, migrationApiConfiguration.ListUrl);
		ProcessExport(exportConfiguration);
	}
	/// <summary>
	/// CreatedBy and LastModifiedBy arrive as user ID strings. Each is looked up by value in Users,
	/// and the matching key replaces it. Example: CreatedBy "12" with Users holding ("userA", 12)
	/// becomes "userA". With no match, FirstOrDefault returns a default pair whose Key is null, and
	/// the field becomes empty. A value that isn't an integer is left as it was. A null item is
	/// ignored.
	/// </summary>
	public override void ResolveExporterSpecific(InternalSharePointItem internalSharePointItem) {
		if (internalSharePointItem == null) {
			return;
		}
		internalSharePointItem.LibraryIdTitle = _listDetail;
		// Without a user map, no ID can be resolved, so both fields are cleared rather than left
		// as raw IDs.
		if (migrationApiExportService?.Users == null) {
			internalSharePointItem.CreatedBy = string.Empty;
			internalSharePointItem.LastModifiedBy = string.Empty;
			return;
		}
		if (int.TryParse(internalSharePointItem.CreatedBy, out int createdById)) {
			string createdBy = migrationApiExportService.Users.FirstOrDefault(kvp => kvp.Value == createdById).Key;
			internalSharePointItem.CreatedBy = createdBy ?? string.Empty;
		}
		if (int.TryParse(internalSharePointItem.LastModifiedBy, out int lastModifiedById)) {
			string lastModifiedBy = migrationApiExportService.Users.FirstOrDefault(kvp => kvp.Value == lastModifiedById).Key;
			internalSharePointItem.LastModifiedBy = lastModifiedBy ?? string.Empty;
		}
	}
	private void ProcessExport(IMigrationExportConfiguration exportConfiguration) {
		migrationApiExportService.Process(exportConfiguration);
	}
}
