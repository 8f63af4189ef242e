using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Independentsoft.Pst;

namespace mireza.Migration.PSTCommon
{
    /// <summary>
    /// Opens the PST archives of one source (several paths separated by ';') for the
    /// test-connection service, with the special-folder names and the folders left out of the
    /// listing.
    /// </summary>
    public class PSTFactory
    {
        private readonly string[] _archivePaths;
        private readonly List<string> _specialFolderNames;
        private readonly List<string> _excludedFolders;

        public PSTFactory(string archivePath, List<string> specialFolderNames, List<string> excludedFolders)
        {
            _archivePaths = (archivePath ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            _specialFolderNames = specialFolderNames ?? new List<string>();
            _excludedFolders = excludedFolders ?? new List<string>();
        }

        /// <summary>
        /// Opens every archive and returns the names of the folders under each mailbox root,
        /// without the excluded ones and with the special folders first; throws when no archive is
        /// given or one cannot be opened.
        /// </summary>
        public List<string> TestConnection(Encoding encoding)
        {
            if (_archivePaths.Length == 0) throw new ArgumentException("No PST archive path given");

            var folders = new List<string>();
            foreach (var path in _archivePaths)
            {
                if (!File.Exists(path)) throw new FileNotFoundException("PST archive not found", path);
                using (var pst = new PstFile(path, encoding))
                {
                    folders.AddRange(pst.MailboxRoot.GetFolders(false)
                        .Select(f => f.DisplayName)
                        .Where(n => !_excludedFolders.Contains(n, StringComparer.OrdinalIgnoreCase)));
                }
            }
            return folders.OrderBy(n => _specialFolderNames.Contains(n, StringComparer.OrdinalIgnoreCase) ? 0 : 1).ToList();
        }
    }
}
