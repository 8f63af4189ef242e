/*
 * Keeps one user's per-item-type export and import counts, overall totals, timings and status for
 * a migration, and mirrors changes into storage through an IDbAccess built by DbAccessFactory.
 * Each counter setter stores the assigned value and, while _lastUpdateSavedToDB is true, adds one
 * to the matching stored field and to the stored total and raises the in-memory total by one, so
 * callers are expected to increment one item at a time. Load turns that flag off while the
 * database layer loads into this object, so reading back does not write or count again. The
 * failure sums from HasExportErrors and HasImportErrors feed SetMigrationStatusSuccess, which
 * picks the returned ResultStatus and saves Status and State together.
 */
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using NLog;
using mireza.Common;
using System.Collections.Generic;

namespace mireza.Migration.Core {
    /// <summary>
    /// Top Level User Statistic object to accumulate the Export and Import file counts and Folder counts
    /// backed by database storage 
    /// </summary>
    public class UserStatistics: IUserStatistics, System.IComparable<UserStatistics>, System.IComparable {
        #region Private Fields
        /// <summary>
        /// A fresh Guid for each instance, set by the field initializer on every constructor path.
        /// </summary>
        private System.Guid requestMigrationId = System.Guid.NewGuid();

        /// <summary>
        /// Per-item-type counters; every failure field here is part of the HasExportErrors or
        /// HasImportErrors sum, while success fields reach the totals only through their setters.
        /// </summary>
        private int _emailExportSuccess;
        private int _emailExportFailure;
        private int _appointmentExportSuccess;
        private int _appointmentExportFailure;
        private int _contactExportSuccess;
        private int _contactExportFailure;
        private int _taskExportSuccess;
        private int _taskExportFailure;
        private int _noteExportSuccess;
        private int _noteExportFailure;
        private int _otherExportSuccess;
        private int _otherExportFailure;
        private int _documentExportSuccess;
        private int _documentExportFailure;
        private int _chatMessageExportSuccess;
        private int _chatMessageExportFailure;
        private int _groupExportSuccess;
        private int _groupExportFailure;
        private int _groupMemberExportSuccess;
        private int _groupMemberExportFailure;
        private int _folderExportFailure;
        private int _folderImportFailure;
        private int _emailImportSuccess;
        private int _emailImportFailure;
        private int _appointmentImportSuccess;
        private int _appointmentImportFailure;
        private int _taskImportSuccess;
        private int _taskImportFailure;
        private int _noteImportSuccess;
        private int _noteImportFailure;
        private int _otherImportSuccess;
        private int _otherImportFailure;
        private int _documentImportSuccess;
        private int _documentImportFailure;
        private int _chatMessageImportSuccess;
        private int _chatMessageImportFailure;
        private int _contactImportSuccess;
        private int _contactImportFailure;
        private int _groupImportSuccess;
        private int _groupImportFailure;
        private int _groupMemberImportSuccess;
        private int _groupMemberImportFailure;

        /// <summary>
        /// Running totals across all item types; the counter setters add one to these whenever
        /// persistence is on, and HasItemResults reads them directly.
        /// </summary>
        private int _totalImporteSuccess = 0;
        private int _totalImportFailure = 0;
        private int _totalExportSuccess = 0;
        private int _totalExportFailure = 0;
        /// <summary>
        /// Warning totals are shared with the ImportWarning and ExportWarning properties, which
        /// read and write the same two fields.
        /// </summary>
        private int _totalImportWarnings = 0;
        private int _totalExportWarnings = 0;
        /// <summary>
        /// Gates every write-back from setters: true from this initializer for the configuration
        /// constructors, false for the parameterless one, and cleared inside Load so values coming
        /// from storage are not written or counted a second time.
        /// </summary>
        private bool _lastUpdateSavedToDB = true;
        private long _sizeImported;
        /// <summary>
        /// Times and durations are kept as strings exactly as assigned; the class neither parses
        /// nor computes them, and they start as empty strings rather than null.
        /// </summary>
        private string _exportStartTime = string.Empty;
        private string _exportEndTime = string.Empty;
        private string _exportDuration = string.Empty;
        private string _importStartTime = string.Empty;
        private string _importEndTime = string.Empty;
        private string _importDuration = string.Empty;
        /// <summary>
        /// Holds the escaped text produced by FixJSONParsingEscape once Status or UpdateStatus has
        /// set it.
        /// </summary>
        private string _status = string.Empty;
        private string _slaveId = string.Empty;
        private string _userExportDN = string.Empty;
        private ResultStatus _resultStatus;
        /// <summary>
        /// Starts as NotStarted; State has no write-back of its own and reaches storage only
        /// through UpdateStatus.
        /// </summary>
        private MigrationState _state = MigrationState.NotStarted;
        /// <summary>
        /// Null until Load or the UserId property sets it; Delete and CompareTo both depend on it.
        /// </summary>
        private string _userId;

