/*
 * Scans folder trees on the file system for a migration environment scan and records an item
 * report for each folder and each file that passes the document rules. Process stores the options
 * and cancellation token in instance fields and then runs the list-level ScanFolder on a
 * thread-pool task. That method splits each item's folder list, walks each root recursively
 * through the path-level ScanFolder overloads, and adds every file through ScanFolderSubFolders.
 * SaveItem turns each entry into a FileSystemEnvironmentScanUnit with permission counts. Counters
 * shared with the base class are updated through Interlocked calls or locks, and reports are
 * generated once the whole item list is finished.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Report.EnvironmentScan;
using NLog;
using Pri.LongPath;
using FileInfo = Pri.LongPath.FileInfo;
using Directory = Pri.LongPath.Directory;
using DirectoryInfo = Pri.LongPath.DirectoryInfo;
using File = Pri.LongPath.File;
using Path = System.IO.Path;
using System.Linq;

namespace mireza.Migration.FileSystem
{
	/// <inheritdoc cref="IEnvironmentScanner" />
	public class FileSystemEnvironmentScanner : EnvironmentScanner<FileSystemEnvironmentScanUnit, FileSystemEnvironmentScanUnitCsvMapping>,
		IEnvironmentScanner
	{
		#region Fields

		/// <summary>
		/// Maps an export user name to the directory name of the last existing root folder scanned
		/// for that user; GetParentPath reads it.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> _usersRootNamesDictioanry = new ConcurrentDictionary<string, string>();

		/// <summary>
		/// Local logger
		/// </summary>
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Holds the local time at which the latest Process call started its scan.
		/// </summary>
		private DateTime _initialTime;

		#endregion

		/// <inheritdoc />
		public FileSystemEnvironmentScanner(Configuration configuration, IHtmlFileReportWriter htmlReportWriter)
			: base(configuration, htmlReportWriter)
		{
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			if (_usersRootNamesDictioanry != null)
			{
				_usersRootNamesDictioanry.Clear();
			}

			base.Dispose();
		}

		/// <summary>
		/// The explicit interface event forwards to the base event, so subscribers added through
		/// IEnvironmentScanner get the same notifications as subscribers on the class.
		/// </summary>
		event EventHandler<ItemScanCompletedEventArgs> IEnvironmentScanner.ItemScanCompletedEvent
		{
			add
			{
				base.ItemScanCompletedEvent += value;
			}
			remove
			{
				base.ItemScanCompletedEvent -= value;
			}
		}

		#region Methods

		/// <summary>
		/// Passes CancellationToken.None, so a scan started through this overload cannot be
		/// cancelled.
		/// </summary>
		public new async Task Process(BaseScanEnvironmentOptions options)
		{
			await Process(options, CancellationToken.None);
		}


		/// <inheritdoc />
		public new async Task Process(BaseScanEnvironmentOptions options, CancellationToken cancellationToken)
		{
			// Every scan method reads these instance fields, so they must be set before the
			// background task starts.
			Options = options;
			_cancellationToken = cancellationToken;
			_outputFolder = options.OutputFolderPath;

			if (options.ItemsToScan.Any())
			{
				await Task.FromResult(0);
			}

			_initialTime = DateTime.Now;

			// The whole scan runs synchronously inside one thread-pool task; if the token is
			// already cancelled, the task is cancelled before the scan starts.
			await Task.Run(() => ScanFolder(options.ItemsToScan), _cancellationToken);
		}

		/// <summary>
		/// Any exception other than cancellation is logged and ends the loop, so later items are
		/// not scanned. The finally block still generates reports on success, on failure and on
		/// cancellation.
		/// </summary>
		private void ScanFolder(List<ItemToScan> itemsToScan)
		{
			try
			{
				foreach (var item in itemsToScan)
				{
					_cancellationToken.ThrowIfCancellationRequested();

					// Folder may hold several paths separated by semicolons. Empty entries such as
					// the one in "C:\A;;C:\B" are dropped, which leaves two roots.
					var folders = item.Folder.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					// One context is shared by all roots of the item, so its counters add up
					// across those roots.
					var userContext = new ScanProcessUserContextBase(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType);
					for (var folderIndex = 0; folderIndex < folders.Length; folderIndex++)
					{
						var sourceFolder = folders[folderIndex];

						if (!Directory.Exists(sourceFolder))
						{
							// A missing root is recorded as an error and skipped; the item is
							// still completed and reported below.
							AddError(new ScanError(item.ExportUserName,
								$"Directory does not exist: [{sourceFolder}]"));

							continue;
						}

						var sharedFolder = new DirectoryInfo(sourceFolder);
						//Add Source Folder's name 
						_usersRootNamesDictioanry[item.ExportUserName] = sharedFolder.Name;

						userContext.FolderToScanPathDeep = ExtractUserFolderPathDeep(sharedFolder.FullName);

						ScanFolder(sourceFolder, item, userContext);
					}

					// Fires once for each item, after all its roots are walked, even if none of
					// them existed.
					ItemScanCompletedFire(item);

					_htmlReportWriter.WriteSingleUserFileReportRow(userContext);
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "FileSystemEnvironmentScanner.ScanFolder | An exception occurred");
			}
			finally
			{
				GenerateReports();
			}
		}

		/// <summary>
		/// Recursiv method to scan all sub-foulders of given root <see cref="ItemToScan"/>
		/// </summary>
		/// <param name="folderPath"></param>
		/// <param name="item"></param>
		/// <param name="userContext"></param>
		private void ScanFolder(string folderPath, ItemToScan item, ScanProcessUserContextBase userContext)
		{
			try
			{
				// Taking the difference before and after the walk isolates the permissions counted
				// under this root, because the context also holds counts from earlier roots of the
				// same item.
				var permissionCountBefore = userContext.TotalPermissionCount;

				ScanFolder(folderPath, 0, userContext, true);

				// The permissions counted under this root are added only after the whole tree under
				// this root has been walked.
				lock (_permissionCountLock)
				{
					_totalPermissionCount += userContext.TotalPermissionCount - permissionCountBefore;
				}

				InitOffice365LimitFlag(userContext.IsOffice365LimitMet);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				// The recursive walk records its own errors, so this mainly catches failures in
				// the totals update or the flag step.
				AddError(new ScanError(item.ExportUserName, "Error occurred while scanning folder. path: [" + folderPath + "]. message: " + e.Message));
			}
		}

		/// <summary>
		/// Recursiv method to scan all sub-foulders of given path (<paramref name="folderPath"/>)
		/// </summary>
		/// <param name="folderPath"></param>
		/// <param name="deepLevel"></param>
		/// <param name="userContext"></param>
		/// <param name="isRootFolder"></param>
		private void ScanFolder(string folderPath, long deepLevel, ScanProcessUserContextBase userContext, bool isRootFolder = false)
		{
			// Sits outside the try block, so cancellation propagates straight up through every
			// level of the recursion.
			_cancellationToken.ThrowIfCancellationRequested();

			try
			{
				if (!Directory.Exists(folderPath))
				{
					AddError(new ScanError(userContext.ExportName, $"Directory does not exist: [{folderPath}]"));
					return;
				}

				//Ensure UNC path Availability
				FileUtils.EnsureUncAvailability(folderPath);

				var directoryInfo = new DirectoryInfo(folderPath);

				#region Report

				var validationResult = new ScanItemValidationResult();

				// Report-item validation runs only for Exchange destinations; otherwise an empty
				// default result goes into the saved item.
				if (IsExchangeDestination())
				{
					var report = new ReportItemBase(EnvironmentScanReportType.TopMemoryConsumingFiles)
					{
						ExportUserName = userContext.ExportName,
						ImportUserName = userContext.ImportName,
						ItemName = directoryInfo.Name,
						Path = directoryInfo.FullName,
						RootFolder = userContext.RootFolder,
						IsFolder = true,
						ImportType = userContext.ImportType,
						MigrateTopFolder = _configuration.DocumentsTopLevelFolder
					};

					validationResult = ValidateReportItem(report);
				}

				// Lower-casing and trimming a trailing backslash make "C:\Data\" and "c:\data"
				// hash to the same key, so a folder reached twice raises the unique count once.
				var folderPathHash = folderPath.ToLower().TrimEnd('\\').SHA1();

				if (!_totalUniqueDirectories.Contains(folderPathHash))
				{
					_totalUniqueDirectories.Add(folderPathHash);
					Interlocked.Increment(ref _uniqueFolderCount);
				}

				// The per-user and total folder counts rise on every visit, including duplicates.
				Interlocked.Increment(ref userContext.UserFoldersCount);
				Interlocked.Increment(ref _totalFolderCount);

				#endregion

				FileSystemSecurity folderPermission = null;

				if (Options.ReportOnFilePermissions)
				{
					folderPermission = GetItemPermissionAccessControl(folderPath, true);
				}

				// A drive root such as "C:\" has no parent, so its parent id is an empty string.
				var upLevelFolderName = directoryInfo.Parent != null ? directoryInfo.Parent.Name : string.Empty;

				// A local root folder equal to the context's root folder is saved only when it is
				// the drive root itself. For example, "C:\" matches DriveInfo.Name and is saved,
				// but "C:\Data" is not saved as an item, while its files and sub-folders still
				// are. UNC roots and all non-root folders are always saved.
				if (isRootFolder && !FileUtils.IsUncPath(directoryInfo.FullName) &&
					string.Equals(directoryInfo.FullName, userContext.RootFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					var driveInfo = new DriveInfo(directoryInfo.FullName);
					var driveInfoName = driveInfo.Name;
					if (string.Equals(driveInfoName, directoryInfo.FullName, StringComparison.InvariantCultureIgnoreCase))
					{
						SaveItem(directoryInfo.Name, true, upLevelFolderName, directoryInfo.FullName, 0,
							folderPermission, userContext, validationResult);
					}
				}
				else
				{
					SaveItem(directoryInfo.Name, true, upLevelFolderName, directoryInfo.FullName, 0,
						folderPermission, userContext, validationResult);
				}

				// The files of this folder are processed before its sub-folders are listed. An
				// exception there reaches the catch below, so the sub-folders of that folder are
				// not scanned.
				ScanFolderSubFolders(folderPath, deepLevel, userContext);

				#region Folders

				var subFolders = new string[0];

				try
				{
					// If listing is denied, the folder and its files are already recorded, and
					// only its descendants are skipped, with an error.
					subFolders = Directory.GetDirectories(folderPath);
				}
				catch (UnauthorizedAccessException uaa)
				{
					var message = $"unauthorised [{folderPath}], Skipping sub-folders of current path";
					_logger.Error<UnauthorizedAccessException>(message, uaa);
					AddError(new ScanError(userContext.ExportName, message));
					return;
				}


				if (subFolders.AnyAndNotNull())
				{
					foreach (var folder in subFolders)
					{
						// Each level deeper adds one to deepLevel, starting from 0 at the root.
						ScanFolder(folder, deepLevel + 1, userContext, false);
					}
				}

				#endregion
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception e)
			{
				_logger.Error(e, "FileSystemEnvironmentScanner.ScanFolder | An exception occurred");

				AddError(new ScanError(userContext.ExportName, "Error occurred while scanning folder. path: [" + folderPath + "]. message: " + e.Message));
			}
		}

		private void ScanFolderSubFolders(string path, long deepLevel, ScanProcessUserContextBase userContext)
		{
			var directoryInfo = new DirectoryInfo(path);

			// Every file counts toward the total file count and total size, whether or not the
			// document rules skip it. The per-user counts, user size and unique figures include
			// only files that pass.
			foreach (var fileInfo in directoryInfo.GetFiles())
			{
				_cancellationToken.ThrowIfCancellationRequested();

				var extension = fileInfo.Name.GetExtensionSafe();
				ScanItemValidationResult validationresult;
				var mimeType = extension.GetMimeTypeFromExtension();

				DocumentFilterModel documentFilter = new DocumentFilterModel
				{
					Created = fileInfo.CreationTime,
					Extension = extension,
					IsFolder = false,
					LastModified = fileInfo.LastWriteTime,
					MessageId = GetMessageId(fileInfo.FullName, userContext.ExportName),
					MimeType = mimeType,
					Title = fileInfo.Name,
					UserId = userContext.ExportName
				};

				// The filter model carries the creation time, last write time, extension, MIME
				// type and title, which the document rules can test.
				var shouldBeScanned = CheckDocumentRules(documentFilter);

				Interlocked.Increment(ref _totalFileCount);

				// The same lock guards the user's file size below, so the global and per-user
				// sizes share one lock object.
				lock (_totalFileSizeLock)
				{
					_totalFileSize += fileInfo.Length;
				}

				if (shouldBeScanned)
				{
					validationresult = new ScanItemValidationResult();
					if (IsExchangeDestination())
					{
						var report = new ReportItemBase(EnvironmentScanReportType.TopMemoryConsumingFiles)
						{
							ExportUserName = userContext.ExportName,
							ImportUserName = userContext.ImportName,
							ItemName = fileInfo.Name,
							Path = fileInfo.FullName,
							RootFolder = userContext.RootFolder,
							IsFolder = false,
							Size = fileInfo.Length,
							ImportType = userContext.ImportType,
							MigrateTopFolder = _configuration.DocumentsTopLevelFolder
						};

						validationresult = ValidateReportItem(report);
					}

					Interlocked.Increment(ref userContext.UserFilesCount);


					// Files are unique by their lower-cased full path, so the same file reached
					// under two roots adds its size to the unique total only once.
					var fileHash = fileInfo.FullName.ToLower().TrimEnd('\\').SHA1();

					if (!_totalUniqueFiles.Contains(fileHash))
					{
						_totalUniqueFiles.Add(fileHash);
						Interlocked.Increment(ref _uniqueFileCount);

						lock (_uniqueFileSizeLock)
						{
							_totalUniqueFileSize += fileInfo.Length;
						}
					}

					lock (_totalFileSizeLock)
					{
						userContext.TotalFileSize += fileInfo.Length;
					}


					FileSystemSecurity filePermission = null;

					if (Options.ReportOnFilePermissions)
					{
						filePermission = GetItemPermissionAccessControl(fileInfo.FullName, false);
					}

					SaveItem(fileInfo.Name, false, directoryInfo.Name, fileInfo.FullName, fileInfo.Length, filePermission, userContext, validationresult);
				}
				else
				{
					Interlocked.Increment(ref _totalSkippedFilesCount);
					Interlocked.Increment(ref userContext.TotalSkippedFilesCount);
				}
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the ACL cannot be read, apart from cancellation.
		/// SaveItem then saves the item without permission counts.
		/// </summary>
		private FileSystemSecurity GetItemPermissionAccessControl(string itemPath, bool isFolder)
		{
			try
			{
				if (isFolder)
				{
					return Directory.GetAccessControl(itemPath);
				}

				return File.GetAccessControl(itemPath);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch
			{
				//ignore possible exception
				_logger.Warn($"unable retrieve permission for: [{itemPath}]");
			}

			return null;
		}

		private void SaveItem(
			string name,
			bool isFolder,
			string parentId,
			string path,
			long size,
			FileSystemSecurity systemSecurity,
			ScanProcessUserContextBase userContext,
			ScanItemValidationResult validationResult)
		{
			AuthorizationRuleCollection rules = null;

			if (systemSecurity == null)
			{
				_logger.Debug($"JOB!! Ignoring permission: [{name}]");
			}
			else
			{
				try
				{
					// Reads explicit and inherited rules with identities translated to NTAccount.
					// Any failure, such as an identity that cannot be mapped, leaves rules null.
					rules = systemSecurity.GetAccessRules(true, true, typeof(NTAccount));
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch
				{
					_logger.Debug("file permissions aren't permitted. path", name);
				}

			}

			// Files pass a base one higher than folders. Since a file path has one more segment
			// than its folder path, a file gets the same depth as the folder that holds it.
			var result = new FileSystemEnvironmentScanUnit(validationResult)
			{
				UserId = userContext.ExportName,
				Id = name,
				Name = name,
				Owner = userContext.ExportName,
				Size = size,
				ParentId = parentId,
				Path = path,
				MimeType = isFolder ? string.Empty : ExtractMimeTypeFromPath(name),
				IsFolder = isFolder,
				PathDepth = ExtractPathDeep(path, isFolder ? userContext.FolderToScanPathDeep : userContext.FolderToScanPathDeep + 1)
			};


			// check if the administrator asked for various permission types
			if (Options.ReportOnFilePermissions
				&& _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None)
			{
				// Permissions are counted only when permission reporting is on and a sharing type
				// is set; Deny rules are skipped.
				if (rules != null && rules.Count > 0)
				{

					foreach (FileSystemAccessRule rule in rules)
					{
						if (rule.AccessControlType == AccessControlType.Deny)
						{
							continue;
						}

						// Each check requires every bit of that right, and one rule can raise
						// several counters. A FullControl rule contains every other right listed
						// here, so it raises all fourteen counters and adds 14 to the user's
						// permission total.
						FileSystemRights rightFlag = rule.FileSystemRights;
						lock (_permissionCountLock)
						{
							if ((rightFlag & FileSystemRights.FullControl) == FileSystemRights.FullControl)
							{
								result.FullControl++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.ReadData) == FileSystemRights.ReadData)
							{
								result.ListFolderReadData++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.WriteData) == FileSystemRights.WriteData)
							{
								result.CreateFilesWriteData++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.AppendData) == FileSystemRights.AppendData)
							{
								result.CreateFoldersAppendData++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.ReadExtendedAttributes) == FileSystemRights.ReadExtendedAttributes)
							{
								result.ReadExtendedAttributes++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.WriteExtendedAttributes) == FileSystemRights.WriteExtendedAttributes)
							{
								result.WriteExtendedAttributes++;
								userContext.TotalPermissionCount++;
							}

							if ((rightFlag & FileSystemRights.ExecuteFile) == FileSystemRights.ExecuteFile)
							{
								result.TraverseFolderExecuteFile++;
								userContext.TotalPermissionCount++;
							}

							if ((rightFlag & FileSystemRights.DeleteSubdirectoriesAndFiles) ==
								FileSystemRights.DeleteSubdirectoriesAndFiles)
							{
								result.DeleteSubdirectoriesAndFiles++;
								userContext.TotalPermissionCount++;
							}

							if ((rightFlag & FileSystemRights.ReadAttributes) == FileSystemRights.ReadAttributes)
							{
								result.ReadAttributes++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.WriteAttributes) == FileSystemRights.WriteAttributes)
							{
								result.WriteAttributes++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.Delete) == FileSystemRights.Delete)
							{
								result.Remove++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.ReadPermissions) == FileSystemRights.ReadPermissions)
							{
								result.ReadPermissions++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.ChangePermissions) == FileSystemRights.ChangePermissions)
							{
								result.ChangePermissions++;
								userContext.TotalPermissionCount++;
							}
							if ((rightFlag & FileSystemRights.TakeOwnership) == FileSystemRights.TakeOwnership)
							{
								result.TakeOwnership++;
								userContext.TotalPermissionCount++;
							}
						}
					}
				}
			}

			SaveUnitReport(result);
		}

		/// <summary>Gets the file's parent path from given user's root folder (OneDrive)</summary>
		/// <param name="name">The name.</param>
		/// <param name="path">The path.</param>
		/// <returns>Name of the file's parent folder.</returns>
		private string GetParentPath(string name, string path)
		{
			// An unknown user name gives an empty string instead of an exception.
			if (!_usersRootNamesDictioanry.ContainsKey(name))
			{
				_logger.Warn("Specific Name was not available on usersDictioanry value:", name);
				return string.Empty;
			}

			//Adding one char to get and remove separator at the beginning of sub folder's path
			var rootNameTrimmer = _usersRootNamesDictioanry[name];

			// The substring starts where the stored root name first appears in the path, and one
			// character earlier when that name ends with a backslash.
			var idx = rootNameTrimmer.EndsWith("\\") ? -1 : 0;

			return path.Substring(path.IndexOf(rootNameTrimmer) + idx);
		}

		/// <summary>
		/// Counts the segments left after trimming leading and trailing separators, minus the user
		/// folder depth. For example, "C:\Data\Docs\a.txt" with a depth of 2 splits into 4 parts
		/// and returns 2. A null, empty or separator-only path returns 0.
		/// </summary>
		protected override int ExtractPathDeep(string path,
			int userFolderPathDeep = 0,
			StringSplitOptions splitOptions = StringSplitOptions.None)
		{
			var portalDeepLevel = 0;
			if (!string.IsNullOrEmpty(path))
			{
				path = path
					.TrimStart(Path.DirectorySeparatorChar)
					.TrimEnd(Path.DirectorySeparatorChar);

				if (!string.IsNullOrEmpty(path))
				{
					portalDeepLevel = path.Split(Path.DirectorySeparatorChar).Length - userFolderPathDeep;
				}
			}

			return portalDeepLevel;
		}


		#endregion
	}
}
