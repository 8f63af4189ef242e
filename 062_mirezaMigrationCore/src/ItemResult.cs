/*
 * Holds the outcome of exporting or importing one migrated item (a numeric code, a reason,
 * details, an item type and a user) and writes it out through Save. Save decides success from the
 * code and bumps the process-wide per-type totals from TotalStatisticsManager. It sends
 * non-success results to a failure store chosen by the operation, then hands the record to a save
 * strategy resolved from DIProvider. The static helpers build an export or import record, pass it
 * through SaveGenericResult, which fills in the id, reason and type and calls Save, and then bump
 * the matching counter on the caller's IUserStatistics. So one helper call usually updates two
 * sets of counts: the totals inside Save and the per-user statistics object passed in. Reason and
 * Details are cut to 2048 characters, and Reason is also rewritten by the configuration's result
 * replacements.
 */
using System;
using mireza.Common;
using mireza.Common.DI;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Results sort by DetailedType using ordinal string comparison, so records group by item type;
    /// code, id and user play no part in the ordering.
    /// </summary>
    public class ItemResult : IComparable<ItemResult>, IComparable
    {
        #region Internal Variables

        /// <summary>
        /// Export is the first member, with value 0, so a result whose operation is never set
        /// counts as an export in Save.
        /// </summary>
        public enum OperationType
        {
            Export,
            Import
        }

        /// <summary>
        /// Store for the main result table. It is created on the first Save from the configuration,
        /// this instance's runtime type and UserId, and reused on later Save calls of the same
        /// instance.
        /// </summary>
        private IDbAccess _dbaccess;
        /// <summary>
        /// Separate store for non-success results. It is created only when Save sees a code other
        /// than 200 or 201, and its table type is picked by the operation: ItemResultExportFailure
        /// for exports, ItemResultImportFailure otherwise.
        /// </summary>
        private IDbAccess _dbaccessFailure;
        private OperationType _operation;

        /// <summary>
        /// Stays null for the parameterless constructor; the Reason setter then skips result
        /// replacements.
        /// </summary>
        private readonly Configuration _config;

        #region Constants

        /// <summary>
        /// Codes 200 and 201 are the only ones Save and the static helpers treat as success. Save
        /// keeps 501 out of the failure totals, but the per-type helpers still count 501 as a
        /// failure on the user statistics. Every other code, 400 and 500 included, is a failure.
        /// </summary>
        public const int RESULT_SUCCESS = 200;
        public const int RESULT_SUCCESS_EXISTS = 201;
        public const int RESULT_FAILURE_EXISTS = 400;
        public const int RESULT_FAILURE = 500;
        public const int RESULT_WARNING = 501;

        public const string
            STR_NULL_REFERENCE_EN =
                "object reference not set to an instance of an object";

        public const string
            STR_MEM_ALLOC_EN =
                "An error occurred in allocating memory";

        public const string STR_BAD_ATTACHMENT_EN = "BadAttachment";
        public const string STR_INVALID_RFC822_EN = "Invalid RFC 822 Message:";

        public const string STR_REASON_GENERIC_FAILURE = "Item is corrupt"; // Simple description
        public const string
            STR_REASON_BAD_ATTACHMENT_EN = "Message contains an attachment that is not permitted"; // Simple description
        public const string STR_REASON_INVALID_RFC822_EN = "Invalid message."; // Simple description

        /// <summary>
        /// Save matches DetailedType against these values, and SaveGenericResult fills DetailedType
        /// from type.ToString(), so a MessageType member is counted only when its name equals one
        /// of these strings. Folder and GoogleSpace appear in none of Save's switches, so such
        /// results add nothing to the process totals.
        /// </summary>
        public const string MESSAGE_TYPE_APPOINTMENT = "Appointment";
        public const string MESSAGE_TYPE_CONTACT = "Contact";
        public const string MESSAGE_TYPE_DOCUMENT = "Document";
        public const string MESSAGE_TYPE_FOLDER = "Folder";
        public const string MESSAGE_TYPE_GROUP = "Group";
        public const string MESSAGE_TYPE_MAIL = "Mail";
        public const string MESSAGE_TYPE_OTHER = "Other";
        public const string MESSAGE_TYPE_NOTE = "Note";
        public const string MESSAGE_TYPE_TASK = "Task";
        public const string MESSAGE_TYPE_GROUP_MEMBER = "GroupMember";
        public const string MESSAGE_TYPE_CHAT_MESSAGE = "ChatMessage";
        public const string MESSAGE_TYPE_SITE_METADATA = "SiteMetadata";
        public const string MESSAGE_TYPE_GOOGLE_SPACE = "GoogleSpace";

        /// <summary>
        /// SaveGenericResult uses Already Exists, Created and Warning as the default Reason for
        /// codes 201, 200 and 501 when no exception is given.
        /// </summary>
        public const string STATUS_ALREADY_EXISTS = "Already Exists";
        public const string STATUS_CREATED = "Created";
        public const string STATUS_UPDATED = "Updated";
        public const string STATUS_IDENTICAL = "Identical";
        public const string STATUS_DELETED = "Deleted";
        public const string STATUS_WARNING = "Warning";
        public const string STATUS_FAILED = "Failed";
        public const string STATUS_SUCCESS = "Success";

        /// <summary>
        /// Static, so it is shared by every result and user in the process; SaveExportWarning loops
        /// until Add accepts a key, and the keys already handed out stay here, since nothing in
        /// this class removes them.
        /// </summary>
        private static HybridSet<string> _warningSet = new HybridSet<string>(true);

        /// <summary>
        /// Same role as the export set but kept apart, so an export warning and an import warning
        /// for the same id can both use the suffix _0.
        /// </summary>
        private static HybridSet<string> _warningSetImport = new HybridSet<string>(true);

        #endregion

        #endregion

        /// <summary>
        /// Operation stays Export and UserId stays empty until they are set.
        /// </summary>
        public ItemResult()
        {
        }

        public ItemResult(Configuration configuration)
        {
            _config = configuration;
        }

        /// <summary>
        /// UserId also selects the stores Save creates on its first call, so it has to be right
        /// before the first Save; changing it later does not switch stores.
        /// </summary>
        public ItemResult(Configuration configuration, string userName, OperationType type)
            : this(configuration)
        {
            this._operation = type;
            UserId = userName;
        }

        #region Public Properties

        /// <summary>
        /// Exposes the operation as an int; the cast does not check the value, and Save treats
        /// anything other than the Export value as an import.
        /// </summary>
        public int Operation {
            get => (int)_operation;
            set => _operation = (OperationType)value;
        }

        /// <summary>
        /// Item type as text, one of the MESSAGE_TYPE strings when set through SaveGenericResult;
        /// it selects the counter Save bumps and is the sort key for CompareTo.
        /// </summary>
        public string DetailedType {
            get => _type;
            set => _type = value;
        }

        private string _reason = "";

        private string _details = string.Empty;


        private string _type = string.Empty;
        /// <summary>
        /// A fresh result starts as a success, so a caller that never sets Code gets success
        /// counters and no failure record.
        /// </summary>
        private int _code = RESULT_SUCCESS;
        private string _id = string.Empty;
        private string _userId = string.Empty;
        private FailedItemRetry _failedItem;

        /// <summary>
        /// The message as an integer number
        /// </summary>
        public int Code {
            get => _code;
            set => _code = value;
        }

        /// <summary>
        /// The message ID from the PST
        /// </summary>
        [PrimaryKey(true, true, false)]
        public string Id {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// The description of the result
        /// </summary>
        public string Reason {
            get => _reason;
            set {
                // Null becomes an empty string directly and skips the replacements.
                if (value == null) {
                    _reason = string.Empty;
                } else {
                    // Non-null text goes through the configured replacements and the
                    // 2048-character cap.
                    ReplaceExchangeMessages_Reason(value);
                }
            }
        }

        /// <summary>
        /// The configuration the result was created with (null for the parameterless constructor).
        /// </summary>
        [NotPersistable]
        [Newtonsoft.Json.JsonIgnore]
        public Configuration Configuration => _config;

        /// <summary>
        /// Optional retry data that the export helpers attach to the result; it may be null.
        /// </summary>
        [AllowNull(true)]
        public virtual FailedItemRetry FailedItem {
            get => _failedItem;
            set => _failedItem = value;
        }

        /// <summary>
        /// Scans the configuration's replacements in order. At the first one whose Name appears
        /// anywhere in the text, ignoring case, the whole text is replaced by that Value, and later
        /// entries are not tried. For example, with a replacement named 'object reference', the
        /// text 'Object reference not set to an instance of an object at X' becomes just that
        /// replacement's Value. The result is then cut to its first 2048 characters.
        /// </summary>
        private void ReplaceExchangeMessages_Reason(string o) {
            if (_config != null && _config.ResultReplacements.Count > 0) {
                foreach (NameValueStringPair replacement in _config.ResultReplacements)
                    if (o.IndexOf(replacement.Name, StringComparison.InvariantCultureIgnoreCase) != -1) {
                        o = replacement.Value;
                        break;
                    }
            }

            _reason = o;
            if (_reason.Length > 2048) {
                _reason = _reason.Substring(0, 2048);
            }
        }

        /// <summary>
        /// The item in the PST that this result pertains to
        /// </summary>
        public string Details {
            get => _details;
            set {
                // Null becomes empty, and other text is kept only up to its first 2048 characters,
                // so longer details lose their tail without notice.
                if (value == null) {
                    _details = string.Empty;
                    return;
                }

                _details = value;
                if (_details.Length > 2048) {
                    _details = _details.Substring(0, 2048);
                }
            }
        }

        [CreateIndex(true)]
        public string UserId {
            get => _userId;
            set => _userId = value;
        }

        #endregion

        #region IComparable<ItemResult> Members

        public int CompareTo(ItemResult that)
        {
            return string.Compare(DetailedType, that.DetailedType, StringComparison.Ordinal);
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            return string.Compare(DetailedType, ((ItemResult)obj).DetailedType, StringComparison.Ordinal);
        }

        #endregion

        /// <summary>
        /// Writes this result and updates the process-wide totals. With saveResult false the writes
        /// are skipped but the totals still change; with incrementImportedItem false the totals are
        /// left alone. Returns true when nothing is written, or when a restarted worker finds the
        /// record already stored; otherwise it returns what the save strategy returns.
        /// </summary>
        public bool Save(bool saveResult = true, bool incrementImportedItem = true)
        {
            // With auto-restart on, the InternalProcessingItem entry for this user is deleted on
            // every save, before any other step.
            if (_config.AutoRestartCrashedUsers) {
                InternalProcessingItem.Delete(_config, UserId);
            }

            if (_dbaccess == null) {
                _dbaccess = DbAccessFactory.Create(_config, GetType(), UserId);
            }

            // Only 200 and 201 count as success. A warning (501) is a non-success here, so it also
            // gets a failure store and goes to the failure cache below.
            bool resultSuccess = Code == RESULT_SUCCESS || Code == RESULT_SUCCESS_EXISTS;

            if (!resultSuccess && _dbaccessFailure == null) {
                _dbaccessFailure =
                    DbAccessFactory.Create(_config,
                        ((int)_operation == (int)OperationType.Export)
                            ? typeof(ItemResultExportFailure)
                            : typeof(ItemResultImportFailure), UserId);
            }

            // After a restart, a result already present in the main store returns early, before
            // the counters, so a reprocessed item is neither counted twice nor written a second
            // time.
            if (WorkerOptions.IsRestarted) {
                if (_dbaccess.Exists(this)) {
                    return true;
                }
            }

            if (incrementImportedItem) {
                // Process-wide totals for this configuration, separate from the IUserStatistics
                // counts that the static helpers update.
                var totalStats = TotalStatisticsManager.GetInstance(_config);

                if (resultSuccess) {
                    if (Operation == (int)OperationType.Export) {
                        // Types without a case, such as Folder or GoogleSpace, fall through with
                        // no counter change; the same holds in the three switches below.
                        switch (DetailedType) {
                        case MESSAGE_TYPE_MAIL:
                            totalStats.IncrementEmailExportSuccess();
                            break;
                        case MESSAGE_TYPE_APPOINTMENT:
                            totalStats.IncrementAppointmentExportSuccess();
                            break;
                        case MESSAGE_TYPE_CONTACT:
                            totalStats.IncrementContactExportSuccess();
                            break;
                        case MESSAGE_TYPE_GROUP:
                            totalStats.IncrementGroupExportSuccess();
                            break;
                        case MESSAGE_TYPE_OTHER:
                            totalStats.IncrementOtherExportSuccess();
                            break;
                        case MESSAGE_TYPE_DOCUMENT:
                            totalStats.IncrementDocumentExportSuccess();
                            break;
                        case MESSAGE_TYPE_TASK:
                            totalStats.IncrementTaskExportSuccess();
                            break;
                        case MESSAGE_TYPE_NOTE:
                            totalStats.IncrementNoteExportSuccess();
                            break;
                        case MESSAGE_TYPE_GROUP_MEMBER:
                            totalStats.IncrementGroupMemberExportSuccess();
                            break;
                        case MESSAGE_TYPE_CHAT_MESSAGE:
                            totalStats.IncrementChatMessageExportSuccess();
                            break;
                        case MESSAGE_TYPE_SITE_METADATA:
                            totalStats.IncrementSiteMetadataExportSuccess();
                            break;
                        }
                    } else {
                        switch (DetailedType) {
                        case MESSAGE_TYPE_MAIL:
                            totalStats.IncrementEmailImportSuccess();
                            break;
                        case MESSAGE_TYPE_APPOINTMENT:
                            totalStats.IncrementAppointmentImportSuccess();
                            break;
                        case MESSAGE_TYPE_CONTACT:
                            totalStats.IncrementContactImportSuccess();
                            break;
                        case MESSAGE_TYPE_GROUP:
                            totalStats.IncrementGroupImportSuccess();
                            break;
                        case MESSAGE_TYPE_OTHER:
                            totalStats.IncrementOtherImportSuccess();
                            break;
                        case MESSAGE_TYPE_DOCUMENT:
                            totalStats.IncrementDocumentImportSuccess();
                            break;
                        case MESSAGE_TYPE_TASK:
                            totalStats.IncrementTaskImportSuccess();
                            break;
                        case MESSAGE_TYPE_NOTE:
                            totalStats.IncrementNoteImportSuccess();
                            break;
                        case MESSAGE_TYPE_GROUP_MEMBER:
                            totalStats.IncrementGroupMemberImportSuccess();
                            break;
                        case MESSAGE_TYPE_CHAT_MESSAGE:
                            totalStats.IncrementChatMessageImportSuccess();
                            break;
                        case MESSAGE_TYPE_SITE_METADATA:
                            totalStats.IncrementSiteMetadataImportSuccess();
                            break;
                        }
                    }
                } else if (Code != RESULT_WARNING) {
                    if (Operation == (int)OperationType.Export) {
                        switch (DetailedType) {
                        case MESSAGE_TYPE_MAIL:
                            totalStats.IncrementEmailExportFailure();
                            break;
                        case MESSAGE_TYPE_APPOINTMENT:
                            totalStats.IncrementAppointmentExportFailure();
                            break;
                        case MESSAGE_TYPE_CONTACT:
                            totalStats.IncrementContactExportFailure();
                            break;
                        case MESSAGE_TYPE_GROUP:
                            totalStats.IncrementGroupExportFailure();
                            break;
                        case MESSAGE_TYPE_OTHER:
                            totalStats.IncrementOtherExportFailure();
                            break;
                        case MESSAGE_TYPE_DOCUMENT:
                            totalStats.IncrementDocumentExportFailure();
                            break;
                        case MESSAGE_TYPE_TASK:
                            totalStats.IncrementTaskExportFailure();
                            break;
                        case MESSAGE_TYPE_NOTE:
                            totalStats.IncrementNoteExportFailure();
                            break;
                        case MESSAGE_TYPE_GROUP_MEMBER:
                            totalStats.IncrementGroupMemberExportFailure();
                            break;
                        case MESSAGE_TYPE_CHAT_MESSAGE:
                            totalStats.IncrementChatMessageExportFailure();
                            break;
                        case MESSAGE_TYPE_SITE_METADATA:
                            totalStats.IncrementSiteMetadataExportFailure();
                            break;
                        }
                    } else {
                        switch (DetailedType) {
                        case MESSAGE_TYPE_MAIL:
                            totalStats.IncrementEmailImportFailure();
                            break;
                        case MESSAGE_TYPE_APPOINTMENT:
                            totalStats.IncrementAppointmentImportFailure();
                            break;
                        case MESSAGE_TYPE_CONTACT:
                            totalStats.IncrementContactImportFailure();
                            break;
                        case MESSAGE_TYPE_GROUP:
                            totalStats.IncrementGroupImportFailure();
                            break;
                        case MESSAGE_TYPE_OTHER:
                            totalStats.IncrementOtherImportFailure();
                            break;
                        case MESSAGE_TYPE_DOCUMENT:
                            totalStats.IncrementDocumentImportFailure();
                            break;
                        case MESSAGE_TYPE_TASK:
                            totalStats.IncrementTaskImportFailure();
                            break;
                        case MESSAGE_TYPE_NOTE:
                            totalStats.IncrementNoteImportFailure();
                            break;
                        case MESSAGE_TYPE_GROUP_MEMBER:
                            totalStats.IncrementGroupMemberImportFailure();
                            break;
                        case MESSAGE_TYPE_CHAT_MESSAGE:
                            totalStats.IncrementChatMessageImportFailure();
                            break;
                        case MESSAGE_TYPE_SITE_METADATA:
                            totalStats.IncrementSiteMetadataImportFailure();
                            break;
                        }
                    }
                }
            }

            if (saveResult) {
                // Non-success results, warnings included, are first written to the failure cache
                // through the failure store. They are then also passed to the save strategy with
                // resultSuccess false.
                if (!resultSuccess) {
                    ItemResultManager.SaveItemResultCache(_config, _dbaccessFailure, this);
                }

                // The strategy is resolved on each call, so whatever IItemResultSaveStrategy is
                // registered at that moment decides how the main record is written and what Save
                // returns.
                return DIProvider.Resolve<IItemResultSaveStrategy>().Save(_dbaccess, this, resultSuccess);
            }

            return true;
        }

        /// <summary>
        /// Saves a warning with code 501 under a key built from the id plus a numeric suffix, then
        /// bumps ExportWarning on the user statistics; the counter rises only when the save did not
        /// throw.
        /// </summary>
        public static void SaveExportWarning(Configuration configuration, IUserStatistics statistics, string id,
            MessageType messageType, string userId, string message, FailedItemRetry failedItemRetry = null) {
            // The first key tried is id_0. Whenever Add rejects a key, the next try takes its
            // suffix from the counter, and the loop runs until the shared set accepts one, so
            // repeated warnings for one item get different ids.
            int i = 0;
            var key = $"{id}_{i}";
            while (!_warningSet.Add(key)) {
                key = $"{id}_{i++}";
            }
            
            try
            {
                // The id passed on is the suffixed key, not the raw item id, and the warning
                // message becomes Details while Reason becomes Warning.
                SaveGenericResult(statistics,
                    new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                    key, userId, messageType, message, null, RESULT_WARNING);

                statistics.ExportWarning++;
            }
            catch
            {
                // if there was an error this is most likely a DB Concurrency issue
                // so we just effectively swallow the error and the warning will get lost.
            }
        }

        /// <summary>
        /// Import counterpart of SaveExportWarning: it uses its own key set, bumps
        /// TotalImportWarnings and carries no FailedItemRetry.
        /// </summary>
        public static void SaveImportWarning(Configuration configuration, IUserStatistics statistics, string id,
            MessageType messageType, string userId, string message) {
            int i = 0;
            var key = $"{id}_{i}";
            while (!_warningSetImport.Add(key)) {
                key = $"{id}_{i++}";
            }
            
            try
            {
                SaveGenericResult(statistics, new ItemResultImport(configuration, userId), key,
                    userId, messageType, message, null, RESULT_WARNING);

                statistics.TotalImportWarnings++;
            }
            catch
            {
                // if there was an error this is most likely a DB Concurrency issue
                // so we just effectively swallow the error and the warning will get lost.
            }
        }

        /// <summary>
        /// Records a failed folder export with code 500, a fixed text naming the folder as Details,
        /// and the exception message as Reason. With no itemId, a new GUID becomes the id.
        /// FolderExportFailure rises on the user statistics, while Save finds no Folder case and
        /// leaves the process totals unchanged. Exceptions from the save are not caught here.
        /// </summary>
        public static void SaveFolderError(Configuration configuration, IUserStatistics statistics, string userId,
            string folderName, Exception ex, FailedItemRetry failedItemRetry = null, string itemId = null) {
            SaveGenericResult(statistics,
               new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
               itemId, userId, MessageType.Folder,
               "Export of folder " + folderName + " failed, but will allow the Process to continue.", ex, RESULT_FAILURE);

            statistics.FolderExportFailure++;
        }

        /// <summary>
        /// Always passes a null id, so each mail failure gets a fresh GUID as its id.
        /// </summary>
        public static void SaveMessageError(Configuration configuration, IUserStatistics statistics, string userId,
            string message, Exception ex, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                null, userId, MessageType.Mail, message, ex, RESULT_FAILURE);

            statistics.EmailExportFailure++;
        }

        /// <summary>
        /// The user counter follows the same rule as Save: 200 or 201 is a success, and any other
        /// code, 501 included, is a failure. The type-specific helpers below follow this pattern.
        /// </summary>
        public static void SaveDocumentExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.Document, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.DocumentExportSuccess++;
            } else {
                statistics.DocumentExportFailure++;
            }
        }

        /// <summary>
        /// Import twin of the document export helper; like every import helper here, it attaches no
        /// FailedItemRetry.
        /// </summary>
        public static void SaveDocumentImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId),
                itemId, userId, MessageType.Document, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.DocumentImportSuccess++;
            } else {
                statistics.DocumentImportFailure++;
            }
        }

        /// <summary>
        /// Calendar results are stored under the Appointment type, so they share the appointment
        /// counters here and in Save.
        /// </summary>
        public static void SaveCalendarExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.Appointment, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.AppointmentExportSuccess++;
            } else {
                statistics.AppointmentExportFailure++;
            }
        }

        public static void SaveCalendarImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId),
                itemId, userId, MessageType.Appointment, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.AppointmentImportSuccess++;
            } else {
                statistics.AppointmentImportFailure++;
            }
        }

        /// <summary>
        /// Contacts follow the same pattern, and the stored type is Contact.
        /// </summary>
        public static void SaveContactExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.Contact, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.ContactExportSuccess++;
            } else {
                statistics.ContactExportFailure++;
            }
        }

        public static void SaveContactImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId), itemId, userId, MessageType.Contact,
                details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.ContactImportSuccess++;
            } else {
                statistics.ContactImportFailure++;
            }
        }

        /// <summary>
        /// Group results use the Group type, which Save counts under the group totals.
        /// </summary>
        public static void SaveGroupExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.Group, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.GroupExportSuccess++;
            } else {
                statistics.GroupExportFailure++;
            }
        }

        public static void SaveGroupImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId), itemId, userId,
                MessageType.Group, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.GroupImportSuccess++;
            } else {
                statistics.GroupImportFailure++;
            }
        }

        /// <summary>
        /// Group members have only this export helper in the class; their import counts change only
        /// through SaveAlreadyMigratedResult.
        /// </summary>
        public static void SaveGroupMemberExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.GroupMember, details,
                ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.GroupMemberExportSuccess++;
            } else {
                statistics.GroupMemberExportFailure++;
            }
        }

        /// <summary>
        /// Other is the type for items outside the named categories, and it has its own counters on
        /// both sides.
        /// </summary>
        public static void SaveOtherExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code, FailedItemRetry failedItemRetry = null) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId) { FailedItem = failedItemRetry },
                itemId, userId, MessageType.Other, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.OtherExportSuccess++;
            } else {
                statistics.OtherExportFailure++;
            }
        }

        public static void SaveOtherImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId), itemId, userId, MessageType.Other, details,
                ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.OtherImportSuccess++;
            } else {
                statistics.OtherImportFailure++;
            }
        }

        public static void SaveChatMessageImportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultImport(configuration, userId), itemId, userId,
                MessageType.ChatMessage, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.ChatMessageImportSuccess++;
            } else {
                statistics.ChatMessageImportFailure++;
            }
        }

        /// <summary>
        /// Unlike the other export helpers, this one takes no FailedItemRetry, so FailedItem is not
        /// set here.
        /// </summary>
        public static void SaveChatMessageExportResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            string details, Exception ex, int code) {
            SaveGenericResult(statistics,
                new ItemResultExport(configuration, userId), itemId, userId,
                MessageType.ChatMessage, details, ex, code);

            if (code == RESULT_SUCCESS || code == RESULT_SUCCESS_EXISTS) {
                statistics.ChatMessageExportSuccess++;
            } else {
                statistics.ChatMessageExportFailure++;
            }
        }

        /// <summary>
        /// Records an item skipped because it was migrated before. An export record and an import
        /// record are both written with the same id, with code 201 when success is true or 500
        /// otherwise, and with message as Details. Each record goes through Save, so the process
        /// totals rise on both sides as well.
        /// </summary>
        public static void SaveAlreadyMigratedResult(Configuration configuration, IUserStatistics statistics, string itemId, string userId,
            MessageType type, bool recordDocumentExport = true, bool success = true, string message = "Already Migrated")
        {
            // No exception is passed, so Reason becomes Already Exists for 201, or empty for 500.
            SaveGenericResult(statistics, new ItemResultExport(configuration, userId),
                itemId, userId, type, message, null,
                success ? RESULT_SUCCESS_EXISTS : RESULT_FAILURE);

            SaveGenericResult(statistics, new ItemResultImport(configuration, userId),
                itemId, userId, type, message, null,
                success ? RESULT_SUCCESS_EXISTS : RESULT_FAILURE);

            // Export and import user counters move together. Folder, SiteMetadata and GoogleSpace
            // have no case here and change no user counter.
            switch (type)
            {
                case MessageType.Appointment:
                    if (success)
                    {
                        statistics.AppointmentExportSuccess++;
                        statistics.AppointmentImportSuccess++;
                    }
                    else
                    {
                        statistics.AppointmentExportFailure++;
                        statistics.AppointmentImportFailure++;
                    }
                    break;
                case MessageType.Contact:
                    if (success)
                    {
                        statistics.ContactExportSuccess++;
                        statistics.ContactImportSuccess++;
                    }
                    else
                    {
                        statistics.ContactExportFailure++;
                        statistics.ContactImportFailure++;
                    }
                    break;
                case MessageType.Group:
                    if (success)
                    {
                        statistics.GroupExportSuccess++;
                        statistics.GroupImportSuccess++;
                    }
                    else
                    {
                        statistics.GroupExportFailure++;
                        statistics.GroupImportFailure++;
                    }
                    break;
                case MessageType.GroupMember:
                    if (success)
                    {
                        statistics.GroupMemberExportSuccess++;
                        statistics.GroupMemberImportSuccess++;
                    }
                    else
                    {
                        statistics.GroupMemberExportFailure++;
                        statistics.GroupMemberImportFailure++;
                    }
                    break;
                case MessageType.Mail:
                    if (success)
                    {
                        statistics.EmailExportSuccess++;
                        statistics.EmailImportSuccess++;
                    }
                    else
                    {
                        statistics.EmailExportFailure++;
                        statistics.EmailImportFailure++;
                    }
                    break;
                case MessageType.Task:
                    if (success)
                    {
                        statistics.TaskExportSuccess++;
                        statistics.TaskImportSuccess++;
                    }
                    else
                    {
                        statistics.TaskExportFailure++;
                        statistics.TaskImportFailure++;
                    }
                    break;
                case MessageType.Other:
                    if (success)
                    {
                        statistics.OtherExportSuccess++;
                        statistics.OtherImportSuccess++;
                    }
                    else
                    {
                        statistics.OtherExportFailure++;
                        statistics.OtherImportFailure++;
                    }
                    break;
                case MessageType.Note:
                    if (success)
                    {
                        statistics.NoteExportSuccess++;
                        statistics.NoteImportSuccess++;
                    }
                    else
                    {
                        statistics.NoteExportFailure++;
                        statistics.NoteImportFailure++;
                    }
                    break;
                case MessageType.Document:
                    if (success)
                    {
                        // With recordDocumentExport false, only the import side is counted on the
                        // user statistics, although the two Save calls above still count both
                        // sides in the process totals.
                        if (recordDocumentExport)
                        {
                            statistics.DocumentExportSuccess++;
                        }

                        statistics.DocumentImportSuccess++;
                    }
                    else
                    {
                        if (recordDocumentExport)
                        {
                            statistics.DocumentExportFailure++;
                        }

                        statistics.DocumentImportFailure++;
                    }
                    break;
                case MessageType.ChatMessage:
                    if (success)
                    {
                        statistics.ChatMessageExportSuccess++;
                        statistics.ChatMessageImportSuccess++;
                    }
                    else
                    {
                        statistics.ChatMessageExportFailure++;
                        statistics.ChatMessageImportFailure++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills a prepared result and saves it with counters on. A null itemId is replaced by a
        /// new GUID. Without an exception, Reason comes from the code: 201 gives Already Exists,
        /// 200 gives Created, 501 gives Warning, and anything else gives empty. The statistics
        /// argument is not read here; callers bump their own counters afterwards.
        /// </summary>
        public static void SaveGenericResult(IUserStatistics statistics, ItemResult itemResult, string itemId, string userId, MessageType type,
            string details, Exception ex, int code) {
            if (itemId == null) {
                itemResult.Id = Guid.NewGuid().ToString();
            } else {
                itemResult.Id = itemId;
            }

            itemResult.UserId   = userId;
            itemResult.Code     = code;

            if (ex == null) {
                if (code == RESULT_SUCCESS_EXISTS) {
                    itemResult.Reason = STATUS_ALREADY_EXISTS;
                } else if (code == RESULT_SUCCESS) {
                    itemResult.Reason = STATUS_CREATED;
                } else if (code == RESULT_WARNING) {
                    itemResult.Reason = STATUS_WARNING;
                } else {
                    itemResult.Reason = string.Empty;
                }
            } else {
                // The += reads the already processed Reason and assigns again, so the replacements
                // and the cap run a second time on the joined text. For example, outer 'Timeout'
                // and inner 'Connection reset' give 'Timeout - Connection reset'. If 'Timeout'
                // matched a replacement, the result is that Value plus ' - Connection reset',
                // unless the joined text matches a replacement again.
                itemResult.Reason = ex.Message;
                if (ex.InnerException != null) {
                    itemResult.Reason += " - " + ex.InnerException.Message;
                }
            }

            // Type is set after Reason, so the Reason rules above do not depend on it; Save reads
            // it for the counters.
            itemResult.DetailedType  = type.ToString();
            itemResult.Details = details;
            // Save(true) also updates the process totals, because incrementImportedItem keeps its
            // default of true.
            itemResult.Save(true);
        }

        /// <summary>
        /// Writes a failed export record directly, without SaveGenericResult. The given string is
        /// the Reason as is, after replacements, and becomes empty when null; Details is empty. A
        /// null id gets a Folder_&lt;guid&gt;_SVP_INTERNAL id.
        /// </summary>
        public static void RecordItemExportFailure(Configuration configuration, string id, string userId,
            MessageType type, string ex, IUserStatistics stats, FailedItemRetry failedItemRetry = null) {
            var itemResult = new ItemResultExport(configuration, userId) {
                                                                             Id = id ?? $"Folder_{Guid.NewGuid().ToString()}_SVP_INTERNAL",
                                                                             UserId = userId,
                                                                             DetailedType = type.ToString(),
                                                                             Code = ItemResult.RESULT_FAILURE,
                                                                             Reason = ex,
                                                                             Details = string.Empty,
                                                                             FailedItem = failedItemRetry
                                                                         };

            // Only these eight types touch the user counters. Other, GroupMember, ChatMessage and
            // the remaining types are saved without a per-user count.
            switch (type) {
            case MessageType.Appointment:
                stats.AppointmentExportFailure++;
                break;
            case MessageType.Contact:
                stats.ContactExportFailure++;
                break;
            case MessageType.Folder:
                stats.FolderExportFailure++;
                break;
            case MessageType.Group:
                stats.GroupExportFailure++;
                break;
            case MessageType.Mail:
                stats.EmailExportFailure++;
                break;
            case MessageType.Task:
                stats.TaskExportFailure++;
                break;
            case MessageType.Document:
                stats.DocumentExportFailure++;
                break;
            case MessageType.Note:
                stats.NoteExportFailure++;
                break;
            }

            // Saving comes after the counter update, so the user count has already risen if Save
            // throws.
            itemResult.Save(true);
        }
    }
}
