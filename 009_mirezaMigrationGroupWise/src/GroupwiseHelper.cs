using mireza.Migration.Core;

namespace mireza.Migration.GroupWise
{
    using Interop.GroupwareTypeLibrary;
    using NLog;

    public class GroupwiseHelper
    {
        /// <summary>
        /// Check if the mailbox message can be exported.
        /// Outgoing messages in the mailbox are skipped unless the migration folders option is set to All.
        /// </summary>
        /// <param name="configuration">The configuration instance.</param>
        /// <param name="folder">The folder instance.</param>
        /// <param name="message">The message instance.</param>
        /// <param name="logger">The NLog logger instance.</param>
        /// <returns>true if the message can be exported; otherwise; false if the messages need to be excluded.</returns>
        internal static bool CanProcessMailMessage(Configuration configuration, Folder6 folder, Message2 message, ILogger logger)
        {
            if (configuration.MigrationFolders != MigrationFolders.All
                && folder.ObjType == FolderTypeConstants.FOLDER_TYPE_MAILBOX
                && message.BoxType == MessageBoxTypeConstants.MESSAGE_BOX_TYPE_SENT)
            {
                // Logged at debug level because the item is still expected to be returned by
                // mailbox queries.
                logger.Debug("Skipping outgoing message in mailbox with ID: "
                                        + GroupWiseItemExporter.GetMessageID(message) + ". Migration Folders option is not set to 'All' but mailbox queries can include these items by default.");
                return false;
            }

            return true;
        }
    }
}