        /// <summary>
        /// The database access used to persist the statistics.
        /// </summary>
        protected IDbAccess _dbAccess;
        #endregion
        #region Constructor
        /// <summary>
        /// Built with no database access and persistence off, so setters only change memory;
        /// StoreIncrement and UpdateItem would also skip the null _dbAccess.
        /// </summary>
        public UserStatistics() {
            _lastUpdateSavedToDB = false;
        }
        /// <summary>
        /// Opens the database access and immediately loads the stored values for userId;
        /// forceSqlServer goes straight to the factory.
        /// </summary>
        public UserStatistics(string userId, Configuration configuration, bool forceSqlServer) {

            _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, forceSqlServer);

            Load(userId);
        }

        /// <summary>
        /// When createDbAccessors is false _dbAccess stays null, so stored writes are skipped, but
        /// the flag stays true and setters still raise the in-memory totals. Otherwise SlaveSide
        /// decides the factory's last argument: a slave-side configuration passes false, any other
        /// passes true.
        /// </summary>
        public UserStatistics(Configuration configuration, bool createDbAccessors = true) {
            if (createDbAccessors) {
                _dbAccess = DbAccessFactory.Create(configuration, GetType(), null, true, ! configuration.SlaveSide);
            }
        }

        /// <summary>
        /// The two-argument constructor runs first, then the flag is overwritten, letting the
        /// caller choose whether setters write back from the start.
        /// </summary>
        public UserStatistics(Configuration configuration, bool update, bool createDbAccessors = true):this(configuration, createDbAccessors) {
            _lastUpdateSavedToDB = update;
        }
        #endregion

        #region Migration Item Statistics Results

        /// <summary>
        /// The Total size imported..
        /// </summary>
        public long SizeImported {
            get
            { return _sizeImported; }

            set
            {
                _sizeImported = value;
            }
        }
        /// <summary>
        /// The total properties are plain: assigning them touches neither storage nor the per-type
        /// counters.
        /// </summary>
        public int TotalImportSuccess {
            get
            { return _totalImporteSuccess; }
            set
            {
                _totalImporteSuccess = value;
            }
        }
        public int TotalImportFailure {
            get
            { return _totalImportFailure; }
            set
            {
                _totalImportFailure = value;
            }
        }
        public int TotalExportSuccess {
            get
            { return _totalExportSuccess; }
            set
            {
                _totalExportSuccess = value;
            }
        }
        public int TotalExportFailure {
            get
            { return _totalExportFailure; }
            set
            {
                _totalExportFailure = value;
            }
        }
        public int TotalImportWarnings {
            get
            { return _totalImportWarnings; }
            set
            {
                _totalImportWarnings = value;
            }
        }
        public int TotalExportWarnings {
            get
            { return _totalExportWarnings; }
            set
            {
                _totalExportWarnings = value;
            }
        }

        /// <summary>
        /// What is stored and returned is the escaped form, so reading Status back gives the
        /// replaced characters, not the original input.
        /// </summary>
        public string Status {
            get => _status;
            set {
                _status = FixJSONParsingEscape(value);
                if (_lastUpdateSavedToDB) {
                    UpdateItem("Status", _status);
                }
            }
        }

