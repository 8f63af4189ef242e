using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace mireza.Migration.GroupWise
{
    public class GroupwiseHelper
    {
        /// <summary>
        /// Returns false only for outgoing (sent) items in the mailbox folder, and only when the
        /// folder option is not All. Every other message is processed.
        /// </summary>
        internal static bool CanProcessMailMessage(Configuration configuration, Interop.GroupwareTypeLibrary.Folder6 folder, Interop.GroupwareTypeLibrary.Message2 message, ILogger logger)
        {
            if (
                configuration.MigrationFolders != MigrationFolders.All &&
                folder.ObjType == FolderTypeConstants.MAILBOX_FOLDER &&
                message.BoxType == MessageBoxTypeConstants.GWBOX_SENT
                )
            {
                logger.Debug("Skipping outgoing message in mailbox with ID: " + GroupWiseItemExporter.GetMessageID(message) + ". Migration Folders option is not set to 'All' but mailbox queries can include these items by default.");
                return false;
            }

            return true;
        }
    }
}
