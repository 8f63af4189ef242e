/*
 * Collects up to ten of a private chat's mail messages and persists them. AddMessageEntry fills a
 * dictionary keyed by message Id until PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT is reached; after
 * that it swaps out the oldest entry only for a message later than every one held. Save writes
 * each held message that has a body as a separate InternalPrivateChatRehydrationMessageEntry,
 * oldest first. It records the ids that saved in MessageIDs, and only then saves this object
 * through InternalBase.
 */
using mireza.Common;

using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

namespace mireza.Migration.Core.InternalObjects
{
    public class InternalPrivateChatRehydrationMessage : InternalBase
    {
        /// <summary>
        /// Capacity of the message dictionary; AddMessageEntry never lets it grow past this count.
        /// </summary>
        public const int PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT = 10;
        private string m_chatName = string.Empty;
        private Enums.TeamsPrivateChatType m_chatType = Enums.TeamsPrivateChatType.Unknown;
        /// <summary>
        /// Starts at epoch, not null, even though the type allows null.
        /// </summary>
        private DateTimeOffset? m_chatCreationDate = DateTimeUtility.EpochTime;
        private string m_emailFolderName;
        private List<string> m_conversationMemberEmails = new List<string>();
        /// <summary>
        /// Filled by Save with the ids of entries that saved; starts empty.
        /// </summary>
        private List<string> m_messageIDs = new List<string>(); 
        /// <summary>
        /// Has no property, so only GetMessageEntries and AddMessageEntry reach it; Save writes its
        /// contents out as separate entry records.
        /// </summary>
        private Dictionary<string, IInternalMailMessage> m_messageEntries = new Dictionary<string, IInternalMailMessage>();


        public InternalPrivateChatRehydrationMessage(Configuration configuration, string userId) : base(configuration, userId)
        {
        }
        public InternalPrivateChatRehydrationMessage()
        {
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public string ChatName
        {
            get => this.m_chatName;
            set => this.m_chatName = value;
        }

        public Enums.TeamsPrivateChatType ChatType
        {
            get => this.m_chatType;
            set => this.m_chatType = value;
        }

        public DateTimeOffset? ChatCreationDate
        {
            get => this.m_chatCreationDate;
            set => this.m_chatCreationDate = value;
        }

        //Name of the folder that stores the emails from one private chat, which was transfered in email format by the migration process.
        public string EmailFolderName
        {
            get => this.m_emailFolderName;
            set => this.m_emailFolderName = value;
        }

        public List<string> ConversationMemberEmails
        {
            get => this.m_conversationMemberEmails;
            set => this.m_conversationMemberEmails = value;
        }

        public List<string> MessageIDs
        {
            get => this.m_messageIDs;
            set => this.m_messageIDs = value;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so additions made through it are not limited by
        /// the cap in AddMessageEntry.
        /// </summary>
        public Dictionary<string, IInternalMailMessage> GetMessageEntries()
        {
            return this.m_messageEntries;
        }

        public void AddMessageEntry(IInternalMailMessage internalMessage)
        {
            // A null message is ignored without logging.
            if (internalMessage == null)
            {
                return;
            }

            // Dictionary.Add throws ArgumentException if this Id is already held, in either branch
            // below.
            string key = internalMessage.Id;
            // Below capacity the message is kept whatever its date.
            if (this.m_messageEntries.Count < PRIVATE_CHAT_REHYDRATION_MESSAGES_COUNT)
            {
                logger.Trace("Message id {0}", key);
                this.m_messageEntries.Add(key, internalMessage);
                return;
            }

            // Find if current message feed is later then any existing message feeds
            var existingFeedsByDate = this.m_messageEntries.OrderByDescending(o => o.Value.EmailDate).ToList();
            // Compares against the newest held date, so a message that is not strictly later is
            // dropped; a null on either side makes the comparison false.
            if (existingFeedsByDate.First().Value?.EmailDate < internalMessage.EmailDate)
            {
                // Removing the earlier message feed (additional one not included in the 10 most recent message feeds)
                this.m_messageEntries.Remove(existingFeedsByDate.Last().Key);

                // Adding the current message feed in place of the earlier one
                this.m_messageEntries.Add(key, internalMessage);
            }
        }

        public override bool Save()
        {
            try
            {
                // Ascending EmailDate order writes entries oldest first, so MessageIDs lists them
                // in time order.
                var orderedMessages = this.m_messageEntries.OrderBy(o => o.Value.EmailDate).ToList();
                foreach (var message in orderedMessages)
                {
                    IInternalMailMessage iMessage = message.Value;
                    // Messages with a null or empty body are neither saved nor added to
                    // MessageIDs.
                    if (!string.IsNullOrEmpty(iMessage.Body))
                    {
                        // Each entry reuses the message Id as its own Id and shares this object's
                        // configuration and user id.
                        var privateChatRehydrationMessageInstance = new InternalPrivateChatRehydrationMessageEntry(this._configuration, this.UserId)
                        {
                            Id = iMessage.Id,
                            Body = iMessage.Body,
                            EmailFrom = iMessage.From,
                            MessageCreationDate = iMessage.EmailDate
                        };

                        // An entry whose Save returns false is left out of MessageIDs without
                        // stopping the loop.
                        if (privateChatRehydrationMessageInstance.Save()) this.MessageIDs.Add(iMessage.Id);
                    }
                }

                // Runs after the loop, so MessageIDs already holds the saved ids when this object
                // is saved.
                return base.Save();
            }
            catch (Exception ex)
            {
                // Any exception, from an entry save or the base save, is logged at Trace level and
                // reported as false; entries saved before it are not undone here.
                logger.Trace(ex, "Save error.");
                return false;
            }
        }
    }
}
