/*
 * Turns one fetched IMAP message into the form the base exporter stores, then hands it on through
 * PostProcessMessage. ProcessMailMessage stamps ids on the message, derives the read and
 * special-folder flags, maps custom folder names, optionally drops attachments, strips transport
 * headers, checks required fields and retries itself on failures. The explicit IImapItemExporter
 * members only forward to ItemExporterBase.
 */
#region Using

using System;
using Chilkat;
using mireza.Common;
using mireza.Common.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using NLog;
using Polly;

#endregion

namespace mireza.Migration.Imap
{
    /// <summary>
    ///     Implements IImapItemExporter interface to export IMAP mail messages.
    /// </summary>
    internal sealed class ImapItemExporter : ItemExporterBase, IImapItemExporter
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The highest currentRetry that still earns another attempt; with 2, a message is tried at
        /// most four times (currentRetry 0 to 3).
        /// </summary>
        private const int MaximumRetryCount = 2;

        #endregion

        #region Constructors

        /// <summary>
        /// _userId is taken from the user's ImportName and is written into every message this
        /// instance processes.
        /// </summary>
        public ImapItemExporter(Configuration config, UserConfiguration user, string messageId,
            MessageType messageType) : base(config)
        {
            _messageId = messageId;
            _messageType = messageType;
            _user = user;
            _userId = _user.ImportName;
        }

        #endregion

        #region Methods

        #region IDisposable Members

        public void Dispose()
        {
            base.Dispose();
        }

        #endregion

        /// <summary>
        /// Returns true after PostProcessMessage, false when required fields are missing, and
        /// otherwise throws; the message object is changed in place.
        /// </summary>
        public bool ProcessMailMessage(IInternalMailMessage message, ImapSpecialFolderType specialFolderType,
            string folderName, string migId, UserStatistics stats, int currentRetry = 0)
        {
            var returnValue = false;

            try
            {
                Logger.Debug(ImportResource.ImapItemExporterProcessMbox, _messageId);
                _emailMessage = message;
                _emailMessage.Id = _messageId;
                _emailMessage.UserId = _userId;

                // Only a null MessageId is replaced by migId, and only when ImapAutoMessageIds is
                // on; an empty one is kept.
                if (_emailMessage.MessageId == null && _configuration.ImapAutoMessageIds) _emailMessage.MessageId = migId;

                // X-IMAPbase must be read here, before it is stripped below; IsRead changes only
                // when the header exists, matching the seen constant without regard to case.
                var strIsRead = _emailMessage.GetHeaderField(KnownHeaderFields.ImapXImapbase);
                if (strIsRead != null) _emailMessage.IsRead = strIsRead.Equals(KnownHeaderFields.ImapXImapbaseSeen, StringComparison.InvariantCultureIgnoreCase);

                _emailMessage.IsDraft = specialFolderType == ImapSpecialFolderType.Drafts;
                _emailMessage.IsInbox = specialFolderType == ImapSpecialFolderType.Inbox;
                _emailMessage.IsSent = specialFolderType == ImapSpecialFolderType.SentItems;
                _emailMessage.IsTrash = specialFolderType == ImapSpecialFolderType.Deleted;

                if (specialFolderType == ImapSpecialFolderType.None)
                {
                    // Remove prefix of folder name before setting it.
                    if (!string.IsNullOrEmpty(_configuration.ImapRemovePrefix) && folderName.StartsWith(_configuration.ImapRemovePrefix))
                    {
                        Logger.Debug(ImportResource.ImapItemExporterProcessMbox, _configuration.ImapRemovePrefix, folderName);
                        folderName = folderName.Substring(_configuration.ImapRemovePrefix.Length);
                    }

                    if (_configuration.ImapReplacementStrings != null && _configuration.ImapReplacementStrings.Count > 0)
                        foreach (var pair in _configuration.ImapReplacementStrings)
                        {
                            Logger.Debug(ImportResource.ImapItemExporterProcessMbox, pair.Name, pair.Value);
                            folderName = folderName.Replace(pair.Name, pair.Value);
                        }

                    Logger.Debug(ImportResource.EmailImporterFolder, folderName);
                    _emailMessage.FolderName = folderName;
                }

                if (!_configuration.MigrateAttachments)
                {
                    // The label is added before attachments are dropped, and only when labeling is
                    // on and the label is not empty.
                    if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel)) _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                    _emailMessage.DropAttachments();
                }

                _emailMessage.RemoveHeaderField(KnownHeaderFields.ContentType);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.ContentTransferEncoding);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.ImapXImapbase);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.ContentDisposition);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.XLmsXmimeOlk);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.XUidl);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.XOriginalArrivalTime);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.XStatus);
                _emailMessage.RemoveHeaderField(KnownHeaderFields.ContentEncoding);

                // Missing required fields end the attempt with false, without statistics and
                // without a retry.
                if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false)) return false;

                PostProcessMessage(stats, _user,false);

                // Item exporter completed without throwing an exception.
                returnValue = true;
            }
            catch (Exception exception) when (IsNonRetryableException(exception, currentRetry, MaximumRetryCount))
            {
                Logger.Warn(exception, ImportResource.ImapItemExporterCouldNotExportMessageWithMessageId, _messageId,
                    exception.Message);
                throw;
            }
            catch (Exception exception)
            {
                // Trace: a failure at currentRetry 0, 1 or 2 recurses with the next count, and the
                // retry's result becomes this call's result. At 3, or for
                // MessageTooLargeException, the exception is rethrown.
                if (exception is MessageTooLargeException || currentRetry > MaximumRetryCount)
                {
                    Logger.Warn(ImportResource.ImapItemExporterCouldNotExportMessageWithMessageId, _messageId, exception.Message);
                    throw;
                }

                Logger.Warn(ImportResource.ItemExporterBaseRetryingToExportMessageAfterError, _messageId, exception.Message);
                returnValue = ProcessMailMessage(message, specialFolderType, folderName, migId, stats, currentRetry + 1);
            }
            return returnValue;
        }

        /// <summary>
        /// Explicit interface members reach the base implementations only through
        /// IImapItemExporter.
        /// </summary>
        bool IImapItemExporter.ItemHasBeenProcessed(string messageId)
        {
            return base.ItemHasBeenProcessed(messageId);
        }

        bool IImapItemExporter.Save(IUserStatistics stats, bool schemasAvailable, IDbAccess dbAccess)
        {
            return base.Save(stats, schemasAvailable, dbAccess);
        }

        #endregion

        #region Properties

        long IImapItemExporter.OriginalSize => base.OriginalSize;

        #endregion
    }
}
