/*
 * Decides whether a mail or chat message falls inside the configured date window, and whether a
 * message counts as chat. In failed-items-only mode with forcing turned on, the range checks
 * always pass. Otherwise CheckMessageDateIsInRange picks the message's best date and sends it to
 * the chat or the mail range check. Each check compares against its own pair of configured from
 * and to dates.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;
using NLog;
using System;

namespace mireza.Migration.Core
{
    public static class MailFilter
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MailFilter));

        public static bool CheckMailDateIsInRange(Configuration configuration, string id, string subject, DateTime date)
        {
            if (IsFailedItemsOnlyMode(configuration))
            {
                return true;
            }

            // Both bounds are inclusive. A date equal to EmailFromDate or EmailToDate is kept, and
            // a date one tick outside either one is skipped with a warning.
            if (date < configuration.EmailFromDate || date > configuration.EmailToDate)
            {
                logger.Warn("Skipping message {0} {1} due to email date {2}", id, subject, date);
                return false;
            }

            logger.Trace("[MailFilter] Message {0} {1} {2} is in range {3} - {4}",
                    id, subject, date, configuration.EmailFromDate, configuration.EmailToDate);
            return true;
        }

        public static bool CheckMessageDateIsInRange(Configuration configuration, IInternalMailMessage message)
        {
            if (IsFailedItemsOnlyMode(configuration))
            {
                return true;
            }

            if (message.IsChat)
            {
                // An InternalDate equal to the epoch is treated as unset, so EmailDate is used in
                // its place. The same choice is made for plain mail below.
                return CheckChatDateIsInRange(configuration, message.Id, message.Subject,
                    message.InternalDate == DateTimeUtility.EpochTime ? message.EmailDate : message.InternalDate);
            }

            return CheckMailDateIsInRange(configuration, message.Id, message.Subject,
                message.InternalDate == DateTimeUtility.EpochTime ? message.EmailDate : message.InternalDate);
        }

        public static bool CheckChatDateIsInRange(Configuration configuration, string id, string subject, DateTime date)
        {
            if (IsFailedItemsOnlyMode(configuration))
            {
                return true;
            }

            // Uses the chat window instead of the email window, with inclusive bounds in the same
            // way.
            if (date < configuration.ChatMessagesFromDate || date > configuration.ChatMessagesToDate)
            {
                logger.Warn("Skipping message {0} {1} due to email date {2}", id, subject, date);
                return false;
            }

            logger.Trace("[MailFilter] Message {0} {1} {2} is in range {3} - {4}",
                   id, subject, date, configuration.ChatMessagesFromDate, configuration.ChatMessagesToDate);
            return true;
        }

        public static bool IsChatMail(Configuration configuration, UserType exportType, IInternalMailMessage mail)
        {
            // Every message in a Microsoft Team export counts as chat when channel messages are
            // exported as email or email document and Teams direct migration is off. In any other
            // case, only messages flagged IsChat count as chat.
            if ((exportType == UserType.MicrosoftTeam && (configuration.ExportChannelMessageType == ExportChatMessage.EmailDocument || configuration.ExportChannelMessageType == ExportChatMessage.Email) && !configuration.TeamsDirectMigration)
                || mail.IsChat)
            {
                logger.Trace("Message {0} {1} is chat message", mail.Id, mail.Subject);
                return true;
            }
            return false;
        }

        private static bool IsFailedItemsOnlyMode(Configuration configuration)
        {
            // Both the failed-items-only migration type and ForceFailedItemsIfAny must be set.
            // Either one alone still applies the date filters.
            return configuration.MigrationType == MigrationType.RunFailedItemsOnly && configuration.ForceFailedItemsIfAny;
        }
    }
}
