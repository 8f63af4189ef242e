/*
 * Contract for testing an IMAP configuration and for turning a folder list into a readable stream.
 */
using System.Collections.Generic;
using System.IO;
using mireza.Migration.Core;

namespace PoweredBy.MigrationInterface
{
    public interface IImapService
    {
        bool TestImapConnection(Configuration config);

        Stream GenerateImapFolderStream(List<string> folderList);
    }
}
