using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;
using mireza.Common;

namespace PoweredBy.Common.FileCompressionManager
{
	/// <summary>
	/// A worker associated with the file compression manager to coordinate zipping up sets of local files and folders
	/// </summary>
	public class FileCompressionWorker : IFileCompressionWorker
	{
		private readonly WorkCompleted notifyWorkCompleted;
		private readonly WokerStatusChanged notifyStatusChange;
		private readonly FileCompressionJob workingJob;
		private FileCompressionJobStatus currentStatus;
		private DateTime startTime;
		public delegate void WorkCompleted(FileCompressionJob job, TimeSpan jobTime);
		public delegate void WokerStatusChanged(string jobID, FileCompressionJobStatus status);

		/// <summary>
		/// Constructor which allows for handling local system file zipping up both individually and for ZIPing folders/directories
		/// </summary>
		/// <param name="job">The job to work on which is a collection of files and directories</param>
		/// <param name="completedCallback">The callback for when the job has completed</param>
		/// <param name="statusChangedCallback">The callback for whenever the job's status has changed from work in progress, error, completed, etc</param>
		public FileCompressionWorker(FileCompressionJob job, WorkCompleted completedCallback, WokerStatusChanged statusChangedCallback)
		{
			workingJob = job; //THIS IS THE JOB TO WORK ON WHEN PROCESSING
			notifyWorkCompleted = completedCallback;
			notifyStatusChange = statusChangedCallback;
			// Reports Idle at construction, so the manager sees the status before work begins.
			UpdateWorkerStatus(FileCompressionJobStatus.Idle); //REPORT: I'm idle and ready to work
		}

		protected static readonly Logger Logger = LogManager.GetLogger(ResourceStrings.GetString(1006291641));

		/// <summary>
		/// Gets the current status of the worker
		/// </summary>
		/// <returns></returns>
		public FileCompressionJobStatus GetWorkerStatus()
		{
			return currentStatus;
		}

		/// <summary>
		/// Gets this worker started on the job it was assigned
		/// </summary>
		public void StartWork()
		{
			try
			{
				// The finally block still runs after these returns, so the manager is always told
				// the job ended and frees the worker slot.
				if (!IsFileWorkJobValid()) return;
				HandleExistingZipTarget();
				// With the Abandon strategy an existing target is left untouched and no archive is
				// written.
				if (workingJob.Status == FileCompressionJobStatus.Abandonded) return;

				workingJob.StartedAt = DateTime.Now;
				ZipUpFilesAndFolders();
				workingJob.CompletedAt = DateTime.Now;
			}
			catch (Exception ex)
			{
				Logger.Log(LogLevel.Error, ex, ResourceStrings.GetString(1006291353));
				UpdateWorkerStatus(FileCompressionJobStatus.Error);
			}
			finally
			{
				NotifyJobCompleted();
			}
		}

		/// <summary>
		/// Applies the job's strategy when the target zip file already exists
		/// </summary>
		private void HandleExistingZipTarget()
		{
			// The strategy is applied only when a file already sits at the target path.
			var fileInfo = new FileInfo(workingJob.ZipFileName);
			if (fileInfo.Exists == false) return;
			switch (workingJob.ZipTargetStrategy)
			{
				case ZipFileTargetExistsStrategyType.Append:
					return;
				case ZipFileTargetExistsStrategyType.Abandon:
					workingJob.Status = FileCompressionJobStatus.Abandonded;
					break;
				case ZipFileTargetExistsStrategyType.Delete:
					SafeFileUtils.RemoveFileInfoSafe(fileInfo);
					break;
				case ZipFileTargetExistsStrategyType.Rename:
					SafeFileUtils.FileRenameSafe(fileInfo.FullName);
					break;
			}
		}

		private void ZipUpFilesAndFolders()
		{
			var current = this;
			var go = true;
			startTime = DateTime.Now;
			var existingZip = workingJob.ZipTargetStrategy == ZipFileTargetExistsStrategyType.Append && File.Exists(workingJob.ZipFileName)
				? File.ReadAllBytes(workingJob.ZipFileName)
				: null;
			using (var outputZipFileStream = File.Create(workingJob.ZipFileName))
			{
				using (var outputStream = new ZipOutputStream(outputZipFileStream))
				{
					// Uses compression level 5 on SharpZipLib's 0–9 scale, trading speed against
					// size.
					outputStream.SetLevel(5);
					if (existingZip != null) CopyExistingZipEntries(outputStream, existingZip);
					// All items are queued, including ones already Completed. Validation
					// guarantees at least one item, so the first Dequeue has data.
					var jobItemQueue = new Queue<FileCompressionItem>(workingJob.JobItems);
					while (go)
					{
						var currentFile = jobItemQueue.Dequeue();
						currentFile.WorkStarted = DateTime.Now;
						RetryHelper.GetDefault().Execute(() =>
						{
							// Item failures are caught here, so one unreadable item marks only
							// that item as Error and the rest still go in.
							try
							{
								switch (currentFile.ItemType)
								{
									case FileCompressionItemType.File:
										current.AddFileToCompressedZipStream(outputStream, currentFile);
										break;
									case FileCompressionItemType.Directory:
										current.AddFilesInDirectoryToCompressedZipStream(outputStream, currentFile);
										break;
								}
								currentFile.Status = FileCompressionItemStatus.Completed;
							}
							catch
							{
								currentFile.Status = FileCompressionItemStatus.Error;
								currentFile.RetryCount++;
							}

							// The loop ends only after the last item is handled, successful or
							// not.
							if (jobItemQueue.Count == 0) go = false;
						}, ResourceStrings.GetString(1006291446), false, false);
					}
				}
			}
			//Check to see if we need to delete any original files in the collection
			DeleteReadyOriginalFiles();
		}

