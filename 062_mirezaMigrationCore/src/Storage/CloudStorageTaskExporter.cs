/*
 * Exports a user's stored tasks. ProcessTasks gets the task prefix for the export user and has the
 * storage service list it page by page into ExportTasks. Each object's metadata is read as an
 * InternalTask, skipped when already seen in this run or outside the configured date range, and
 * otherwise saved through a CloudStorageItemExporter. The set of exported ids lives for one
 * ProcessTasks call and is cleared at its end.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.Storage;
using NLog;

namespace mireza.Migration.Core.Storage
{
	public class CloudStorageTaskExporter : CloudStorageExporter
	{
		#region Constructors
		public CloudStorageTaskExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			UserStatistics userStatistics,
			CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Tasks)
		{
		}
		#endregion Constructors

		#region Public Methods
		private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageTaskExporter));

		public void ProcessTasks()
		{
			_userStatistics.UpdateStatus("Processing tasks", MigrationState.InProgress);
			_exportedIds = new HybridSet<string>(true);

			try
			{
				// No dates are passed, so this yields a single prefix covering the whole task
				// folder.
				List<string> objects = _storageService.BuildMetadataListPrefixes(
					_exportUserId,
					_exportDomainName,
					_objectType);
				foreach (string prefix in objects)
				{
					_storageService.ListObjects(prefix, ExportTasks);
				}
			}
			catch (Exception ex)
			{
				// Errors raised while a stop is requested are not logged but are still rethrown.
				if (!Controller.Stop)
				{
					_logger.Error(ex, "Could not export tasks.");
				}

				throw;
			}
			finally
			{
				_exportedIds.Clear();
			}
		}
		#endregion Public Methods

		#region Private Methods
		private void ExportTasks(List<InternalCloudStorageObject> cloudStorageObjects)
		{
			foreach (InternalCloudStorageObject cloudStorageObject in cloudStorageObjects)
			{
				ExportTask(cloudStorageObject);
			}
		}

		private void ExportTask(InternalCloudStorageObject cloudStorageObject)
		{
			// Stopping throws instead of returning so the listing is abandoned, and ProcessTasks
			// does not log it.
			if (Controller.Stop)
				throw new Exception(@"ExportTask aborted, stop requested");

			//Now we have all the meta data info and we have to get the content.
			InternalTask info = GetObjectFromMetadata<InternalTask>(cloudStorageObject.Id);
			// A null result only logs a warning and skips this object.
			if (info == null)
			{
				_logger.Warn("Unable to get page info '{0}'", cloudStorageObject.Url);
				return;
			}
			//Check for duplication id (for example when caching hasn't completed)
			if (!_exportedIds.Add(info.Id))
				return;

			//Check if the task date is in scope with the time range
			if (!TaskFilter.CheckTaskDateIsInRange(_configuration, info))
			{
				return;
			}

			// save the task fields via the item exporter
			using CloudStorageItemExporter itemExporter = new(_configuration, _userConfiguration, _userStatistics, info.Id, MessageType.Task);
			itemExporter.SaveTask(cloudStorageObject, info, GetRepeatingItemContent);
		}
		#endregion Private Methods
	}
}
