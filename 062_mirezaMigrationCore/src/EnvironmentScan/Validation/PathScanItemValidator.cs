/*
 * Checks whether an item's destination path grows past 400 characters for the file-to-mailbox and
 * data transfer import types, and for folders looks for a root-level path case. Validate
 * normalises the root folder and path, trims the root off the path, prepends any configured
 * top-level folder, then builds PathToValidate from a scan-type label, the import user or
 * destination, the SharePoint library and the path. SetPathToMigration runs before Path and
 * PathToValidate are rebuilt for the current item, and both stay set on the instance after the
 * call.
 */
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
	public class PathScanItemValidator : AbstractScanItemValidator
	{
		private readonly Configuration _configuration;
		private readonly Regex _regex;

		/// <summary>
		/// The import types (ReportItemBase.ImportType, compared by name) whose destination path is
		/// checked.
		/// </summary>
		private static class MigrationType
		{
			public const string FileToMailbox = nameof(FileToMailbox);
			public const string DataTransfer = nameof(DataTransfer);
			public const string DataTransferAndRemove = nameof(DataTransferAndRemove);
			public const string DataTransferAndShare = nameof(DataTransferAndShare);
		}

		public PathScanItemValidator(Configuration configuration)
		{
			_configuration = configuration;
			_regex = new Regex("(^/share/|^~)");
		}

		public string Path { get; private set; }
		public string PathToValidate { get; private set; }

		public override System.Collections.Generic.List<LimitationData> Validate(ReportItemBase item)
		{
			// ImportType is compared ordinally and case-sensitively with the constant names;
			// ToString on a string returns it unchanged, so "DataTransferAndShare" sets
			// isDataTransfer.
			var isFileToMailbox = item.ImportType == MigrationType.FileToMailbox.ToString();
			var isDataTransfer = item.ImportType == MigrationType.DataTransfer.ToString() ||
				item.ImportType == MigrationType.DataTransferAndRemove.ToString() ||
				item.ImportType == MigrationType.DataTransferAndShare.ToString();

			// Non-SharePoint items keep an empty library, so PathToValidate holds only "/" between
			// the user part and the path.
			var sharepointLibrary = item as SharePointReportItem;
			var library = "";
			if (sharepointLibrary != null)
			{
				library = sharepointLibrary.Library;
			}

			// Other import types get an initialised, empty result.
			if (!(isFileToMailbox || isDataTransfer))
			{
				Init(item);
				return _result;
			}

			var importDomain = _configuration.ImportDomain;
			Init(item);

			SetPathToMigration(item);

			// Writes the trimmed root back onto the item, so later users of the item see it
			// without outer slashes; RootFolder must not be null here.
			item.RootFolder = item.RootFolder.Trim(new[] { '/', '\\' });
			this.Path = item.Path.Replace("\\", "/");

			var rootFolderIndexLengthToTrimUsingRootFolder = 0;
			if (!item.MigrateTopFolder)
			{
				// rootFolder and path could be ' '
				rootFolderIndexLengthToTrimUsingRootFolder = item.RootFolder.Length;
			}

			// Example: RootFolder "Share/Docs" and Path "/Share/Docs/Reports/a.txt" give index 1;
			// without MigrateTopFolder the cut is 11 and Path becomes "Reports/a.txt", with it the
			// cut is 1 and Path becomes "Share/Docs/Reports/a.txt". An empty root is found at 0
			// and leaves the path alone.
			var index = this.Path.IndexOf(item.RootFolder);
			// Trims only when the root is found and the cut point falls inside the path and after its
			// first character; a root found at position 0 with MigrateTopFolder set leaves the path as is.
			if (index > -1 && (index + rootFolderIndexLengthToTrimUsingRootFolder) < this.Path.Length && (index + rootFolderIndexLengthToTrimUsingRootFolder) > 0)
			{
				this.Path = this.Path.Substring(index + rootFolderIndexLengthToTrimUsingRootFolder).TrimStart('/');
			}

			// Apply the topmost level folder override
			if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
			{
				// Always pass in the full relative path, with no leading slash
				var userCustomized = _configuration.UserConfigurations.FirstOrDefault(o => o.ExportName == item.ExportUserName);

				// A user entry whose ExportName matches the item's export user takes its folder
				// from MessageLabelHelper; otherwise the global setting is used.
				var topLevelFolder = userCustomized != null
					? MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, userCustomized)
					: _configuration.SharePointTopLevelFolder;
				// Example: a top-level folder "/Migrated/" and Path "Reports/a.txt" give
				// "Migrated/Reports/a.txt".
				this.Path = $"{topLevelFolder.TrimStart('/').TrimEnd('/')}/{this.Path}";
			}

			var importScanType = string.Empty;
			var importUserNameToValidate = item.ImportUserName;
			if (isFileToMailbox)
			{
				importScanType = "MigrateUserName";
				if (!StringUtil.IsValidEmail(importUserNameToValidate))
				{
					// A name that StringUtil.IsValidEmail rejects gets the configured import
					// domain appended, so "jdoe" becomes "jdoe@" plus that domain.
					importUserNameToValidate = $"{importUserNameToValidate}@{importDomain}";
				}

				if (_regex.IsMatch(importUserNameToValidate))
				{
					// A leading "/share/" or "~" is replaced with "@", then leading spaces and
					// underscores and trailing spaces are trimmed.
					importUserNameToValidate = _regex.Replace(importUserNameToValidate, "@").TrimStart(new char[] { ' ', '_' }).TrimEnd(' ');
				}
			}

			if (isDataTransfer)
			{
				importScanType = "DestinationFolder";
				// The destination folder is used with its outer slashes removed.
				importUserNameToValidate = importUserNameToValidate.Trim(new[] { '/' });
			}

			// The ":20" and ":30" are format strings, which strings ignore, so the parts join
			// without padding; for example "DestinationFolder", "Team/Shared", no library and
			// "Reports/a.txt" give "DestinationFolderTeam/Shared/Reports/a.txt". The trim drops
			// the trailing slash left by an empty Path.
			this.PathToValidate = $"{importScanType:20}{importUserNameToValidate:30}{library}/{this.Path}".TrimEnd('/');

			// Strictly greater, so a length of exactly 400 passes.
			if (this.PathToValidate.Length > 400)
			{
				_result.Add(new LimitationData(LimitationState.Naming, $"File name is > 400 characters. Length: {this.PathToValidate.Length}, {this.PathToValidate}"));
			}

			return _result;
		}

		/// <summary>
		/// Looks only at folders, derives a name from the root and item paths, and warns when that
		/// name is "/".
		/// </summary>
		private void SetPathToMigration(ReportItemBase item)
		{
			if (!item.IsFolder ||
				item.ReportType == EnvironmentScanReportType.DataTransferAndRemove ||
				item.ReportType == EnvironmentScanReportType.DataTransferAndShare)
			{
				// Only check folders and no need for data transfer and remove
				return;
			}

			// The null-conditional keeps a null root or path as null rather than throwing here.
			var rootPath = item.RootFolder?.Replace('\\', '/').Trim(new[] { '/', '\\' });
			var itemPath = item.Path?.Replace('\\', '/').Trim(new[] { '/', '\\' });

			if (item.ReportType == EnvironmentScanReportType.Dropbox)
			{
				// Dropbox root and item paths that start with "Dropbox/" are shortened before they
				// are compared.
				if (!string.IsNullOrEmpty(rootPath) && rootPath.StartsWith("Dropbox/"))
				{
					rootPath = rootPath.Substring(9).TrimStart('/');
				}

				if (!string.IsNullOrEmpty(itemPath) && itemPath.StartsWith("Dropbox/"))
				{
					itemPath = itemPath.Substring(9).TrimStart('/');
				}
			}

			var name = string.Empty;
			if (string.IsNullOrWhiteSpace(rootPath))
			{
				// With no root, a path of exactly one segment gives that segment as the name; for
				// example "Reports" gives "Reports", while deeper paths leave the name empty.
				var itemPathParts = itemPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
				if (itemPathParts.Length == 1)
				{
					name = itemPathParts.First();
				}
			}
			else if (rootPath.Trim(new[] { '/', '\\' }).Length == itemPath.Trim(new[] { '/', '\\' }).Length)
			{
				// Root and path with the same trimmed length give the path's last segment; for
				// example both being "Share/Docs" gives "Docs".
				var itemPathParts = itemPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

				if (itemPathParts.Length > 0)
				{
					name = itemPathParts.Last();
				}
			}
			else if (item.ReportType == EnvironmentScanReportType.ExchangeOnlineFileServer)
			{
				// For ExchangeOnlineFileServer the name is the part of the path after the root, or
				// from the root on when MigrateTopFolder is set; for example root "Share/Docs" and
				// path "Share/Docs/Reports" give "Reports", and a path equal to the root gives "".
				var includeTop = 0;
				if (!item.MigrateTopFolder)
				{
					includeTop = rootPath.Length;
				}

				var index = itemPath.IndexOf(rootPath);
				if (index > -1 && (index + includeTop) <= itemPath.Length)
				{
					name = itemPath.Substring(index + includeTop).TrimStart('/');
				}

				var lastRootSegment = rootPath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
				// Returns with no limitation when both the name and the root's last segment are
				// "/".
				if (string.Compare(name, "/", StringComparison.InvariantCultureIgnoreCase) == 0 &&
					string.Compare(lastRootSegment.Trim(new[] { '/', '\\' }), "/", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					return;
				}
			}

			// Only a name of exactly "/" adds the root-level warning, which is wrapped with the
			// child warning because the item is a folder.
			if (string.Compare(name, "/", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				_result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects($"Current Path {this.PathToValidate} will result in root level files being scanned, and migrated to root folder of target user. This can be an intentional folder exclusion method, but is likly unintentional")));
			}
		}
	}
}
