using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;

namespace mireza.Migration.SharePoint.O365Group
{
    public partial class TeamPrivateChatRehydrationMessageImporter
    {
        /// <summary>
        /// The exported chat now has its target chat: the entry's result is recorded as imported
        /// (with the target chat id) and, when asked, it goes in the migration history so a later
        /// run does not create the chat again.
        /// </summary>
        private void SaveNewPrivateChatRehydration(InternalPrivateChatRehydrationMessage rehydrationMessage, string chatId, bool saveHistory)
        {
            this.SaveRehydrationResult(rehydrationMessage, "Private chat created: " + chatId, chatId, saveHistory);
        }

        /// <summary>
        /// The exported chat is not created (no members, or too few): it is recorded as handled,
        /// with the reason, so it is not tried again.
        /// </summary>
        private void SaveSkippedPrivateChatRehydration(InternalPrivateChatRehydrationMessage rehydrationMessage, string reason, bool saveHistory)
        {
            this.SaveRehydrationResult(rehydrationMessage, string.IsNullOrEmpty(reason) ? "Private chat skipped" : reason, string.Empty, saveHistory);
        }

        private void SaveRehydrationResult(InternalPrivateChatRehydrationMessage rehydrationMessage, string details, string chatId, bool saveHistory)
        {
            ItemResult.SaveOtherImportResult(this.configurationResolver.Configuration, this.userStatistics, rehydrationMessage.Id, this.userId, details, null, 200);
            if (saveHistory)
            {
                DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(this.configurationResolver.Configuration, this.userId, rehydrationMessage.Id, chatId, MessageType.Other);
            }

            Logger.Trace("Rehydration {0} ({1}): {2}", rehydrationMessage.Id, rehydrationMessage.ChatName, details);
        }
    }
}
