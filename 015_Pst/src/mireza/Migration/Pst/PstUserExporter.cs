using Independentsoft.Pst;
using mireza.Migration.Core;
using NLog;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace mireza.Migration.Pst
{
    public class PstUserExporter
    {
        private readonly UserConfiguration _user;
        private readonly UserStatistics _statistics;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IImportMonitor _monitor;
        private static Dictionary<string, string> specialFolderNames;
        Configuration _configuration;


        #region Properties

        /// <summary>
        /// The special folder names resolved from the configured names are populated here
        /// </summary>
        public static Dictionary<string, string> SpecialFolderNames
        {
            get { return specialFolderNames; }
        }

        #endregion

        static PstUserExporter()
        {
            specialFolderNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Constructor that initializes the configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user">Configuration for the user being processed</param>
        /// <param name="statistics"></param>
        public PstUserExporter(Configuration configuration, UserConfiguration user, UserStatistics statistics, IImportMonitor monitor)
        {
            _configuration = configuration;
            _user = user;
            _statistics = statistics;
            _monitor = (IImportMonitor)monitor;
            InitializeFolderNames(_configuration.PstSpecialFolderNames);
        }


        #region Process top-level user specific functions

        /// <summary>
        /// Initialize the special folder names, using the names that may have been provided
        /// through the configuration.
        /// </summary>
        /// <param name="specialFolderNames"></param>
        void InitializeFolderNames(IList<string> specialFolderNames)
        {
            AddToFolderNameList("Inbox", PstSpecialFolderType.Inbox, specialFolderNames);
            AddToFolderNameList("Drafts", PstSpecialFolderType.Drafts, specialFolderNames);
            AddToFolderNameList("Sent Items", PstSpecialFolderType.Sent, specialFolderNames);
            AddToFolderNameList("Deleted Items", PstSpecialFolderType.Deleted, specialFolderNames);
            AddToFolderNameList("Junk E-mail", PstSpecialFolderType.Junk, specialFolderNames);
            AddToFolderNameList( "RSS Subscriptions", PstSpecialFolderType.Rss, specialFolderNames);

            AddToFolderNameList( "Calendar", PstSpecialFolderType.Calendar, specialFolderNames);
            AddToFolderNameList("Contacts", PstSpecialFolderType.Contacts, specialFolderNames);
            AddToFolderNameList("Tasks", PstSpecialFolderType.Tasks, specialFolderNames);
            AddToFolderNameList( "Notes", PstSpecialFolderType.Notes, specialFolderNames);
            
        }

        /// <summary>
        /// Process a PST
        /// </summary>
        /// <param name="filePath"></param>
        public void ProcessPst(string filePath)
        {
            _logger.Info(
               () => $"Either all or some of this PST {filePath} is getting imported.\nPlease validate the destination mailbox contents");

            this.ProcessMailItems(filePath);
            this.ProcessNotes(filePath);
            this.ProcessTasks(filePath);
            this.ProcessContacts(filePath);
            this.ProcessCalendar(filePath);
        }

        /// <summary>
        /// Import the email migration batch
        /// </summary>
        private void ProcessMailItems(string filePath)
        {
            var pstMailExporter = new PstMailExporter(_configuration, _user, _statistics, _monitor);
            pstMailExporter.ProcessPst(filePath);
            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(_statistics, Core.MessageType.Email, null);
            }
        }


        /// <summary>
        /// Import the notes migration batch
        /// </summary>
        /// <param name="filePath"></param>
        private void ProcessNotes(string filePath)
        {
            var pstNoteExporter = new NoteExporter(_configuration, _user, _statistics);
            pstNoteExporter.ProcessPstAsync(filePath, "Notes", "IPM.StickyNote", "IPM.Appointment");
            if (_monitor != null)
            {
                _monitor.ProcessNotes(_statistics);
            }
        }


        /// <summary>
        /// Import the tasks migration batch
        /// </summary>
        /// <param name="filePath"></param>
        private void ProcessTasks(string filePath)
        {
            var pstTaskExporter = new TaskExporter(_configuration, _user, _statistics);
            pstTaskExporter.ProcessPstAsync(filePath, "Tasks", "IPM.Task", "IPM.Appointment");
            if (_monitor != null)
            {
                _monitor.ProcessTasks(_statistics);
            }
        }


        /// <summary>
        /// Import the contacts migration batch
        /// </summary>
        /// <param name="filePath"></param>
        private void ProcessContacts(string filePath)
        {
            var pstContactExporter = new PstContactExporter(_configuration, _user, _statistics);
            pstContactExporter.ProcessPstAsync(filePath, "Contacts", "IPM.Contact", "IPM.Appointment");
            if (_monitor != null)
            {
                _monitor.ProcessContacts(_statistics, false);
            }
        }


        /// <summary>
        /// Import the calendar migration batch
        /// </summary>
        /// <param name="filePath"></param>
        private void ProcessCalendar(string filePath)
        {
            var pstCalendarExporter = new AppointmentExporter(_configuration, _user, _statistics);
            pstCalendarExporter.ProcessPstAsync(filePath, "Calendar", "IPM.Appointment", "IPM.Task");
            if (_monitor != null)
            {
                _monitor.ProcessCalendar(_statistics);
            }
        }

        #endregion
        #region Helper functions
        /// <summary>
        /// Resolve the name of a special folder and add it to the special folder name list under its display name.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="specialFolderNames"></param>
        /// <param name="folderType"></param>
        private static void AddToFolderNameList(string displayName, PstSpecialFolderType folderType, IList<string> specialFolderNames)
        {
            var folderName = PstMigrationHelper.GetSpecialFolderName(displayName, specialFolderNames, folderType);
            SpecialFolderNames[displayName] = folderName;
        }
        #endregion
    }
}
