using System.Linq;
using mireza.Migration.Core;

namespace mireza.Migration.Zimbra
{
    public partial class ZimbraUserExporter
    {
        /// <summary>
        /// Reads the account's folder tree and exports, for each kind the user migrates, the
        /// folders that the folder rules allow: mail, then contacts, calendars and tasks.
        /// </summary>
        private void FoldersToProcess(UserStatistics statistics)
        {
            var parser = CreateRestConnection(statistics);

            if (_user.ProcessMail)
                ProcessMails(parser.GetMailFolders().Where(parser.IsMigrationAllowed).ToList(), statistics);
            if (_user.ProcessContacts)
                ProcessContacts(parser.GetContactFolders().Where(parser.IsMigrationAllowed).ToList(), statistics);
            if (_user.ProcessCalendar)
                ProcessCalendars(parser.GetCalendarFolders().Where(parser.IsMigrationAllowed).ToList(), statistics);
            if (_user.ProcessTasks)
                ProcessTasks(parser.GetTaskFolders().Where(parser.IsMigrationAllowed).ToList(), statistics);
        }
    }
}