        /// <summary>
        /// Unlike the item counters, the assigned value is kept only while persistence is on; with
        /// the flag off the assignment has no effect. When on, the stored ImportWarnings field
        /// rises by one whatever value is assigned.
        /// </summary>
        public int ImportWarning {
            get
            { return _totalImportWarnings; }
            set
            {
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ImportWarnings");
                    _totalImportWarnings = value;
                }
            }
        }

        /// <summary>
        /// Works like ImportWarning for the stored ExportWarnings field, sharing
        /// _totalExportWarnings with TotalExportWarnings.
        /// </summary>
        public int ExportWarning {
            get
            { return _totalExportWarnings; }
            set
            {
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ExportWarnings");
                    _totalExportWarnings = value;
                }
            }
        }

        /// <summary>
        /// Pattern for every item counter: the new value is kept as given, then, with persistence
        /// on, two stored fields and one in-memory total each rise by exactly one. Example:
        /// EmailExportSuccess++ from 4 gives 5 locally, EmailExportSuccess and TotalExportSuccess
        /// each +1 in storage, and _totalExportSuccess +1; assigning 10 instead would still add
        /// only one to each.
        /// </summary>
        public int EmailExportSuccess {
            get => _emailExportSuccess;
            set {
                _emailExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("EmailExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        /// <summary>
        /// Folder export failures raise TotalExportFailure like any item failure, and
        /// _folderExportFailure is part of the HasExportErrors sum.
        /// </summary>
        public int FolderExportFailure {
            get => _folderExportFailure;
            set {
                _folderExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("FolderExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        /// <summary>
        /// Folder import failures feed TotalImportFailure and are part of HasImportErrors, so
        /// on their own they downgrade a PassThrough result to warnings.
        /// </summary>
        public int FolderImportFailure {
            get => _folderImportFailure;
            set {
                _folderImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("FolderImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int EmailExportFailure {
            get => _emailExportFailure;
            set {
                _emailExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("EmailExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }
        public int AppointmentExportSuccess {
            get => _appointmentExportSuccess;
            set {
                _appointmentExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("AppointmentExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int AppointmentExportFailure {
            get => _appointmentExportFailure;
            set {
                _appointmentExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("AppointmentExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int OtherExportSuccess {
            get => _otherExportSuccess;
            set {
                _otherExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("OtherExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int OtherExportFailure {
            get => _otherExportFailure;
            set {
                _otherExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("OtherExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int DocumentExportSuccess {
            get => _documentExportSuccess;
            set {
                _documentExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("DocumentExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int DocumentExportFailure {
            get => _documentExportFailure;
            set {
                _documentExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("DocumentExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int ChatMessageExportSuccess {
            get => _chatMessageExportSuccess;
            set {
                _chatMessageExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ChatMessageExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int ChatMessageExportFailure {
            get => _chatMessageExportFailure;
            set {
                _chatMessageExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ChatMessageExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int ContactExportSuccess {
            get => _contactExportSuccess;
            set {
                _contactExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ContactExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int ContactExportFailure {
            get => _contactExportFailure;
           
            set {
                _contactExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ContactExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        /// <summary>
        /// Import counters follow the same pattern but raise the import totals; the local field is
        /// _totalImporteSuccess while the stored field name is TotalImportSuccess.
        /// </summary>
        public int EmailImportSuccess {
            get => _emailImportSuccess;
            set {
                _emailImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("EmailImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int EmailImportFailure {
            get => _emailImportFailure;
            set {
                _emailImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("EmailImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int AppointmentImportSuccess {
            get => _appointmentImportSuccess;
            set {
                _appointmentImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("AppointmentImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int AppointmentImportFailure {
            get => _appointmentImportFailure;
            set {
                _appointmentImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("AppointmentImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int TaskExportSuccess {
            get => _taskExportSuccess;
            set {
                _taskExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("TaskExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int TaskExportFailure {
            get => _taskExportFailure;
            set {
                _taskExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("TaskExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int TaskImportSuccess {
            get => _taskImportSuccess;
            set {
                _taskImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("TaskImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int TaskImportFailure {
            get => _taskImportFailure;
            set {
                _taskImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("TaskImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int NoteExportSuccess {
            get => _noteExportSuccess;
            set {
                _noteExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("NoteExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int NoteExportFailure {
            get => _noteExportFailure;
            set {
                _noteExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("NoteExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int NoteImportSuccess {
            get => _noteImportSuccess;
            set {
                _noteImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("NoteImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int NoteImportFailure {
            get => _noteImportFailure;
            set {
                _noteImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("NoteImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int OtherImportSuccess {
            get => _otherImportSuccess;
            set {
                _otherImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("OtherImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int OtherImportFailure {
            get => _otherImportFailure;
            set {
                _otherImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("OtherImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int DocumentImportSuccess {
            get => _documentImportSuccess;
            set {
                _documentImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("DocumentImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int DocumentImportFailure {
            get => _documentImportFailure;
            set {
                _documentImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("DocumentImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int ChatMessageImportSuccess {
            get => _chatMessageImportSuccess;
            set {
                _chatMessageImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ChatMessageImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int ChatMessageImportFailure {
            get => _chatMessageImportFailure;
            set {
                _chatMessageImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ChatMessageImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int ContactImportSuccess {
            get => _contactImportSuccess;
            set {
                _contactImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ContactImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int ContactImportFailure {
            get => _contactImportFailure;
            set {
                _contactImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("ContactImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        /// <summary>
        /// Group and group member counters are separate, so a group and its three members, each
        /// counted on export, add four to TotalExportSuccess.
        /// </summary>
        public int GroupExportSuccess {
            get => _groupExportSuccess;
            set {
                _groupExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int GroupExportFailure {
            get => _groupExportFailure;
            set {
                _groupExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int GroupImportSuccess {
            get => _groupImportSuccess;
            set {
                _groupImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int GroupImportFailure {
            get => _groupImportFailure;
            set {
                _groupImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        public int GroupMemberExportSuccess {
            get => _groupMemberExportSuccess;
            set {
                _groupMemberExportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupMemberExportSuccess");
                    StoreIncrement("TotalExportSuccess");
                    _totalExportSuccess++;
                }
            }
        }

        public int GroupMemberExportFailure {
            get => _groupMemberExportFailure;
            set {
                _groupMemberExportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupMemberExportFailure");
                    StoreIncrement("TotalExportFailure");
                    _totalExportFailure++;
                }
            }
        }

        public int GroupMemberImportSuccess {
            get => _groupMemberImportSuccess;
            set {
                _groupMemberImportSuccess = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupMemberImportSuccess");
                    StoreIncrement("TotalImportSuccess");
                    _totalImporteSuccess++;
                }
            }
        }

        public int GroupMemberImportFailure {
            get => _groupMemberImportFailure;
            set {
                _groupMemberImportFailure = value;
                if (_lastUpdateSavedToDB) {
                    StoreIncrement("GroupMemberImportFailure");
                    StoreIncrement("TotalImportFailure");
                    _totalImportFailure++;
                }
            }
        }

        /// <summary>
        /// Unlike the counters, this passes the real amount to storage and does not check the
        /// persistence flag, writing whenever _dbAccess exists. Example: 1000 plus 500 gives 1500
        /// in memory and adds 500 to the stored SizeImported.
        /// </summary>
        public void IncrementSizeImported(long amount) {
            SizeImported = SizeImported + amount;
            StoreIncrement("SizeImported",amount);
        }

        /// <summary>
        /// Time setters keep whatever is assigned, including null, but only write a non-null value,
        /// so setting null locally leaves the stored time unchanged.
        /// </summary>
        public string ExportStartTime {
            get
            { return _exportStartTime; }
            set
            {
                _exportStartTime = value;
                if (_exportStartTime != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ExportStartTime", _exportStartTime);
                    }
                }
            }
        }
        public string ExportEndTime {
            get
            { return _exportEndTime; }
            set
            {
                _exportEndTime = value;
                if (_exportEndTime != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ExportEndTime", _exportEndTime);
                    }
                }
            }
        }
        /// <summary>
        /// Durations follow the same null rule as the start and end times.
        /// </summary>
        public string ExportDuration {
            get => _exportDuration;

            set {
                _exportDuration = value;
                if (_exportDuration != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ExportDuration", _exportDuration);
                    }
                }
            }
        }

        public string ImportStartTime {
            get => _importStartTime;
            set {
                _importStartTime = value;
                if (_importStartTime != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ImportStartTime", _importStartTime);
                    }
                }
            }
        }
        public string ImportEndTime {
            get => _importEndTime;
            set {
                _importEndTime = value;
                if (_importEndTime != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ImportEndTime", _importEndTime);
                    }
                }
            }
        }
        public string ImportDuration {
            get => _importDuration;


            set {
                _importDuration = value;
                if (_importDuration != null) {
                    if (_lastUpdateSavedToDB) {
                        UpdateItem("ImportDuration", _importDuration);
                    }
                }
            }
        }

        /// <summary>
        /// The enum value is handed to the database layer as an object; SetMigrationStatusSuccess
        /// does not assign this property.
        /// </summary>
        public ResultStatus ResultStatus {
            get => _resultStatus;

            set {
                _resultStatus = value;
                if (_lastUpdateSavedToDB) {
                    UpdateItem("ResultStatus", _resultStatus);
                }

            }
        }

        [AllowNull(true)]
        public MigrationState State {
            get => _state;
            set => _state = value;
        }

        /// <summary>
        /// Null or empty ids are kept in memory but never written, so the stored SlaveId cannot be
        /// blanked through this setter.
        /// </summary>
        [AllowNull(true)]
        public string SlaveId {
            get => _slaveId;
            set {
                _slaveId = value;
                if (_lastUpdateSavedToDB && !string.IsNullOrEmpty(_slaveId)) {
                    UpdateItem("SlaveId", _slaveId);
                }
            }
        }

        /// <summary>
        /// Backed by _userExportDN and skips null or empty values for storage in the same way as
        /// SlaveId.
        /// </summary>
        [AllowNull(true)]
        public string UserExportName {
            get => _userExportDN;
            set {
                _userExportDN = value;
                if (_lastUpdateSavedToDB && !string.IsNullOrEmpty(_userExportDN)) {
                    UpdateItem("UserExportName", _userExportDN);
                }
            }
        }

        /// <summary>
        /// UserId is the key that Load and Delete pass to the database layer and the only value
        /// CompareTo looks at; setting it writes nothing.
        /// </summary>
        [PrimaryKey(true, true, false)]
        public string UserId
        {
            get => _userId;
            set => _userId = value;
        }


    

        #endregion
        #region Action Methods

        /// <summary>
        /// Load User Item
        /// </summary>
        /// <param name="userId"></param>
        public void Load(string userId) {
            // Set before loading so the object already carries its key when handed to the database
            // layer.
            UserId = userId;
            // Persistence is off while loading so any setter run during the load neither
            // increments nor rewrites stored values.
            _lastUpdateSavedToDB = false;
            try {
                // Needs database access: with the parameterless constructor or createDbAccessors
                // false, _dbAccess is null and this throws NullReferenceException.
                _dbAccess.Load(this, userId);

            }
            finally {
                // Restored even if loading throws, so later changes are persisted again; this also
                // turns persistence on for an object that started with it off.
                _lastUpdateSavedToDB = true;
            }

        }
        /// <summary>
        /// Delete this item from the DB, so if you
        /// Load it again you get some defaults
        /// </summary>
        public void Delete() {
            // A null UserId makes this a no-op; otherwise the stored values are removed by key and
            // the in-memory values stay as they were.
            if (UserId != null) {
                _dbAccess.Delete(UserId);
            }
        }




        /// <summary>
        /// Increment Statistic or create new one
        /// </summary>
        public void StoreIncrement(string field, long amount = 1) {
            // Does nothing without database access; the single-entry dictionary carries the field
            // name and the amount to add, one by default.
            if (_dbAccess != null) {
                _dbAccess.Increment(this, new Dictionary<string, long> { { field, amount } });
            }
        }


        /// <summary>
        /// Update Item in the database with Field name
        /// </summary>
        /// <param name="field"></param>
        public void UpdateItem(string field, object value) {
            // Writes one named field with the given value, skipped without database access; the
            // persistence flag is checked by the callers, not here.
            if (_dbAccess != null) {

                _dbAccess.SaveSingleObject(this, field, value);
            }
        }

        /// <summary>
        /// Update the Status Field.
        /// </summary>
        /// <param name="message"></param>
        public void UpdateStatus(string message, MigrationState state = MigrationState.InProgress) {
            // Writes _status directly instead of through the Status setter so the text is not
            // saved twice; Status and State then go out in one call. This path ignores the
            // persistence flag and writes whenever _dbAccess exists.
            _status = FixJSONParsingEscape(message);
            State = state;
            if (_dbAccess != null) {

                _dbAccess.SaveSingleObject(this, new Dictionary<string, object> { { "Status", Status }, { "State", State } });
            }
        }
        /// <summary>
        /// Replaces every opening parenthesis with the marker string and leaves closing ones alone.
        /// Example: "Failed (timeout)" becomes "Failed &lt;lt;timeout)". Null and empty input comes
        /// back unchanged.
        /// </summary>
        private static string FixJSONParsingEscape(string i) {
            if (! string.IsNullOrEmpty(i)) {
                i = i.Replace("(", "<lt;");
            }

            return i;
        }


        /// <summary>
        /// Reads only the in-memory totals; counters assigned while the flag was off raise no
        /// total, so they alone make this return false.
        /// </summary>
        public bool HasItemResults() {
            return _totalExportSuccess > 0 || _totalImporteSuccess > 0 || _totalImportFailure > 0 || _totalExportFailure > 0;
        }

        /// <summary>
        /// Sums the in-memory failure fields of all eleven import types; any single failure makes
        /// it true.
        /// </summary>
        public bool HasImportErrors() {
            // Chat message, note and folder import failures are part of this sum.
            if ((_appointmentImportFailure + _contactImportFailure + _emailImportFailure + _groupImportFailure + _documentImportFailure + _otherImportFailure + _taskImportFailure + _groupMemberImportFailure + _chatMessageImportFailure + _noteImportFailure + _folderImportFailure) > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sums the failure fields rather than _totalExportFailure, so counts set while persistence
        /// was off still count here.
        /// </summary>
        public bool HasExportErrors() {
            // Chat message, note and folder export failures are part of this sum.
            if ((_appointmentExportFailure + _contactExportFailure + _emailExportFailure + _groupExportFailure + _folderExportFailure + _documentExportFailure + _otherExportFailure + _taskExportFailure + _groupMemberExportFailure + _chatMessageExportFailure + _noteExportFailure) > 0) {
                return true;
            }
            return false;
        }



        #endregion
        #region Comparison
        /// <summary>
        /// Perform comparison on User (via UserId)
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public int CompareTo(UserStatistics that) {
            // Orders by string.CompareTo on UserId, which is culture-sensitive; a null UserId on
            // this side or a null argument throws NullReferenceException, while a null UserId on
            // the other side sorts first.
            return UserId.CompareTo(that.UserId);
        }

        public int CompareTo(object that) {
            // The cast means an argument of any other type throws InvalidCastException.
            return UserId.CompareTo(((UserStatistics)that).UserId);
        }

        #endregion

        /// <summary>
        /// Takes the migration method from the configuration and delegates.
        /// </summary>
        public static ResultStatus SetMigrationStatusSuccess(Configuration configuration, UserStatistics statistics, Logger logger) {
            return SetMigrationStatusSuccess(statistics, logger, configuration.MigrationMethod);
        }

        public static ResultStatus SetMigrationStatusSuccess(UserStatistics statistics, Logger logger, MigrationMethod migrationMethod) {

            // Stays Unknown for any method other than Export and PassThrough, and then no status
            // is written.
            ResultStatus result = ResultStatus.Unknown;

            // Export-only runs look at export failures and ignore import failures.
            if (migrationMethod == MigrationMethod.Export) {
                if (statistics.HasExportErrors()) {
                    logger.Info("Export Success WITH Warnings");
                    result = ResultStatus.Success_With_Warnings;
                    statistics.UpdateStatus("Export Success WITH Warnings", MigrationState.Warning);
                }
                else {
                    logger.Info("Export Success");
                    result = ResultStatus.Success;
                    statistics.UpdateStatus("Export Success", MigrationState.Success);
                }
            }
            else if (migrationMethod == MigrationMethod.PassThrough) {
                // Example: 2 email export failures and no import failures give
                // Success_With_Warnings, state Warning and the text "Migration Success (With
                // Warnings)".
                if (statistics.HasExportErrors() || statistics.HasImportErrors()) {
                    logger.Info("Migration Success WITH Warnings");
                    result = ResultStatus.Success_With_Warnings;
                    statistics.UpdateStatus("Migration Success (With Warnings)", MigrationState.Warning);
                }
                else {
                    logger.Info("Migration Success");
                    result = ResultStatus.Success;
                    statistics.UpdateStatus("Migration Success", MigrationState.Success);
                }
            }

            // Only returned; this method does not set the ResultStatus property, so that is left
            // to the caller.
            return result;
        }
    }
}
