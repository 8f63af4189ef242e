/*
 * Keeps one user's migration counters, timings, status text and state in memory, and mirrors
 * changes into a database record through the IDbAccess the constructors create. Each per-type
 * success or failure setter stores the assigned value. When updates are on, it then sends two
 * increments of one, for its own column and for the matching total, and raises the in-memory total
 * by one. Text, time, result and name setters save a single field instead, while UpdateStatus
 * saves Status and State together. The _update flag gates the database writes made by setters, and
 * Load clears it while a record is read back.
 */
using Newtonsoft.Json;
using NLog;
using NLog.Fluent;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Statistics for individual user items exported in a migration
    /// </summary>
    public class UserStatistics : IUserStatistics, IComparable<UserStatistics>, IComparable
    {
        /// <summary>
        /// One logger shared by all instances; UpdateStatus traces status text through it and
        /// SetMigrationStatus logs the chosen outcome at Info level.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("UserStatistics");

        /// <summary>
        /// date time format for our data
        /// </summary>
        public const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";
        private Guid _instanceId = Guid.NewGuid();
        /// <summary>
        /// Per-type counters start at zero on a fresh instance and are summed by HasImportErrors
        /// and HasExportErrors; only their setters change them.
        /// </summary>
        private int _emailExportSuccess;
        private int _emailExportFailure;
        private int _appointmentExportSuccess;
        private int _appointmentExportFailure;
        private int _contactExportSuccess;
        private int _contactExportFailure;
        private int _groupExportSuccess;
        private int _groupExportFailure;
        private int _groupMemberExportSuccess;
        private int _groupMemberExportFailure;
        private int _taskExportSuccess;
        private int _taskExportFailure;
        private int _folderExportFailure;
        private int _folderImportFailure;
        private int _otherExportSuccess;
        private int _otherExportFailure;
        private int _documentExportSuccess;
        private int _documentExportFailure;
        private int _chatMessageExportSuccess;
        private int _chatMessageExportFailure;
        private int _noteExportSuccess;
        private int _noteExportFailure;
        private int _emailImportSuccess;
        private int _emailImportFailure;
        private int _appointmentImportSuccess;
        private int _appointmentImportFailure;
        private int _contactImportSuccess;
        private int _contactImportFailure;
        private int _groupImportSuccess;
        private int _groupImportFailure;
        private int _groupMemberImportSuccess;
        private int _groupMemberImportFailure;
        private int _taskImportSuccess;
        private int _taskImportFailure;
        private int _noteImportFailure;
        private int _noteImportSuccess;
        private int _otherImportSuccess;
        private int _otherImportFailure;
        private int _documentImportSuccess;
        private int _documentImportFailure;
        private int _chatMessageImportSuccess;
        private int _chatMessageImportFailure;
        private int _siteMetadataImportSuccess;
        private int _siteMetadataImportFailure;
        private int _siteMetadataExportSuccess;
        private int _siteMetadataExportFailure;
        /// <summary>
        /// These running totals are not sums of the fields above: the per-type setters raise them
        /// by one per assignment, and their own setters assign them directly with no database
        /// write.
        /// </summary>
        private int _totalImportSuccess;
        private int _totalImportFailure;
        private int _totalExportSuccess;
        private int _totalExportFailure;
        /// <summary>
        /// The ImportWarning and ExportWarning properties read and write these same fields, so each
        /// property pair always returns equal values.
        /// </summary>
        private int _totalImportWarnings;
        private int _totalExportWarnings;
        /// <summary>
        /// Left null by the parameterless constructor and by the two-argument constructor when
        /// createDbAccessors is false; the three-argument constructor sets it in every case.
        /// </summary>
        private Configuration _configuration;
        /// <summary>
        /// our database accessor
        /// </summary>
        protected IDbAccess _dbAccess;
        /// <summary>
        /// Final outcome saved through the ResultStatus setter; it holds the enum's default value
        /// until assigned or loaded.
        /// </summary>
        private ResultStatus _resultStatus;
        /// <summary>
        /// returns export start time
        /// </summary>
        private string _exportStartTime = string.Empty;
        /// <summary>
        /// export end time 
        /// </summary>
        private string _exportEndTime = string.Empty;
        /// <summary>
        /// duration for exports
        /// </summary>
        private string _exportDuration = string.Empty;
        /// <summary>
        /// import start time
        /// </summary>
        private string _importStartTime = string.Empty;
        /// <summary>
        /// import endtime of the import
        /// </summary>
        private string _importEndTime = string.Empty;
        /// <summary>
        /// duration of imports
        /// </summary>
        private string _importDuration = string.Empty;
        /// <summary>
        /// the name of the export server that processed this user
        /// </summary>
        private string _slaveId = string.Empty;
        /// <summary>
        /// current status for this user
        /// </summary>
        private string _status = string.Empty;
        /// <summary>
        /// should we update the database
        /// </summary>
        private bool _update = true;
        /// <summary>
        /// Changed through the State setter, which raises StateChanged only when the value differs;
        /// UpdateStatus goes through that setter too.
        /// </summary>
        private MigrationState _state;
        /// <summary>
        /// occurs when statistics change
        /// </summary>
        public event StateChange StateChanged
        {
            // Handlers are combined into the private delegate below: adding the same handler twice
            // makes it run twice per change, and each removal takes off one copy.
            add
            {
                _stateChanged += value;
            }
            remove
            {
                _stateChanged -= value;
            }
        }
        /// <summary>
        /// Backing delegate for StateChanged, null until a handler is added; OnStateChanged checks
        /// for null before invoking it.
        /// </summary>
        private StateChange _stateChanged;
        /// <summary>
        /// addd this size to imported
        /// </summary>
        private long _sizeImported;
        /// <summary>
        /// the name we sent to storage to store data
        /// </summary>
        private string _userExportName = string.Empty;

        /// <summary>
        /// size of imports
        /// </summary>
        public long SizeImported
        {
            get
            {
                return _sizeImported;
            }
            // Plain assignment with no database write; IncrementSizeImported is the member that
            // both raises this value and stores the increment.
            set
            {
                _sizeImported = value;
            }
        }
        private string _userId;

        /// <summary>
        /// initializes class WITHOUT initializing db access
        /// </summary>
        /// <remarks>primarilly for use in deserializing from json - makes DB neutral</remarks>
        public UserStatistics()
        {
            // With _update off and _dbAccess null, nothing is saved. _update also stops the
            // per-type setters from raising the in-memory totals, so a populated instance keeps
            // the totals it was given.
            _update = false;
        }

        /// <summary>
        /// creates a new statistics for a user
        /// </summary>
        public UserStatistics(string userId, Configuration configuration, bool forceSqlServer)
        {
            _configuration = configuration;
            // The accessor must exist before Load, which reads through it; the caller's
            // forceSqlServer goes where the other constructor passes the negated SlaveSide
            // setting.
            _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, forceSqlServer);
            // Load assigns UserId, reads the stored record into this object and leaves _update on,
            // so later setter calls write back.
            Load(userId);
        }

        /// <summary>
        /// instantiates statistic object to track migration
        /// </summary>
        /// <param name="configuration"></param>
        public UserStatistics(Configuration configuration, bool createDbAccessors= true)
        {
            // With createDbAccessors false, _dbAccess stays null: setters still change memory and,
            // with _update on, the totals, but StoreIncrement and UpdateItem send nothing.
            if (createDbAccessors)
            {
                _configuration = configuration;
                // The last argument is true unless the configuration is marked as slave side.
                _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, !configuration.SlaveSide);
            }
        }

        /// <summary>
        /// instantiates statistic object to track migration
        /// </summary>
        /// <param name="configuration"></param>
        public UserStatistics(Configuration configuration, bool update, bool createDbAccessors = true) : this(configuration, createDbAccessors)
        {
            // Assigned here as well because the chained constructor sets it only when
            // createDbAccessors is true.
            _configuration = configuration;
            // Runs after the chained constructor, so passing update false switches off setter
            // writes even when a database accessor was created.
            _update = update;
        }
        /// <summary>
        /// The total setters assign the field without any database call; total increments are sent
        /// by the per-type setters.
        /// </summary>
        public int TotalImportSuccess
        {
            get
            {
                return _totalImportSuccess;
            }
            set
            {
                _totalImportSuccess = value;
            }
        }

        public int TotalImportFailure
        {
            get
            {
                return _totalImportFailure;
            }
            set
            {
                _totalImportFailure = value;
            }
        }
        public int TotalExportSuccess
        {
            get
            {
                return _totalExportSuccess;
            }
            set
            {
                _totalExportSuccess = value;
            }
        }

        public int TotalExportFailure
        {
            get
            {
                return _totalExportFailure;
            }
            set
            {
                _totalExportFailure = value;
            }
        }

        public int TotalImportWarnings
        {
            get
            {
                return _totalImportWarnings;
            }
            set
            {
                _totalImportWarnings = value;
            }
        }
        public int TotalExportWarnings
        {
            get
            {
                return _totalExportWarnings;
            }
            set
            {
                _totalExportWarnings = value;
            }
        }

        /// <summary>
        /// jsut update status but keep state
        /// </summary>
        /// <param name="value"></param>
        /// <remarks>meant for when just updating status message and not status</remarks>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Ampersands become the word "and" before storing, so "Mail & files" is kept and
                // saved as "Mail and files"; null or empty values pass through unchanged.
                _status = EscapeReservedStatusCharacters(value);

                // With _update off, the escaped text is still kept in memory but not saved.
                if (_update)
                {
                    UpdateItem(nameof(Status), _status);
                }
                
            }
        }



        public int ImportWarning
        {
            get
            {
                return _totalImportWarnings;
            }
            set
            {
                // Unlike the per-type setters, the assignment sits inside the check, so with
                // _update off the value is dropped and the getter keeps returning the old total.
                if (_update)
                {
                    // The increment goes to the ImportWarning column, not a total column, and is
                    // one whatever value is assigned; the field is written after the increment is
                    // sent.
                    StoreIncrement(nameof(ImportWarning));
                    _totalImportWarnings = value;
                }
                
            }
        }

        public int ExportWarning
        {
            get
            {
                return _totalExportWarnings;
            }
            set
            {
                if (_update)
                {
                    // Same pattern as ImportWarning: the ExportWarning column is raised by one,
                    // then the shared export warning total is replaced by the assigned value.
                    StoreIncrement(nameof(ExportWarning));
                    _totalExportWarnings = value;
                }
                
            }
        }

        public int EmailExportSuccess
        {
            get
            {
                return _emailExportSuccess;
            }
            set
            {
                // The field takes the assigned value as given, and the increments that follow are
                // one step each. Example: with 4 emails and a total of 10, EmailExportSuccess++
                // sets 5, sends +1 for EmailExportSuccess and +1 for TotalExportSuccess, and
                // raises the in-memory total to 11. Assigning 7 instead still sends +1 and gives
                // 11, so stored counts match memory only when each assignment raises the field by
                // one.
                _emailExportSuccess = value;
                if (_update)
                {
                    // Two separate increment calls are made, one for the type's column and one for
                    // the total column.
                    StoreIncrement(nameof(EmailExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    // Raised only inside the _update check, so an instance from the parameterless
                    // constructor keeps the total it was given.
                    _totalExportSuccess++;
                }


            }
        }

        public int FolderExportFailure
        {
            get
            {
                return _folderExportFailure;
            }
            set
            {
                // Folder export has a failure counter but no success counter in this class; its
                // failures count toward TotalExportFailure like any other export failure.
                _folderExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(FolderExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }
            }
        }
        public int FolderImportFailure
        {
            get
            {
                return _folderImportFailure;
            }
            // A folder import failure is added to the import failure total, both in memory and in
            // the database.
            set
            {
                _folderImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(FolderImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }
            }
        }

        public int EmailExportFailure
        {
            get
            {
                return _emailExportFailure;
            }
            set
            {
                _emailExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(EmailExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int AppointmentExportSuccess
        {
            get
            {
                return _appointmentExportSuccess;
            }
            set
            {
                _appointmentExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(AppointmentExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }

        public int AppointmentExportFailure
        {
            get
            {
                return _appointmentExportFailure;
            }
            set
            {
                _appointmentExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(AppointmentExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }

        public int OtherExportSuccess
        {
            get
            {
                return _otherExportSuccess;
            }
            set
            {
                _otherExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(OtherExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int OtherExportFailure
        {
            get
            {
                return _otherExportFailure;
            }
            set
            {
                _otherExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(OtherExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }


        public int SiteMetadataExportSuccess
        {
            get
            {
                return _siteMetadataExportSuccess;
            }
            set
            {
                // Site metadata export successes feed TotalExportSuccess, so HasItemResults sees
                // them through the total.
                _siteMetadataExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(SiteMetadataExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }

            }
        }

        public int SiteMetadataExportFailure
        {
            get
            {
                return _siteMetadataExportFailure;
            }
            set
            {
                _siteMetadataExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(SiteMetadataExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }
            }
        }

        public int DocumentExportSuccess
        {
            get
            {
                return _documentExportSuccess;
            }
            set
            {
                _documentExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(DocumentExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int DocumentExportFailure
        {
            get
            {
                return _documentExportFailure;
            }
            set
            {
                _documentExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(DocumentExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }

        public int ChatMessageExportSuccess
        {
            get
            {
                return _chatMessageExportSuccess;
            }
            set
            {
                _chatMessageExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(ChatMessageExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }

        public int ChatMessageExportFailure
        {
            get
            {
                return _chatMessageExportFailure;
            }
            set
            {
                _chatMessageExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(ChatMessageExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int ContactExportSuccess
        {
            get
            {
                return _contactExportSuccess;
            }
            set
            {
                _contactExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(ContactExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int ContactExportFailure
        {
            get
            {
                return _contactExportFailure;
            }
            set
            {
                _contactExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(ContactExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int EmailImportSuccess
        {
            get
            {
                return _emailImportSuccess;
            }
            set
            {
                // Import setters mirror the export ones, pairing each type's column with
                // TotalImportSuccess or TotalImportFailure, both stored and in memory.
                _emailImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(EmailImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int EmailImportFailure
        {
            get
            {
                return _emailImportFailure;
            }
            set
            {
                _emailImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(EmailImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int AppointmentImportSuccess
        {
            get
            {
                return _appointmentImportSuccess;
            }
            set
            {
                _appointmentImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(AppointmentImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int AppointmentImportFailure
        {
            get
            {
                return _appointmentImportFailure;
            }
            set
            {
                _appointmentImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(AppointmentImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int TaskExportSuccess
        {
            get
            {
                return _taskExportSuccess;
            }
            set
            {
                _taskExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(TaskExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }

        public int TaskExportFailure
        {
            get
            {
                return _taskExportFailure;
            }
            set
            {
                _taskExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(TaskExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int TaskImportSuccess
        {
            get
            {
                return _taskImportSuccess;
            }
            set
            {
                _taskImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(TaskImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int TaskImportFailure
        {
            get
            {
                return _taskImportFailure;
            }
            set
            {
                _taskImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(TaskImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int NoteExportSuccess
        {
            get
            {
                return _noteExportSuccess;
            }
            set
            {
                _noteExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(NoteExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int NoteExportFailure
        {
            get
            {
                return _noteExportFailure;
            }
            set
            {
                _noteExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(NoteExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int NoteImportSuccess
        {
            get
            {
                return _noteImportSuccess;
            }
            set
            {
                _noteImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(NoteImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }
        public int NoteImportFailure
        {
            get
            {
                return _noteImportFailure;
            }
            set
            {
                _noteImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(NoteImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int OtherImportSuccess
        {
            get
            {
                return _otherImportSuccess;
            }
            set
            {
                _otherImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(OtherImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        

        public int OtherImportFailure
        {
            get
            {
                return _otherImportFailure;
            }
            set
            {
                _otherImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(OtherImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int DocumentImportSuccess
        {
            get
            {
                return _documentImportSuccess;
            }
            set
            {
                _documentImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(DocumentImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int DocumentImportFailure
        {
            get
            {
                return _documentImportFailure;
            }
            set
            {
                _documentImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(DocumentImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int ChatMessageImportSuccess
        {
            get
            {
                return _chatMessageImportSuccess;
            }
            set
            {
                _chatMessageImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(ChatMessageImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int ChatMessageImportFailure
        {
            get
            {
                return _chatMessageImportFailure;
            }
            set
            {
                _chatMessageImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(ChatMessageImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int ContactImportSuccess
        {
            get
            {
                return _contactImportSuccess;
            }
            set
            {
                _contactImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(ContactImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int ContactImportFailure
        {
            get
            {
                return _contactImportFailure;
            }
            set
            {
                _contactImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(ContactImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }

        public int GroupExportSuccess
        {
            get
            {
                return _groupExportSuccess;
            }
            set
            {
                _groupExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int GroupExportFailure
        {
            get
            {
                return _groupExportFailure;
            }
            set
            {
                _groupExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int GroupImportSuccess
        {
            get
            {
                return _groupImportSuccess;
            }
            set
            {
                _groupImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }

        public int GroupImportFailure
        {
            get
            {
                return _groupImportFailure;
            }
            set
            {
                _groupImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }
        public int GroupMemberExportSuccess
        {
            get
            {
                return _groupMemberExportSuccess;
            }
            set
            {
                _groupMemberExportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupMemberExportSuccess));
                    StoreIncrement(nameof(TotalExportSuccess));
                    _totalExportSuccess++;
                }
            }
        }
        public int GroupMemberExportFailure
        {
            get
            {
                return _groupMemberExportFailure;
            }
            set
            {
                _groupMemberExportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupMemberExportFailure));
                    StoreIncrement(nameof(TotalExportFailure));
                    _totalExportFailure++;
                }

            }
        }
        public int GroupMemberImportSuccess
        {
            get
            {
                return _groupMemberImportSuccess;
            }
            set
            {
                _groupMemberImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupMemberImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }
            }
        }
        public int GroupMemberImportFailure
        {
            get
            {
                return _groupMemberImportFailure;
            }
            set
            {
                _groupMemberImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(GroupMemberImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }

            }
        }

        public int SiteMetadataImportSuccess
        {
            get
            {
                return _siteMetadataImportSuccess;
            }
            set
            {
                _siteMetadataImportSuccess = value;
                if (_update)
                {
                    StoreIncrement(nameof(SiteMetadataImportSuccess));
                    StoreIncrement(nameof(TotalImportSuccess));
                    _totalImportSuccess++;
                }

            }
        }
        public int SiteMetadataImportFailure
        {
            get
            {
                return _siteMetadataImportFailure;
            }
            set
            {
                _siteMetadataImportFailure = value;
                if (_update)
                {
                    StoreIncrement(nameof(SiteMetadataImportFailure));
                    StoreIncrement(nameof(TotalImportFailure));
                    _totalImportFailure++;
                }
            }
        }

        public void IncrementSizeImported(long amount)
        {
            // Unlike the counter setters, this is not gated by _update. Memory grows by amount,
            // and the database by the same amount whenever an accessor exists; for example, 1000
            // bytes imported twice gives 2000 in memory and two stored increments of 1000.
            SizeImported += amount;
            StoreIncrement(nameof(SizeImported), amount);
        }
        public string ExportStartTime
        {
            get
            {
                return _exportStartTime;
            }
            set
            {
                _exportStartTime = value;

                // A null assignment is kept in memory but not saved, so the stored start time
                // keeps its previous value; an empty string is saved.
                if (_exportStartTime != null && _update)
                {
                    UpdateItem(nameof(ExportStartTime), _exportStartTime);
                }

            }

        }
        public string ExportEndTime {
            get
            {
                return _exportEndTime;
            }
            set {
                _exportEndTime = value;

                // Same null rule as ExportStartTime; the duration and import time setters below
                // follow it too.
                if (_exportEndTime != null && _update)
                {
                    UpdateItem(nameof(ExportEndTime), _exportEndTime);
                }

            }
        }
        public string ExportDuration {
            get
            {
                return _exportDuration;
            }
            set
            {
                // Durations are strings like the times and are saved as given; nothing here
                // computes them from the start and end values.
                _exportDuration = value;
                if (_exportDuration != null && _update)
                {
                    UpdateItem(nameof(ExportDuration), _exportDuration);
                }
            }
        }
        public string ImportStartTime {
            get
            {
                return _importStartTime;
            }
            set
            {
                _importStartTime = value;
                if (_importStartTime != null && _update)
                {
                    UpdateItem(nameof(ImportStartTime), _importStartTime);
                }

            }
        }
        public string ImportEndTime {
            get
            {
                return _importEndTime;
            }
            set
            {
                _importEndTime = value;

                if (_importEndTime != null && _update)
                {
                    UpdateItem(nameof(ImportEndTime), _importEndTime);
                }

            }
        }
        public string ImportDuration {
            get
            {
                return _importDuration;
            }
            set
            {
                _importDuration = value;
                if (_importDuration != null && _update)
                {
                    UpdateItem(nameof(ImportDuration), _importDuration);
                }
            }
        }

        public ResultStatus ResultStatus
        {
            get
            {
                return _resultStatus;
            }
            set
            {
                _resultStatus = value;
                // Saved on every assignment while _update is on, even when the value is unchanged,
                // because no comparison is made.
                if (_update)
                {
                    UpdateItem(nameof(ResultStatus), _resultStatus);
                }
            }
        }

        /// <summary>
        /// current state of this user's export
        /// </summary>
        [AllowNull(true)]
        public MigrationState State
        {
            get
            {
                return _state;
            }
            set {
                // Assigning the current state again does nothing and raises no event, so repeated
                // UpdateStatus calls with the same state do not re-notify handlers.
                if (_state != value)
                {
                    _state = value;
                    // Handlers run after the field changes, so they read the new State; when
                    // called from UpdateStatus, the new status text is already in place but not
                    // yet saved.
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// UTC time of the last status save (UpdateStatus); the secondary's statistics synchroniser
        /// sends it on every pass, changed or not, as the worker's sign of life. Not a column of the
        /// statistics table: a worker started on a table made before it would fail every save.
        /// </summary>
        [NotPersistable]
        public DateTime LastPingUtc { get; set; }

        /// <summary>
        /// Whether the user's migration counter was already raised for this run; a fresh instance has
        /// not, which the secondary writes with the item it starts.
        /// </summary>
        [NotPersistable]
        public bool IsCounterUpdated { get; set; }

        /// <summary>
        /// the id of the processor who did the work
        /// </summary>
        [AllowNull(true)]
        public string SlaveId
        {
            get
            {
                return _slaveId;
            }
            set
            {
                _slaveId = value;
                // Null or empty ids are held in memory without a save, so the stored value cannot
                // be blanked through this setter.
                if (_update && !string.IsNullOrEmpty(_slaveId))
                {
                    UpdateItem(nameof(SlaveId), _slaveId);
                }
            }
        }

        /// <summary>
        /// whether the user's items were migrated in parallel (several workers for one user); the
        /// portal shows it beside the user's statistics
        /// </summary>
        public bool MigrateItemsInParallel
        {
            get
            {
                return _migrateItemsInParallel;
            }
            set
            {
                _migrateItemsInParallel = value;
                // Saved on every assignment while _update is on, including false.
                if (_update)
                {
                    UpdateItem(nameof(MigrateItemsInParallel), _migrateItemsInParallel);
                }
            }
        }

        private bool _migrateItemsInParallel;

        /// <summary>
        /// the name we'll use when uploading exported source user data in cloud storage
        /// </summary>
        [AllowNull(true)]
        public string UserExportName
        {
            get
            {
                return _userExportName;
            }
            set {
                _userExportName = value;
                // As with SlaveId, a null or empty name is kept in memory but not written.
                if (_update && !string.IsNullOrEmpty(_userExportName))
                {
                    UpdateItem(nameof(UserExportName), _userExportName);
                }
            }
        }

        /// <summary>
        /// source user id
        /// </summary>
        [PrimaryKey(true, true, false)]
        public virtual string UserId
        {
            get
            {
                return _userId;
            }
            set {
                // No database write here; UserId is the key that Delete passes to the accessor,
                // and CompareTo orders instances by it.
                _userId = value;
            }
        }

        /// <summary>
        /// fills this statistic with the specified user
        /// </summary>
        /// <param name="userId"></param>
        public void Load(string userId)
        {
            // UserId is assigned before loading and stays set even if the load throws.
            UserId = userId;
            // Setter calls made while the record is read into this object must not send increments
            // or saves back; with _update off, the per-type setters also leave the totals alone.
            _update = false;
            try
            {
                _dbAccess.Load(this, userId);
            }
            finally
            {
                // Restored in finally, so a failed load still leaves writes enabled; this turns
                // updates on even for an instance built with update false.
                _update = true;
            }
        }


        /// <summary>
        /// deletes this user's record
        /// </summary>
        public void Delete()
        {
            // Without a UserId there is no key to delete by, so nothing is done.
            if (UserId != null)
            {
                _dbAccess.Delete(UserId);
            }
        }

        /// <summary>
        /// stores a field increment amount to ensure serilailzed access
        /// </summary>
        /// <param name="field"></param>
        /// <param name="amount"></param>
        public void StoreIncrement(string field, long amount = 1)
        {
            // With no accessor (parameterless constructor, or createDbAccessors false) the
            // increment is dropped, and the caller's in-memory change stands.
            if (_dbAccess != null)
            {
                // The accessor receives only the column name and the amount, not this object's
                // current count, so the stored number is changed by the delta.
                _dbAccess.Increment(this, new Dictionary<string, long>
                {
                    { field, amount }
                });
            }
        }

        /// <summary>
        /// updates "our" instance in the database
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        public void UpdateItem(string field, object value)
        {
            // Same null guard as StoreIncrement; the value is passed as object, so strings, enums
            // and booleans all share this one path.
            if (_dbAccess != null)
            {
                _dbAccess.SaveSingleObject(this, field, value);
            }

        }

        /// <summary>
        /// updates export status and migration state at once
        /// </summary>
        /// <param name="message"></param>
        /// <param name="state"></param>
        public void UpdateStatus(string message, MigrationState state = MigrationState.InProgress)
        {
            // Writes the backing field directly rather than through the Status setter, which would
            // save Status on its own; here Status and State go out together below.
            _status = EscapeReservedStatusCharacters(message);

            // Trace-level log of the escaped text, made whether or not an accessor exists.
            _logger.Trace(_status);

            // call the setter 
            State = state;

            // Unlike the setters, this save ignores _update, so it also runs for instances built
            // with update false, as long as an accessor exists.
            if (_dbAccess != null)
            {
                // Stamped just before the save and only when a save happens; an instance without
                // an accessor keeps the default DateTime.
                LastPingUtc = DateTime.UtcNow;
                // Both fields go in one call; the State written equals the state argument, whether
                // or not the setter saw a change.
                _dbAccess.SaveSingleObject(this, new Dictionary<string, object> { { nameof(Status), Status }, { nameof(State), State } });
            }
        }

        /// <summary>
        /// method called when this object's state changes - can be helpfull to propogate statistics back to the parent calling thread
        /// </summary>
        protected virtual void OnStateChanged()
        {
            // Passes this instance so handlers can read the counters and status along with the new
            // state.
            _stateChanged?.Invoke(this);
        }

        /// <summary>
        /// escapes the & sign
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private static string EscapeReservedStatusCharacters(string status)
        {
            // escape ampersands
            if (!string.IsNullOrEmpty(status))
            {
                // Every ampersand is replaced, so "R&D & QA" becomes "RandD and QA".
                status = status.Replace("&", "and");
            }
            return status;
        }

        public bool HasItemResults()
        {
            // Any non-zero total counts, but warnings are ignored, so an instance with only
            // warnings reports no results; the totals include site metadata counts.
            return this.TotalExportSuccess > 0 || this.TotalImportSuccess > 0 || this.TotalImportFailure > 0 || this.TotalExportFailure > 0;
        }
        public bool HasImportErrors()
        {
            // Sums the per-type import failure fields, folder import, note and chat message
            // failures included; site metadata import failures never make this true, even though
            // they do feed the total import failure count.
            if (_appointmentImportFailure + _contactImportFailure + _emailImportFailure + _groupImportFailure + _documentImportFailure + _otherImportFailure + _taskImportFailure + _groupMemberImportFailure + _chatMessageImportFailure + _noteImportFailure + _folderImportFailure > 0)
            {
                return true;
            }
            return false;
        }

        public bool HasExportErrors()
        {
            // Sums the per-type export failure fields listed here, note and chat message failures
            // included; site metadata export failures do not make this true.
            if (_appointmentExportFailure + _contactExportFailure + _emailExportFailure + _groupExportFailure + _folderExportFailure + _documentExportFailure + _otherExportFailure + _taskExportFailure + _groupMemberExportFailure + _chatMessageExportFailure + _noteExportFailure > 0)
            {
                return true;
            }
            return false;
        }

        #region IComparable implementation
        public int CompareTo(UserStatistics that)
        {
            // Ordered by UserId with string's culture-sensitive CompareTo; a null UserId on this
            // instance throws NullReferenceException.
            return UserId.CompareTo(that.UserId);
        }
        public int CompareTo(object that)
        {
            // The argument must be a UserStatistics; anything else makes the cast throw
            // InvalidCastException.
            return UserId.CompareTo(((UserStatistics)that).UserId);
        }
        #endregion

        public static ResultStatus SetMigrationStatusSuccess(Configuration configuration, UserStatistics statistics)
        {
            // Only the configuration's migration method is read, and the returned status may be
            // Warning or Undefined as well as Success.
            return SetMigrationStatus(statistics, configuration.MigrationMethod);
        }
        private static ResultStatus SetMigrationStatus(UserStatistics statistics, MigrationMethod migrationMethod)
        {
            // Stays Undefined, with no status saved, for any method other than Staged or
            // PassThrough.
            ResultStatus result = ResultStatus.Undefined;
            // Staged looks at export errors only; import failures do not affect this branch.
            if (migrationMethod == MigrationMethod.Staged)
            {
                // Any counted export failure downgrades the run: one email export failure among
                // 500 successes still gives result Warning and state Warning.
                if (statistics.HasExportErrors())
                {
                    _logger.Info("Export errors found, setting statistics to warning");
                    result = ResultStatus.Warning;
                    // UpdateStatus saves text and state together and fires StateChanged if the
                    // state differs from the current one.
                    statistics.UpdateStatus("Completed w/ warnings", MigrationState.Warning);

                }
                else
                {
                    result = ResultStatus.Success;

                    _logger.Info("Completed export");
                    // A Staged success saves "Completed export" and a PassThrough success saves
                    // "Completed migration"; both use state Success.
                    statistics.UpdateStatus("Completed export", MigrationState.Success);
                }
            }
            else if (migrationMethod == MigrationMethod.PassThrough)
            {
                // PassThrough checks both directions, so a single counted import failure is enough
                // for Warning even with no export failures.
                if (statistics.HasExportErrors() || statistics.HasImportErrors())
                {
                    _logger.Info("Export or import errors found, setting statistics to warning");
                    result = ResultStatus.Warning;
                    statistics.UpdateStatus("Completed w/ warnings", MigrationState.Warning);
                }
                else
                {
                    result = ResultStatus.Success;

                    statistics.UpdateStatus("Completed migration", MigrationState.Success);

                }
            }

            // The result is returned to the caller but not assigned to statistics.ResultStatus
            // here.
            return result;
        }
    }

}
