/*
 * Exports one migrated message, fixed at construction by id, type and user, with the user's import
 * name becoming the user id. ExportMessage applies the attachment setting and checks required
 * fields against the import domain. It then calls PostProcessMessage with the statistics and user.
 * Any exception triggers a recursive retry. Dispose does nothing.
 */
using mireza.Common;
using mireza.Common.Extensions;
using NLog;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Instanced disconnected item exporter
    /// </summary>
    internal sealed class FileItemExporter : ItemExporterBase, IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger("DataCuration");

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <param name="messageId"></param>
        /// <param name="messageType"></param>
        public FileItemExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
        {
            _messageId = messageId;
            _messageType = messageType;

            _user = user;
            _userId = _user.ImportName;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Handle exporting the message after migration
        /// </summary>
        /// <param name="m"></param>
        /// <param name="status"></param>
        /// <param name="runCount"></param>
        public bool ExportMessage(InternalMailMessage m, UserStatistics status, int runCount)
        {
            try
            {
                logger.Debug("CAN BE CALLED MULTIPLE TIMES - ExportMessage internal message and attachments to ..." + _messageId);
                _emailMessage = m;
                _emailMessage.IsRead = m.IsRead;

                // When attachments are not migrated, the message may first get the configured
                // label, but only if labeling is enabled and the label is non-empty.
                if (!_configuration.MigrateAttachments)
                {
                    if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                        _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                    _emailMessage.DropAttachments();
                }

                // A failed check returns false and skips post-processing; it is not treated as an
                // error and is never retried.
                if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
                {
                    return false;
                }

                // post process file
                PostProcessMessage(status, _user, false);
                return true;
            }
            catch (Exception exc)
            {
                // Starting at runCount 1, failures on attempts 1 and 2 recurse and a failure on
                // attempt 3 rethrows, so there are three tries at most. MessageTooLargeException
                // is rethrown immediately.
                if (exc is MessageTooLargeException || runCount > 2)
                {
                    logger.Warn("Error exporting a message '" + _messageId + "' of " + exc.Message + ", dropping the message...");
                    throw;
                }
                else
                {
                    logger.Warn($"Error exporting a message '{_messageId}' of {exc.Message} on attempt {runCount}, retrying message...");
                    return ExportMessage(m, status, runCount + 1);
                }
            }
        }
    }

}
