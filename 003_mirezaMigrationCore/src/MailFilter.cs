/*
 * Decides whether a mail stays in the migration by date range, and whether a mail counts as a
 * channel chat message. Each exclusion is logged as a warning.
 */
namespace mireza.Migration.Core
{
    using mireza.Common;
    using NLog;
    using System;
    using System.Linq;

    public static class MailFilter
    {
        private static readonly Logger logger = LogManager.GetLogger("*");

        /// <summary>
        /// Both bounds are inclusive. With a range from 2020-01-01 to 2020-12-31, a mail dated
        /// exactly 2020-12-31 00:00 passes, while one dated 2020-12-31 00:01 is excluded.
        /// </summary>
        public static bool CheckMailDateIsInRange(Configuration configuration, string id, string subject, DateTime date)
        {
            if (date < configuration.EmailFromDate || date > configuration.EmailToDate)
            {
                logger.Warn("Mail message ID:{0} subject:{1} date:{2} excluded by email date range", id, subject, date);
                return false;
            }
            else
            {
                logger.Trace("Mail message ID:{0} subject:{1} date:{2} within date range from: {3} to: {4}", id, subject, date, configuration.EmailFromDate, configuration.EmailToDate);
                return true;
            }
        }

        /// <summary>
        /// Uses the message's InternalDate as the date to test.
        /// </summary>
        public static bool CheckMailDateIsInRange(Configuration configuration, InternalMailMessage mail)
        {
            return CheckMailDateIsInRange(configuration, mail.Id, mail.Subject, mail.InternalDate);
        }

        /// <summary>
        /// Uses the same inclusive comparison against the chat range on InternalDate, although the
        /// warning logs EmailDate.
        /// </summary>
        public static bool CheckChatMailDateIsInRange(Configuration configuration, UserType exportType, InternalMailMessage mail)
        {
            if (mail.InternalDate < configuration.ChatMessagesFromDate || mail.InternalDate > configuration.ChatMessagesToDate)
            {
                logger.Warn("Mail message ID:{0} subject:{1} date:{2} excluded by chat message date range", mail.Id, mail.Subject, mail.EmailDate);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true for MicrosoftTeam exports whose channel export setting is Email or
        /// EmailDocument, and false otherwise. The mail's own content plays no part in the result.
        /// </summary>
        public static bool IsChatMail(Configuration configuration, UserType exportType, InternalMailMessage mail)
        {
            if (exportType == UserType.MicrosoftTeam)
            {
                if (configuration.ExportChannelMessageType == ExportChatMessage.EmailDocument || configuration.ExportChannelMessageType == ExportChatMessage.Email)
                {
                    logger.Trace("Mail message ID:{0} subject:{1} is from a channel",mail.Id,mail.Subject);
                    return true;
                }
            }
            return false;
        }
    }    

}
