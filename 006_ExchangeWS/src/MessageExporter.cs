/*
 * Turns one exported e-mail or chat item into the form the base exporter saves, for the user given
 * at construction. ExportEmail marks the message, optionally strips attachments, checks required
 * fields and post-processes it. On any error except MessageTooLargeException, it calls itself once
 * more. ExportChatMessage copies the chat message onto the user's import name and saves it, and
 * both methods rethrow failures.
 */
using System;
using mireza.Migration.Core;
using NLog;

internal sealed class MessageExporter : ItemExporterBase
{
    /// <summary>
    /// _userId is copied from ImportName once here, so a later change to that name is not seen by
    /// ExportChatMessage.
    /// </summary>
    public MessageExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
    }

    private static readonly Logger Logger = LogManager.GetLogger(@"ExchangeWSItemExporter");

    /// <summary>
    /// True only while the single retry inside ExportEmail runs; it stops a second recursive
    /// attempt.
    /// </summary>
    private bool _isRetryingEmail;

    public bool ExportEmail(InternalMailMessage emailMessage, UserStatistics statistics)
    {
        try
        {
            Logger.Debug(@"Begins process eMail Item: id=" + _messageId);

            _emailMessage = emailMessage;
            _emailMessage.IsRead = true;
            _emailMessage.IsInbox = true;

            
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }

                _emailMessage.DropAttachments();
            }

            // A false result ends the export with false and skips PostProcessMessage; the read,
            // inbox and attachment changes made above stay on the message.
            if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
            {
                return false;
            }

            PostProcessMessage(statistics, _user, false);
            return true;
        }
        catch (Exception e)
        {
            // A too-large message is rethrown at once, with no retry.
            if (e is MessageTooLargeException)
            {
                Logger.Warn(@"Error exporting mailMessage: " + _messageId + @" Error: " + e.Message);
                throw;
            }

            Logger.Warn(@"Error exporting mailMessage: " + _messageId + @" Error: " + e.Message + @" Dropping attachments to try again.");
            // The retry runs the same configuration again, so attachments are dropped only if
            // MigrateAttachments is off. An error that recurs on the retry is rethrown.
            if (_isRetryingEmail)
            {
                throw;
            }

            // The flag is cleared in finally so the next message, or the caller after a failed
            // retry, starts with retrying allowed again.
            _isRetryingEmail = true;
            try
            {
                return ExportEmail(emailMessage, statistics);
            }
            finally
            {
                _isRetryingEmail = false;
            }
        }
    }

    public bool ExportChatMessage(mireza.Migration.Core.InternalChatMessage chatMessage, mireza.Migration.Core.UserStatistics statistics)
    {
        try
        {
            var newChatMessage = new mireza.Migration.Core.InternalChatMessage(_configuration, _userId)
            {
                Id = chatMessage.Id,
                Body = chatMessage.Body,
                ChannelId = chatMessage.ChannelId,
                ConversationId = chatMessage.ConversationId,
                Created = chatMessage.Created,
                LastModified = chatMessage.LastModified,
                ReplyToId = chatMessage.ReplyToId,
                FromUserEmail = chatMessage.FromUserEmail,
                Attachments = chatMessage.Attachments,
                Reactions = chatMessage.Reactions,
                FromUserDisplayName = chatMessage.FromUserDisplayName,
                UserId = _userId
            };

            _chatMessage = newChatMessage;
            // Save runs before the debug line, so that line is written only after a successful
            // save.
            Save(statistics, true);

            Logger.Debug(@"Begins process Chat Item: id=" + chatMessage.Id);

            return true;
        }
        catch (Exception e)
        {
            Logger.Warn(e, @"Error exporting chatMessage: " + e.Message);
            throw;
        }
    }
}
