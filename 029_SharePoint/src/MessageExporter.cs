/*
 * Prepares a single mail or chat message for import on behalf of one user and hands it to the base
 * exporter's post-processing or save step. Mail is marked read and in the inbox, loses its
 * attachments when configuration disables them, is checked for required fields and is retried once
 * on failure. Chat messages are copied into a fresh InternalChatMessage owned by the user's import
 * name.
 */
using System;
using mireza.Migration.Core;
using NLog;

internal sealed class MessageExporter : ItemExporterBase
{
  public MessageExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
  {
    _messageId = messageId;
    _messageType = messageType;
    _user = user;
    // The user's ImportName becomes the owner id given to each chat message built in
    // ExportChatMessage.
    _userId = _user.ImportName;
  }

  private static readonly Logger Logger = LogManager.GetLogger(nameof(MessageExporter));

  /// <summary>
  /// Set only while the single retry of ExportMailMessage runs, so a second failure inside it is
  /// rethrown rather than retried again.
  /// </summary>
  private bool _isRetrying;

  public bool ExportMailMessage(IInternalMailMessage message, UserStatistics stats)
  {
    try
    {
      Logger.Debug("MailExporter saving Message {0}", _messageId);

      _emailMessage = message;
      // The message passed in is changed in place, so the caller's instance is also marked read
      // and inbox.
      _emailMessage.IsRead = true;
      _emailMessage.IsInbox = true;

      if (!_configuration.MigrateAttachments)
      {
        // The label is added only when labelling is on and a label text is set, and only on this
        // path where attachments are dropped.
        if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
        {
          _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
        }
        _emailMessage.DropAttachments();
      }

      // Checks Only
      if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
      {
        // A failed field check returns false without an exception, so it never triggers the retry.
        return false;
      }

      // Success only / No Duplicate May Still Exist
      PostProcessMessage(stats, _user);
    }
    catch (Exception ex)
    {
      // Too-large messages are rethrown at once and never retried.
      if (ex is MessageTooLargeException)
      {
        Logger.Warn("Message {0} Exceeds Maximum Upload Size. Message: {1}", _messageId, ex.Message);
        throw;
      }

      Logger.Warn("Issue when Migrating Message {0}. Retrying without Attachments. Message: {1}", _messageId, ex.Message);
      // Retries the whole export on the same message once; an error that recurs is rethrown.
      if (_isRetrying)
      {
        throw;
      }

      _isRetrying = true;
      try
      {
        return ExportMailMessage(message, stats);
      }
      finally
      {
        // The flag is cleared whether the retry returns or throws, so the next message again gets
        // one retry.
        _isRetrying = false;
      }
    }

    return true;
  }

  public bool ExportChatMessage(InternalChatMessage message, UserStatistics stats)
  {
    try
    {
      // A new message is built rather than reusing the given one; it is owned by the exporting
      // user's import name while the original sender fields are kept.
      var importMessage = new InternalChatMessage(_configuration, _userId)
      {
        Body = message.Body,
        CreatedDateTime = message.CreatedDateTime, // as UTC
        LastModified = message.LastModified,

        // reply handling
        ReplyToId = message.ReplyToId,

        FromUserEmail = message.FromUserEmail
      };

      importMessage.Id = message.Id;
      importMessage.ChannelId = message.ChannelId;
      importMessage.ConversationId = message.ConversationId;
      importMessage.Attachments = message.Attachments;
      importMessage.Reactions = message.Reactions;
      importMessage.FromUserDisplayName = message.FromUserDisplayName;
      importMessage.UserId = _userId;
      importMessage.Subject = message.Subject;
      importMessage.HostedContents = message.HostedContents;

      _chatMessage = importMessage;

      // Success only / No Duplicate May Still Exist
      Save(stats, true);

      Logger.Debug("MailExporter saving ChatMessage {0}", message.Id);
    }
    catch (Exception ex)
    {
      Logger.Warn(ex, "Issue when Migrating ChatMessage. Message: {0}", ex.Message);
      // Errors are logged and rethrown unchanged; unlike mail, chat messages get no retry.
      throw;
    }

    return true;
  }
}
