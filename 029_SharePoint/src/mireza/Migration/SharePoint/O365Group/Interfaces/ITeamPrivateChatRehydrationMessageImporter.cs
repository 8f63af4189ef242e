using System.Collections.Generic;

namespace mireza.Migration.SharePoint.O365Group.Interfaces
{
    /// <summary>
    /// Imports rehydration messages by export id; saveHistory is on by default.
    /// </summary>
    public interface ITeamPrivateChatRehydrationMessageImporter
    {
        /// <summary>
        /// Imports all exported rehydration calls into mailbox.
        /// </summary>
        void ImportRehydrationMessages(List<string> exportedIds, bool saveHistory = true);
    }
}
