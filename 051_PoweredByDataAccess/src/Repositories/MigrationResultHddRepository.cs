/*
 * Keeps migration results as zip files on disk, one folder per archive id, from the storage
 * location manager, each file named by its timestamp in DatePattern. Insert writes the file for a
 * given time, and Get opens the newest by the date parsed from the names. Delete clears
 * attributes, grants a group full control over the whole tree and then removes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
	public class MigrationResultHddRepository : IMigrationResultRepository
	{
		/// <summary>
		/// Seconds are the finest unit, so two inserts in the same second name the same file and
		/// the later replaces the earlier; day-first order also means name order is not time order.
		/// </summary>
		private const string DatePattern = "dd-MM-yyyy-HH-mm-ss";
		/// <summary>
		/// 128 KiB read buffer for the stream returned by Get.
		/// </summary>
		private const int BufferSize = 128 * 1024;
		private readonly IStorageLocationManager _locationManager;

		public MigrationResultHddRepository(IStorageLocationManager locationManager)
		{
			if (locationManager == null)
				throw new ArgumentNullException("locationManager");
			this._locationManager = locationManager;
		}

		public int Insert(int archiveId, DateTime dateTime, Stream results)
		{
			// The folder is created here so File.Create below has a directory to write into.
			var archiveFolder = this._locationManager.GetArchivesFolder(archiveId, createDir: true);
			var filename = $"{dateTime.ToString(DatePattern)}.zip";
			var filePath = Path.Combine(archiveFolder, filename);

			if (SafeFileUtils.Exists(filePath))
			{
				SafeFileUtils.RemoveFileSafe(filePath);
			}

			using (var fileStream = File.Create(filePath))
			{
				// A seekable stream is rewound so the whole content is written even if it was read
				// before; a non-seekable one is copied from its current position.
				if (results.CanSeek)
				{
					results.Seek(0, SeekOrigin.Begin);
				}
				results.CopyTo(fileStream);
			}

			// No new id is produced; the given archive id is returned.
			return archiveId;
		}

		public MigrationResultEntry Get(int archiveId)
		{
			// createDir is false so a lookup of an unknown id does not leave an empty folder
			// behind.
			var archiveFolder = this._locationManager.GetArchivesFolder(archiveId, createDir: false);

			string path;
			string filename;
			try
			{
				// Takes the newest file by the date parsed from its name; an empty or missing
				// folder ends up as FileNotFoundException.
				path = Directory.GetFiles(archiveFolder)
					.OrderBy(f => DateTime.ParseExact(Path.GetFileNameWithoutExtension(f), DatePattern, CultureInfo.InvariantCulture))
					.Last();
			}
			catch (Exception ex)
			{
				throw new FileNotFoundException($"archiveId {archiveId} does not exist.", ex);
			}
			// The name is parsed again to fill Date.
			filename = Path.GetFileNameWithoutExtension(path);

			return new MigrationResultEntry
			{
				ArchiveId = archiveId,
				Id = archiveId,
				Date = DateTime.ParseExact(filename, DatePattern, CultureInfo.InvariantCulture),
				Results = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: BufferSize, options: FileOptions.SequentialScan | FileOptions.Asynchronous)
			};
		}

		public void Delete(int archiveId)
		{
			var archiveFolder = _locationManager.GetArchivesFolder(archiveId, createDir: false);
			var archiveDirectory = new DirectoryInfo(archiveFolder);

			// A missing folder is not an error; nothing happens.
			if (archiveDirectory.Exists)
			{
				// Read-only attributes would make the recursive delete fail, so they are cleared
				// first.
				SetAttributesNormal(archiveDirectory);
				// Permissions are adjusted before deleting so the delete is not refused by the
				// folder's access rules.
				AdjustDirectoryPermissions(archiveDirectory, @"BUILTIN\IIS_IUSRS", reccursive: true);

				try
				{
					archiveDirectory.Delete(recursive: true);
				}
				catch (Exception e)
				{
					throw new Exception($"Error deleting contents of archive folder ({archiveId}) at {archiveFolder}", e);
				}
			}
		}
		public static void AdjustDirectoryPermissions(DirectoryInfo directory, string accountName, bool reccursive = false)
		{
			// With no inheritance flags the rule covers only this directory, which is why files
			// and subdirectories are handled one by one below.
			var rule = new FileSystemAccessRule(accountName, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
			var dSecurity = new DirectorySecurity(directory.FullName, AccessControlSections.Access);
			bool modified;

			// Set replaces any existing allow rules for the account with this full-control rule.
			if (!dSecurity.ModifyAccessRule(AccessControlModification.Set, rule, out modified))
			{
				throw new Exception("Unable to adjust directory permissions on path " + directory.FullName);
			}
			// The change takes effect only when written back here.
			directory.SetAccessControl(dSecurity);

			if (reccursive)
			{
				directory.GetFiles().ToList().ForEach(f => AdjustFilePermissions(f, accountName));
				directory.GetDirectories().ToList().ForEach(d => AdjustDirectoryPermissions(d, accountName, reccursive: true));
			}
		}

		public static void AdjustFilePermissions(FileInfo file, string accountName)
		{
			var rule = new FileSystemAccessRule(accountName, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
			var fileSecurity = new FileSecurity(file.FullName, AccessControlSections.Access);
			bool modified;

			if (!fileSecurity.ModifyAccessRule(AccessControlModification.Set, rule, out modified))
			{
				throw new Exception("Unable to adjust file permissions on path " + file.FullName);
			}
			file.SetAccessControl(fileSecurity);
		}

		private void SetAttributesNormal(DirectoryInfo dir)
		{
			// The directory itself is reset before its subdirectories and files.
			dir.Attributes = FileAttributes.Normal;
			foreach (var subDir in dir.GetDirectories())
			{
				this.SetAttributesNormal(subDir);
			}
			foreach (FileInfo file in dir.GetFiles())
			{
				File.SetAttributes(file.FullName, FileAttributes.Normal);
			}
		}
	}
}