		private void DeleteReadyOriginalFiles()
		{
			if (workingJob.DeleteZippedFiles == false) return;
			foreach (var fileCompressionItem in workingJob.JobItems.Where(e => e.Status == FileCompressionItemStatus.Completed))
			{
				SafeFileUtils.RemoveFileInfoSafe(new FileInfo(fileCompressionItem.ItemID));
			}
		}

		private static void CopyExistingZipEntries(ZipOutputStream outputStream, byte[] existingZip)
		{
			using (var existingFile = new ZipFile(new MemoryStream(existingZip)))
			{
				foreach (ZipEntry entry in existingFile)
				{
					outputStream.PutNextEntry(new ZipEntry(entry.Name) { DateTime = entry.DateTime });
					if (!entry.IsFile) continue;
					using (var entryStream = existingFile.GetInputStream(entry))
					{
						entryStream.CopyTo(outputStream);
					}
				}
			}
		}

		/// <summary>
		/// Adds a file to the compressed zip stream
		/// </summary>
		/// <param name="outputStream">The final compressed ZIP file output stream</param>
		/// <param name="zipFileData">The file to be added to the compression stream</param>
		private void AddFileToCompressedZipStream(ZipOutputStream outputStream, FileCompressionItem zipFileData)
		{
			var testFile = new FileInfo(zipFileData.ItemID);
			if (testFile.Exists == false) return;
			// Entries use the bare file name, so the archive is flat and keeps no folder
			// structure.
			outputStream.PutNextEntry(new ZipEntry(testFile.Name));
			// FileShare.ReadWrite lets files that another process still has open be read.
			using (
				var fileStream = File.Open(testFile.FullName, FileMode.Open, FileAccess.Read,
					FileShare.ReadWrite))
			{
				fileStream.CopyTo(outputStream);
			}
		}

		/// <summary>
		/// Adds files within a directory/folder to the compressed zip stream
		/// </summary>
		/// <param name="outputStream">The final compressed ZIP file output stream</param>
		/// <param name="zipFileData">The file directory for which to add all child files to the stream</param>
		private void AddFilesInDirectoryToCompressedZipStream(ZipOutputStream outputStream, FileCompressionItem zipFileData)
		{
			// Takes only the files directly in the folder, not those in subfolders.
			var filesInDir = GetFilesForProcessingFromDirectory(zipFileData.ItemID);
			if (filesInDir.Any() == false) return;
			foreach (var fileString in filesInDir)
			{
				var testFile = new FileInfo(fileString);
				if (testFile.Exists == false) continue;
				outputStream.PutNextEntry(new ZipEntry(testFile.Name));
				using (
					var fileStream = File.Open(testFile.FullName, FileMode.Open, FileAccess.Read,
						FileShare.ReadWrite))
				{
					fileStream.CopyTo(outputStream);
				}
				// Files from a folder are deleted one by one right after being copied, not in the
				// pass after the archive closes.
				if (workingJob.DeleteZippedFiles)
				{
					SafeFileUtils.RemoveFileInfoSafe(testFile);
				}
			}
		}

		/// <summary>
		/// Gets all the files contained in a directory
		/// </summary>
		/// <param name="directoryPath">The directory for which to find all child files</param>
		/// <returns>All the files as full path strings</returns>
		private string[] GetFilesForProcessingFromDirectory(string directoryPath)
		{
			return Directory.GetFiles(directoryPath);
		}

		/// <summary>
		/// Updates the worker and then notifies the manager of the change
		/// </summary>
		/// <param name="status">The status for which the notify manager callback will be invoked</param>
		private void UpdateWorkerStatus(FileCompressionJobStatus status)
		{
			// Repeated identical statuses are not reported to the manager.
			if (status == currentStatus) return; //No change
			currentStatus = status;
			if (CanNotifyManagerOfStatusChange()) notifyStatusChange.Invoke(workingJob.JobID, currentStatus);
		}

		/// <summary>
		/// Notifies the manager that this worker thread has completed it's assigned job
		/// </summary>
		private void NotifyJobCompleted()
		{
			// Marks the job Completed even after an error or an abandon, since this runs from the
			// finally block.
			if (CanNotifyManagerOfJobCompleted())
			{
				UpdateWorkerStatus(FileCompressionJobStatus.Completed);
				// startTime is set only when zipping begins, so for a job that never zipped this
				// measures from the default DateTime.
				TimeSpan totalElapsedTime = DateTime.Now.Subtract(startTime);
				notifyWorkCompleted(workingJob, totalElapsedTime);

			}
		}

		private bool CanNotifyManagerOfStatusChange()
		{
			return notifyStatusChange != null && workingJob != null;
		}

		private bool CanNotifyManagerOfJobCompleted()
		{
			return notifyWorkCompleted != null && workingJob != null;
		}

		/// <summary>
		/// Tests that the job contains data and has files inside it to work on
		/// </summary>
		/// <returns>True if the job is probably good to use</returns>
		private bool IsFileWorkJobValid()
		{
			if (workingJob?.JobItems == null) return false;
			// A job whose items are all already Completed is treated as having no work.
			return workingJob.JobItems.Any(e => e.Status != FileCompressionItemStatus.Completed);
		}
	}
}
