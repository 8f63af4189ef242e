/*
 * Handles documents that show up under more than one parent by looking up each one's earlier
 * SharePoint import record for one list and user. Documents with a record get their name and path
 * rewritten from the recorded path. Documents without a record are passed through unchanged and
 * placed after the mapped ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;

namespace mireza.Migration.SharePoint
{
	public class SharePointMultipleParentDuplicateItemResolver : MultipleParentDuplicateItemResolver
	{
		private readonly Guid _listId;
		private readonly string _userId;

		/// <summary>
		/// Both the list id and the user id must be non-empty, and both are used in every lookup.
		/// </summary>
		public SharePointMultipleParentDuplicateItemResolver(Dictionary<string, InternalDocument> foldermap, Configuration configuration, Guid listId, string userId) : base(foldermap, configuration)
		{
			ThrowIf.Argument.IsEmpty(listId, nameof(listId));
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));

			this._foldermap = foldermap;
			_configuration = configuration;
			_listId = listId;
			_userId = userId;
		}

		[SuppressMessage(@"Design", @"DF0008", Justification = @"No possibility of tainted string here")]
		public override List<PathInternalDocument> MapDestinationToSourceIfExists(List<PathInternalDocument> duplicatePathsDocuments)
		{
			// A null list throws; an empty list returns an empty result.
			ThrowIf.Argument.IsNull(duplicatePathsDocuments, nameof(duplicatePathsDocuments));

			var remainingDuplicates = new List<PathInternalDocument>();

			var unmapped = new List<PathInternalDocument>();
			InternalSharePointItemImport import = null;
			foreach (PathInternalDocument duplicate in duplicatePathsDocuments)
			{
				// Looks up the import record by the document's original location within this list
				// and user. A hit whose record is missing or has a null path is treated as an
				// error and throws.
				if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(_configuration, _userId, duplicate.Document.OriginalLocation, _listId, out import))
				{
					if (import?.Path == null)
					{
						throw new SharePointImporterException(@"OriginalLocation and Id not found in InternalSharePointItemImports: " + duplicate.Document.Id);
					}

					// Empty entries are removed, so leading, trailing and doubled slashes are
					// ignored. A path made only of slashes leaves no segments and throws below.
					var items = import.Path.Split(new[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);

					if (!CollectionChecks.HasElements(items))
					{
						throw new SharePointImporterException(@"OriginalLocation and Id exists but with empty path");
					}
					// The last segment becomes both the title and the file name, replacing
					// whatever the duplicate had before.
					var originalFileName = items.Last();
					duplicate.Document.Title = originalFileName;
					duplicate.Document.FileName = originalFileName;

					// The first segment is skipped and the file name appears once, e.g.
					// "lib/f/x.txt" gives "/f/x.txt"; for a single segment "x.txt" the
					// result is "/x.txt".
					duplicate.Path = string.Join(@"/", items.Skip(1).Take(items.Length - 2)) + @"/" + originalFileName;
					duplicate.Path = duplicate.Path.EnsureStartsWithSlash();
					// A new wrapper is added, but it shares the same Document object, which has
					// already been changed.
					remainingDuplicates.Add(new PathInternalDocument(duplicate.Path, duplicate.Document));
				}
				else
				{
					unmapped.Add(new PathInternalDocument(duplicate.Path, duplicate.Document));
				}
			}

			//Re-examine unmapped documents
			remainingDuplicates.AddRange(unmapped);

			return remainingDuplicates;
		}


	}
}
