/*
 * Supplies special-folder names taken from configuration, mapping inbox, sent items, drafts and
 * deleted items to the first four configured names by position.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;

internal sealed class ConfigSpecialFolderService : IImapSpecialFolderService
{
    private readonly Configuration _configuration;

    public ConfigSpecialFolderService(Configuration configuration)
    {
        this._configuration = configuration ?? 
                             throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Builds a fresh dictionary on each call; the configured names must hold at least four entries
    /// in this order, and no Junk entry is produced.
    /// </summary>
    public Dictionary<ImapSpecialFolderType, string> GetMappings() => new Dictionary<ImapSpecialFolderType, string>
    {
        {ImapSpecialFolderType.Inbox, _configuration.ImapSpecialFolderNames[0]},
        {ImapSpecialFolderType.SentItems, _configuration.ImapSpecialFolderNames[1]},
        {ImapSpecialFolderType.Drafts, _configuration.ImapSpecialFolderNames[2]},
        {ImapSpecialFolderType.Deleted, _configuration.ImapSpecialFolderNames[3]}
    };
}
