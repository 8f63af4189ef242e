/*
 * Declares a disposable exporter that takes one mail message at a time, with its special-folder
 * type, folder name, message id and a UserStatistics object, and can save statistics.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public interface IImapItemExporter : IDisposable
    {
        bool ProcessMailMessage(IInternalMailMessage emailMessage, ImapSpecialFolderType specialFolder, String folderName, string messageId, UserStatistics statistics, int retryCount = 0);
        bool ItemHasBeenProcessed(String userId);
        bool Save(IUserStatistics statistics, bool allowModification = true, IDbAccess dbAccess = null);
        long OriginalSize { get; }
    }
}
