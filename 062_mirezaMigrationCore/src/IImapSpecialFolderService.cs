/*
 * Declares a service that returns a map from special-folder types to strings.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public interface IImapSpecialFolderService
    {
        Dictionary<ImapSpecialFolderType, string> GetMappings();
    }
}
