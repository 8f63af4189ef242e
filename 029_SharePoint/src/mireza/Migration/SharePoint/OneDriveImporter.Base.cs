using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint
{
    public partial class OneDriveImporter
    {
        /// <summary>The migration configuration this importer was made with.</summary>
        protected Configuration Configuration => _configuration;

        /// <summary>The user (site) whose documents are imported.</summary>
        protected UserConfiguration User => _user;

        /// <summary>
        /// Orders a batch before upload: folders first, then by depth of their original location,
        /// so that every parent folder is created before what it contains. The order within one
        /// level stays as read.
        /// </summary>
        private static void PreProcessDocuments(List<InternalDocument> documents)
        {
            if (documents == null || documents.Count < 2)
            {
                return;
            }

            var ordered = documents
                .Select((document, index) => new { document, index })
                .OrderBy(x => x.document.IsFolder ? 0 : 1)
                .ThenBy(x => (x.document.OriginalLocation ?? string.Empty).Count(c => c == '/'))
                .ThenBy(x => x.index)
                .Select(x => x.document)
                .ToList();

            documents.Clear();
            documents.AddRange(ordered);
        }
    }
}
