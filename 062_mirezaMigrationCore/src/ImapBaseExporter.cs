/*
 * Exports a user's mail from an IMAP server folder by folder and hands each new message to an item
 * exporter that a subclass supplies. ProcessFolders logs in and lets ListFolders sort the server's
 * LIST response into _specialFolders and _normalFolders. It then selects each folder, searches it
 * with the configured date filter and walks the results from last to first. For each message the
 * header is fetched and checked first (Message-ID, date range, migration history, destination
 * monitor), and only then is the full MIME body downloaded and passed to ProcessFullMessage. All
 * calls share one ImapWrapper connection, and _selectedMailbox is kept so that Reconnect, which
 * every retry path uses, reselects the same folder before stored message numbers are used again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Chilkat;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Interfaces;
using NLog;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Subclasses supply the host, retry limit, exception type, authentication and per-item
    /// exporter, while folder and message traversal lives here. The connection, selected folder,
    /// counters and id set are instance state that every method reads and writes.
    /// </summary>
    public abstract class ImapBaseExporter : IDisposable
    {
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        protected readonly UserStatistics _statistics;
        protected readonly IImportMonitor _monitor;
        /// <summary>
        /// When false, InitialiseImap ignores the configured SSL, port and timeouts and uses SSL on
        /// port 993.
        /// </summary>
        protected readonly bool _useValuesFromConfig;
        /// <summary>
        /// GetMessageId may make up an id for a header without a Message-ID only when this is true
        /// and Configuration.ImapAutoMessageIds is also set.
        /// </summary>
        protected readonly bool _autoGenerateMessageIds;
        /// <summary>
        /// Reconnect replaces this rather than reusing it: DisconnectAndDisposeImap sets it to null
        /// after a clean shutdown, and InitialiseImap creates a new instance.
        /// </summary>
        protected ImapWrapper _imap;
        /// <summary>
        /// The last folder SelectMailbox opened successfully. CheckLogin reselects it after a
        /// reconnect, because the numbers in a search result only mean something inside that
        /// folder.
        /// </summary>
        protected string _selectedMailbox;
        /// <summary>
        /// Counts items whose exporter Save returned true; items the exporter reports as already
        /// processed do not add to it.
        /// </summary>
        protected int _savedCount;
        /// <summary>
        /// Holds the composite ids (Message-ID|||import name) already handed to an exporter in this
        /// run, so the same message found in a second folder is skipped.
        /// </summary>
        protected readonly HybridSet<string> _exportedIds = new HybridSet<string>(false);
        /// <summary>
        /// Maps folder name to type and is filled by ListFolders for folders that matched no
        /// special type, so every value added here is None.
        /// </summary>
        protected readonly Dictionary<string, ImapSpecialFolderType> _normalFolders = new Dictionary<string, ImapSpecialFolderType>();
        /// <summary>
        /// Maps type to server folder name. The constructor replaces it with the service's
        /// mappings, and ListFolders then adds to it or overwrites entries.
        /// </summary>
        protected readonly Dictionary<ImapSpecialFolderType, string> _specialFolders = new Dictionary<ImapSpecialFolderType, string>();
        /// <summary>
        /// Holds the SPECIAL-USE attribute text that GetSpecialFolderType looks for in each LIST
        /// line; the first entry found in a line decides the folder type.
        /// </summary>
        protected readonly ReadOnlyDictionary<ImapSpecialFolderType, string> _specialUseFolders =
            new ReadOnlyDictionary<ImapSpecialFolderType, string>(
                new Dictionary<ImapSpecialFolderType, string>
                {
                    {ImapSpecialFolderType.All, @"\All"},
                    {ImapSpecialFolderType.Drafts, @"\Drafts"},
                    {ImapSpecialFolderType.SentItems, @"\Sent"},
                    {ImapSpecialFolderType.Deleted, @"\Junk"}
                });

        /// <summary>
        /// Set by TestForImapServerSpecialUseFlag from its probe response.
        /// </summary>
        protected bool _hasSpecialUse;
        private static readonly Logger Log = NLog.LogManager.GetLogger("ImapBaseExporter");

        /// <summary>
        /// Configuration, user configuration and the special-folder service must not be null.
        /// Statistics and monitor are stored without checks, and ProcessFolders later rejects a
        /// null statistics. The IMAP object is created here but not connected; connecting and
        /// logging in happen later, in Login or CheckLogin.
        /// </summary>
        public ImapBaseExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics statistics, IImportMonitor monitor, IImapSpecialFolderService specialFolderService, bool useValuesFromConfig, bool autoGenerateMessageIds)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            _statistics = statistics;
            _monitor = monitor;
            _useValuesFromConfig = useValuesFromConfig;
            _autoGenerateMessageIds = autoGenerateMessageIds;

            if (specialFolderService == null)
            {
                throw new ArgumentNullException(nameof(specialFolderService));
            }

            // The dictionary returned by GetMappings becomes _specialFolders itself, so the later
            // additions and replacements made by ListFolders go into that instance.
            _specialFolders = specialFolderService.GetMappings();
            InitialiseImap();
        }

        protected abstract string ImapHostName { get; }
        protected abstract int MaxRetryCount { get; }

        protected abstract Exception GetExporterException(string errorMessage);

        protected abstract bool AuthenticateImap(string user);

        protected abstract IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType);

        /// <summary>
        /// Connect to source imap server and list available folders
        /// </summary>
        /// <returns></returns>
        public virtual List<string> TestConnection()
        {
            // Login returns false instead of throwing when the server reply does not confirm the
            // login, so the last response is put into the exception.
            if (!Login(_userConfiguration.ExportName))
            {
                throw GetExporterException("Unable to authenticate Imap client - response=" + _imap.LastResponse);
            }

            // Returns every folder name parsed from LIST, including non-selectable and excluded
            // folders that are never queued for export.
            return ListFolders();
        }

        public virtual void ProcessFolders()
        {
            Log.Debug("ProcessFolders");

            // to fix intermittent null reference exception
            if (_statistics == null)
            {
                string errorMessage = "ProcessServerMessage failed - statistics is null";
                Log.Warn(errorMessage);
                throw GetExporterException(errorMessage);
            }

            if (!Login(_userConfiguration.ExportName))
            {
                string errorMessage = "ProcessServerMessage failed - Unable to authenticate Imap client- response=" + _imap.LastResponse;
                Log.Warn(errorMessage);
                throw GetExporterException(errorMessage);
            }

            // Must run before the two passes below, because it is what fills _specialFolders and
            // _normalFolders from the server.
            ListFolders();
            _statistics.UpdateStatus("Migration To G Suite", MigrationState.InProgress);

            // Special folders are processed first, then custom folders. Both maps are copied to
            // lists, and the custom map is flipped to (None, name) pairs so that one method can
            // handle both.
            ProcessAllSpecialFolders(_specialFolders.ToList().Select(kvp => new KeyValuePair<ImapSpecialFolderType, string>(kvp.Key, kvp.Value)).ToList());
            ProcessAllSpecialFolders(_normalFolders.ToList().Select(v => new KeyValuePair<ImapSpecialFolderType, string>(v.Value, v.Key)).ToList());

            if (_monitor != null)
            {
                // After all folders are done, the monitor is given the ids that CheckImport
                // recorded along the way.
                _monitor?.ProcessStoredIds(_statistics, MessageType.Mail);
            }
            Log.Debug("ProcessFolders - complete");
        }

        #region IDisposable Support

        /// <summary>
        /// After a clean disconnect _imap is null, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_imap != null)
            {
                Log.Trace("Dispose: Disconnecting imap server");
                DisconnectAndDisposeImap();
                Log.Trace("Dispose: imap server is disconnected");
            }
        }

        #endregion IDisposable Support

        /// <summary>
        /// Must run before any connection attempt. PeekMode is set in both branches so that
        /// fetching messages does not mark them as seen on the server.
        /// </summary>
        protected void InitialiseImap()
        {
            _imap = new ImapWrapper();
            if (_useValuesFromConfig)
            {
                _imap.UnlockComponent("CHILKAT_UNLOCK_CODE");
                _imap.PeekMode = true;
                _imap.Ssl = _configuration.ImapSSL;
                _imap.Port = _configuration.ImapServerPort;
                _imap.ConnectTimeout = _configuration.ImapServerConnectTimeout;
                _imap.ReadTimeout = _configuration.ImapServerReadTimeout;
            }
            else
            {
                _imap.UnlockComponent("CHILKAT_UNLOCK_CODE");
                _imap.PeekMode = true;
                _imap.Ssl = true;
                _imap.Port = 993;
            }
        }

        /// <summary>
        /// Logs out, disconnects and disposes in that order, and swallows any exception. _imap is
        /// cleared only when all three steps succeed, so callers must not assume it is null
        /// afterwards.
        /// </summary>
        protected void DisconnectAndDisposeImap()
        {
            try
            {
                _imap.Logout();
                _imap.Disconnect();
                _imap.Dispose();
                _imap = null;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Resolves ImapHostName to an IP address and connects to that address instead of the name.
        /// </summary>
        protected virtual void ConnectImap()
        {
            Log.Debug("ConnectImap");
            string ipAddress = HostNameResolver.GetIPAddressFromHostName(ImapHostName);
            Log.Trace("Connecting to ip {ip} using hostname {hostname}", ipAddress, ImapHostName);
            this.ConnectImap(ipAddress);
        }

        protected void ConnectImap(string address)
        {
            // An empty result here means the host name could not be resolved to an address.
            if (string.IsNullOrEmpty(address))
            {
                throw this.GetExporterException("Address to connect to is empty or null: " + address);
            }

            if (!this._imap.Connect(address))
            {
                string error = "Unable to connect to imap server: " + address + ": " + StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);
                Log.Warn(error);
                throw this.GetExporterException(error);
            }

            Log.Debug("ConnectImap - completed");
        }

        /// <summary>
        /// Used on retry paths. Unlike Login, it does not check the response text or probe for
        /// SPECIAL-USE, and it throws instead of returning false. With selectMailbox true it
        /// reopens _selectedMailbox, which SelectMailbox itself retries.
        /// </summary>
        protected void CheckLogin(string userName, bool selectMailbox = true)
        {
            if (!_imap.IsConnected())
            {
                ConnectImap();
            }

            if (!_imap.IsLoggedIn())
            {
                AuthenticateImap(userName);
            }

            if (!_imap.IsLoggedIn())
            {
                throw GetExporterException("Unable to authenticate Imap client");
            }

            if ((selectMailbox) && !string.IsNullOrEmpty(_selectedMailbox))
            {
                if (!SelectMailbox(_selectedMailbox))
                {
                    throw GetExporterException("SelectMailbox(_selectedMailbox) failed");
                }
            }
        }

        /// <summary>
        /// Builds a fresh connection: a short pause, teardown, a new ImapWrapper with the same
        /// settings, then a new login as the export user.
        /// </summary>
        protected void Reconnect(bool selectMailbox = true)
        {
            Log.Debug("Reconnect");
            Thread.Sleep(100);
            DisconnectAndDisposeImap();
            InitialiseImap();
            CheckLogin(_userConfiguration.ExportName, selectMailbox);
            Log.Debug("Reconnect - complete");
        }

        /// <summary>
        /// Returns true at once when already logged in. Otherwise it connects if needed and probes
        /// for SPECIAL-USE before authenticating. Success requires both IsLoggedIn and a last
        /// response containing one of two login phrases; the return value of AuthenticateImap is
        /// not used.
        /// </summary>
        protected bool Login(string userName)
        {
            Log.Debug("Login");
            if (_imap.IsLoggedIn())
            {
                Log.Debug("Login - _imap.IsLoggedIn() is true", _imap.LoggedInUser);
                return true;
            }

            if (!_imap.IsConnected())
            {
                ConnectImap();
            }

            // The probe goes out on the connection before authentication, so its reply is read
            // before login.
            this.TestForImapServerSpecialUseFlag();

            if (!_imap.IsLoggedIn())
            {
                this.AuthenticateImap(userName);
                Log.Debug("Login - _imap.IsLoggedIn(): {IsLoggedIn} | _imap.LastResponse {LastResponse}", _imap.IsLoggedIn(), _imap.LastResponse);
            }

            bool success = (_imap.LastResponse.Contains("Login completed") || _imap.LastResponse.Contains("Logged in")) && _imap.IsLoggedIn();

            Log.Debug("Login - complete - returning success: {0}", success);

            return success;
        }

        /// <summary>
        /// Sends a raw command and sets _hasSpecialUse to true only when the reply contains the
        /// given error text; nothing here ever sets it back to false.
        /// </summary>
        private void TestForImapServerSpecialUseFlag()
        {
            string specialUseResponse = this._imap.SendRawCommand("DUMMY SPECIAL-USE");
            Log.Info("ImapServer: SPECIAL-USE Not Found? {Response}", specialUseResponse);

            if (specialUseResponse.IndexOf("BAD Command unrecognized/login please") > -1)
            {
                this._hasSpecialUse = true;
            }
        }

        /// <summary>
        /// Runs the per-message steps in order: header and filters, memory check, history and
        /// destination checks. Only a message that passes all of them and does not already exist is
        /// downloaded in full. Helpers record the failures and this method returns normally, so one
        /// bad message does not stop the folder.
        /// </summary>
        protected virtual void ProcessServerMessage(global::Chilkat.MessageSet messageSet, int index, ImapSpecialFolderType specialFolder, string folderName)
        {
            if (this.IsMessageValid(messageSet, index, out string messageId))
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, Log, messageId);
                IInternalMailMessage internalMessage = this.GetInternalMailMessage(messageId);

                if (internalMessage != null)
                {
                    if (!internalMessage.Exists())
                    {
                        byte[] mailByteArray = this.TryDownloadMessage(messageSet, index, messageId);
                        // A failed download yields null, which SendMessageToProcess logs and
                        // skips. Labels are null and the start time is the current time.
                        this.SendMessageToProcess(mailByteArray, specialFolder, folderName, messageId, null, DateTime.Now);
                    }
                    else
                    {
                        Log.Debug("IMAP message already exists in target: {MessageId}", messageId);
                    }
                }
            }
        }

        // This is NOT thread safe
        protected virtual void ProcessFullMessage(IInternalMailMessage mail, ImapSpecialFolderType specialFolder, string folderName, string messageId, List<string> labels, DateTime startTime)
        {
            Log.Debug("ProcessFullMessage {0}, folder : {1}", messageId, folderName);
            // itemId becomes Message-ID|||import name, the same composite id
            // GetInternalMailMessage builds, e.g. <a@b>|||user1. The raw messageId is still what
            // the exporter receives.
            string itemId = messageId;
            ItemResultExport itemResultExport = new ItemResultExport(this._configuration, this._userConfiguration.ImportName);

            try
            {
                var sentDate = mail.GetDateTime();
                itemResultExport.UserId = this._userConfiguration.ImportName;
                itemResultExport.Details = string.Format("Message Date: {0}, Subject: {1}", sentDate, mail.Subject);
                itemResultExport.DetailedType = MessageType.Mail.ToString();

                itemId += $"|||{this._userConfiguration.ImportName}";
                Log.Debug("ProcessFullMessage: {itemId}", itemId);
                itemResultExport.Id = itemId;

                // A second occurrence of the same composite id in this run, such as the same
                // message in two folders, stops here with no result saved and no counter changed.
                if (!_exportedIds.Add(itemId))
                {
                    Log.Debug("ProcessFullMessage - skipping gmail dup - contains itemId: {0}", itemId);
                    return;
                }

                // save stays true when the item is processed and saved, or when the exporter
                // reports it as already processed. It becomes false if ProcessMailMessage or Save
                // fails, and then no success result is written.
                var save = true;

                using (var itemExporter = this.GetItemExporter(this._configuration, this._userConfiguration, itemId, MessageType.Mail))
                {
                    if (!itemExporter.ItemHasBeenProcessed(this._userConfiguration.ImportName))
                    {
                        if (itemExporter.ProcessMailMessage(mail, specialFolder, folderName, messageId, this._statistics))
                        {
                            if (itemExporter.Save(this._statistics))
                            {
                                this._savedCount++;
                            }
                            else
                            {
                                save = false;
                            }
                        }
                        else
                        {
                            save = false;
                        }
                    }
                    else
                    {
                        // An already-processed item is still saved below with code 201 and counted
                        // as an export success.
                        itemResultExport.Code = 201;
                        itemResultExport.Reason = "Duplicate email address found in imap folders";
                    }

                    if (save)
                    {
                        itemResultExport.Save(true);
                        this._statistics.EmailExportSuccess++;

                        // store exported message details in case of an import error
                        if (_monitor != null)
                        {
                            // OriginalSize is read from the exporter inside the using block,
                            // before the exporter is disposed.
                            this._monitor?.CheckImport(itemId, itemExporter.OriginalSize, this._statistics, MessageType.Mail);
                        }
                    }
                }
            }
            catch (ImportThreadException)
            {
                // don't log here
                throw;
            }
            catch (Exception e)
            {
                // Any other exception counts one failure and writes an error result for this item
                // without rethrowing, so the folder loop goes on. ImportThreadException is
                // rethrown above without this bookkeeping.
                this._statistics.EmailExportFailure++;
                ItemExporterBase.SaveItemError(itemResultExport, itemId, MessageType.Mail, e, null);
            }
        }

        /// <summary>
        /// Parses the raw LIST response line by line and extracts the folder name from each
        /// untagged line. Non-selectable and excluded folders are listed but not queued. Inbox, in
        /// any case, becomes the Inbox special folder. A SPECIAL-USE attribute maps the folder to
        /// that type and overrides any earlier mapping. Any other folder that is not already a
        /// special folder becomes a custom folder. Throws when the server returns nothing.
        /// </summary>
        protected virtual List<string> ListFolders()
        {
            Log.Debug("Listing folders ...");
            string folderName;
            List<string> folders = new List<string>();

            // Returns the raw response text, which is parsed line by line below. Reference "" and
            // mailbox * list every folder (RFC 3501).
            string xlist = this._imap.SendRawCommand("LIST \"\" *");
            if (!string.IsNullOrWhiteSpace(xlist))
            {
                // The split drops blank lines, and the prefix check that follows filters out the
                // tagged status line.
                string[] xlistEntries = xlist.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var xlistEntry in xlistEntries)
                {
                    Log.Debug(xlistEntry);

                    // prefix for response lines is * <space>
                    if (!xlistEntry.StartsWith(@"* "))
                    {
                        Log.Trace("ListFolders - invalid xlistEntry: {0}", xlistEntry);
                        continue;
                    }

                    folderName = this.GetFolderNameFromListEntry(xlistEntry);

                    // abort if folder name not found
                    if (string.IsNullOrEmpty(folderName))
                    {
                        Log.Trace("ListFolders - empty responseValue folder name, xlistEntry: {0}", xlistEntry);
                        continue;
                    }

                    // The folder is added before the NoSelect and exclusion checks, so the
                    // returned list contains those folders too.
                    folders.Add(folderName);

                    // ignore non-selectabel folders i.e. NoSelect
                    if (xlistEntry.Contains("NoSelect"))
                    {
                        Log.Trace("ListFolders - noselect entry found: {0}", xlistEntry);
                        continue;
                    }

                    // skip if currently defined as ignored
                    if (this._configuration.ExcludedFolders.Contains(folderName))
                    {
                        // Matches exact names only; entries ending in ... are applied as wildcards
                        // later, in ImapFolderHelper.AllowFolderMigration.
                        Log.Trace("ListFolders - ignoring excluded folderName: {0}", folderName);
                        continue;
                    }

                    if (folderName.Equals("Inbox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.Trace("ListFolders - inbox: {0}", folderName);
                        if (this._specialFolders.ContainsKey(ImapSpecialFolderType.Inbox))
                        {
                            // The stored name is always the literal Inbox, whatever casing the
                            // server used.
                            this._specialFolders[ImapSpecialFolderType.Inbox] = "Inbox";
                        }
                        else
                        {
                            this._specialFolders.Add(ImapSpecialFolderType.Inbox, "Inbox");
                        }
                        continue;
                    }

                    // Searches the whole LIST line, attributes included; for example, * LIST
                    // (\Sent \HasNoChildren) "/" "Sent" gives SentItems.
                    var specialFolderType = this.GetSpecialFolderType(xlistEntry);

                    // if the folder has been set using special use use these over the name identified mapping
                    if (specialFolderType != ImapSpecialFolderType.None)
                    {
                        if (!this._specialFolders.ContainsKey(specialFolderType))
                        {
                            this._specialFolders.Add(specialFolderType, folderName);
                            Log.Trace("ListFolders - special type added {Type} = {Folder}", specialFolderType, folderName);
                        }
                        else
                        {
                            this._specialFolders[specialFolderType] = folderName;
                            Log.Trace("ListFolders - special type replaced {Type} = {Folder}", specialFolderType, folderName);
                        }
                    }
                    else if (!this.TestFolderIsSpecial(folderName) && (!this._normalFolders.ContainsKey(folderName)))
                    {
                        // Reached only when the folder has no SPECIAL-USE attribute, is not
                        // already a special folder name (compared case-insensitively) and is not
                        // yet in the map.
                        this._normalFolders.Add(folderName, ImapSpecialFolderType.None);
                        Log.Trace("ListFolders - custom folder added: {Folder}", folderName);
                    }
                }
            }
            else
            {
                throw GetExporterException("ListFolders - unable to get folders from server: " + StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText));
            }

            Log.Debug("ListFolders - complete");

            return folders;
        }

        /// <summary>
        /// Runs the configured date search in the selected folder. On an exception or a null result
        /// it reconnects, which reselects the folder, and calls itself with retryCount + 1. It
        /// throws once a failure happens with retryCount above MaxRetryCount, so MaxRetryCount 3
        /// allows up to five searches (retryCount 0 to 4). The folder argument is only logged.
        /// </summary>
        protected global::Chilkat.MessageSet GetSearchMessageSet(string folder, int retryCount = 0)
        {
            MessageSet messageSet = null;

            try
            {
                string filter = this._configuration.ToImapFilterString();
                Log.Debug("GetSearchMessageSet: folder = {Folder}, filter = {Filter}", folder, filter);
                // The false argument asks for sequence numbers rather than UIDs, and the fetch
                // calls in DownloadHeader and DownloadMessage also pass false, so the ids are read
                // the same way.
                messageSet = this._imap.Search(filter, false);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "GetSearchMessageSet - search filter caused error, defaulting to manual filtering");
                messageSet = null;
            }

            if (messageSet == null)
            {
                string errorMessage = StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);

                if (retryCount > this.MaxRetryCount)
                {
                    throw this.GetExporterException("GetSearchMessageSet failed - " + errorMessage);
                }

                Log.Warn("GetSearchMessageSet Failed - will retry connection - {0}", errorMessage);

                this.Reconnect();

                return this.GetSearchMessageSet(folder, retryCount + 1);
            }

            return messageSet;
        }

        /// <summary>
        /// Makes up to MaxRetryCount + 1 attempts, e.g. four for MaxRetryCount 3, with
        /// RetryHelper.Backoff between them. _selectedMailbox changes only when an attempt
        /// succeeds.
        /// </summary>
        protected bool SelectMailbox(string folderName)
        {
            Log.Debug("SelectMailbox: {FolderName} - NUMMESSAGES: {NumMessages}", folderName, _imap.NumMessages);
            int retryCount = 0;
            bool success = false;

            while ((success = _imap.SelectMailbox(folderName)) == false && retryCount < MaxRetryCount)
            {
                Log.Debug("Select mailbox failed: {0} error: {1}", folderName, _imap.LastResponse);

                RetryHelper.Backoff(retryCount++, 200, 20000);

                if (!_imap.IsConnected() || !_imap.IsLoggedIn())
                {
                    // selectMailbox false stops CheckLogin from calling back into SelectMailbox
                    // while this loop is still retrying.
                    Reconnect(selectMailbox: false);
                }
            }

            Log.Debug("SelectMailbox: Selected mailbox: {0} - NUMMESSAGES: {1}", folderName, _imap.NumMessages);

            if (success)
            {
                _selectedMailbox = folderName;
            }

            return success;
        }

        /// <summary>
        /// Fetches only the headers of the message at index, using the same retry rule as
        /// GetSearchMessageSet plus a backoff before each reconnect. It either returns a non-null
        /// Email or throws.
        /// </summary>
        protected global::Chilkat.Email DownloadHeader(MessageSet newSet, int index, int retryCount = 0)
        {
            Email partialEmail = null;

            // Read before the try, so the same number is used on every retry, and after Reconnect
            // it is looked up again in the reselected folder.
            uint uid = this._imap.GetUid(newSet, index);

            try
            {
                partialEmail = this._imap.FetchSingleHeader(uid, false);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "DownloadHeader failed for uid {Uid}", uid);
                partialEmail = null;
            }

            if (partialEmail == null)
            {
                string errorMessage = StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);

                if (retryCount > this.MaxRetryCount)
                {
                    throw this.GetExporterException(string.Format("DownloadHeader failed for uid {0} - {1}", uid, errorMessage));
                }

                Log.Warn("DownloadHeader Failed for uid {Uid} - will retry connection - {ErrorMessage}", uid, errorMessage);
                RetryHelper.Backoff(retryCount, 200, 30000);
                this.Reconnect();

                return this.DownloadHeader(newSet, index, retryCount + 1);
            }

            return partialEmail;
        }

        // This is NOT thread safe
        protected byte[] DownloadMessage(MessageSet newSet, int index, int retryCount = 0)
        {
            // Uses the same retry pattern as DownloadHeader but for the full MIME bytes. If
            // FetchSingle returns null, GetMimeBinary throws, and the catch turns that into a
            // retry like any other failure.
            byte[] mailByteArray;
            uint uid = this._imap.GetUid(newSet, index);
            try
            {
                mailByteArray = this._imap.FetchSingle(uid, false).GetMimeBinary();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "DownloadMessage failed for uid {Uid}", uid);
                mailByteArray = null;
            }

            if (mailByteArray == null)
            {
                string errorMessage = StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);

                if (retryCount > this.MaxRetryCount)
                {
                    throw this.GetExporterException(string.Format("DownloadMessage failed for uid {0} - {1}", uid, errorMessage));
                }

                Log.Warn("DownloadMessage Failed for uid {Uid} - will retry connection - {ErrorMessage}", uid, errorMessage);

                // backoff before retrying
                RetryHelper.Backoff(retryCount, 200, 30000);
                this.Reconnect();

                return this.DownloadMessage(newSet, index, retryCount + 1);
            }

            return mailByteArray;
        }

        protected void ProcessMessages(MessageSet messageSet, ImapSpecialFolderType specialFolder, string folderName)
        {
            // Walks from the last result to the first. With 60 results, indices run from 59 down
            // to 0, memory is flushed at 50, 25 and 0 and once more after the loop, and each
            // message is followed by a 20 ms pause of the current thread.
            for (int index = messageSet.Count - 1; index > -1; index--)
            {
                this.ProcessServerMessage(messageSet, index, specialFolder, folderName);

                // gives garbage collector time to GABAGE COLLECT AND STAY FAST AS LONG AS POSSIBLE
                Thread.CurrentThread.Join(20);
                if ((index % 25) == 0)
                {
                    mireza.Migration.Core.MemoryUtils.FlushMemory(true);
                }
            }

            mireza.Migration.Core.MemoryUtils.FlushMemory(true);
        }

        /// <summary>
        /// Returns false and records a failure when the header cannot be fetched or has no usable
        /// Message-ID. Returns false without recording anything when the sent date is outside the
        /// configured range. messageId is null after the first failures but set when only the date
        /// check fails.
        /// </summary>
        protected bool IsMessageValid(global::Chilkat.MessageSet messageSet, int index, out string messageId)
        {
            messageId = null;
            Email partialEmail;
            try
            {
                partialEmail = this.DownloadHeader(messageSet, index, 0);
            }
            catch (Exception ex)
            {
                ItemResult.RecordItemExportFailure(this._configuration, null, this._userConfiguration.ImportName, MessageType.Mail, ex.Message, this._statistics, null);
                return false;
            }

            if (partialEmail == null)
            {
                var warning = string.Format("Error whilst downloading mail header index {0}", messageSet.GetId(index));
                Log.Warn(warning);
                ItemResult.RecordItemExportFailure(this._configuration, null, this._userConfiguration.ImportName, MessageType.Mail, warning, this._statistics, null);
                return false;
            }

            messageId = this.GetMessageId(partialEmail);
            if (messageId == null)
            {
                var warning = string.Format("Error missing message id {0}", messageSet.GetId(index));
                Log.Warn(warning);
                ItemResult.RecordItemExportFailure(this._configuration, null, this._userConfiguration.ImportName, MessageType.Mail, warning, this._statistics, null);
                return false;
            }

            DateTime dateTimeSent = partialEmail.GetEmailDateTimeFromChilkat(true);
            if (!MailFilter.CheckMailDateIsInRange(this._configuration, messageId, partialEmail.Subject, dateTimeSent))
            {
                // Filter message by date
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the target message with the composite id. It returns null after saving an
        /// already-migrated result when either the migration history or the destination monitor
        /// already knows that id. History is checked first, so the monitor is only asked about ids
        /// that have no history.
        /// </summary>
        protected IInternalMailMessage GetInternalMailMessage(string messageId)
        {
            var internalMessage = MailMessageFactory.Create(this._configuration, _userConfiguration.ImportName);
            internalMessage.Id = messageId + $"|||{this._userConfiguration.ImportName}";
            internalMessage.MessageId = messageId;
            internalMessage.UserId = this._userConfiguration.ImportName;

            var dependencyResult = DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this._configuration, this._userConfiguration.ImportName, internalMessage.Id);

            if (dependencyResult)
            {
                Log.Debug("SKIPPING IMAP MESSAGE - already processed in dependecy manager {Id}", internalMessage.Id);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, this._statistics, internalMessage.Id, _userConfiguration.ImportName, MessageType.Mail, true, true, "Already migrated - dependency processed");
                return null;
            }
            else
            {
                bool hadItem = _monitor.HadDestinationItem(MessageType.Mail, internalMessage.Id);

                if (hadItem)
                {
                    Log.Debug("SKIPPING IMAP MESSAGE - already processed in destination monitor - {Id}", internalMessage.Id);
                    ItemResult.SaveAlreadyMigratedResult(this._configuration, this._statistics, internalMessage.Id, _userConfiguration.ImportName, MessageType.Mail, true, true, "Already migrated - destination processed");
                    return null;
                }
            }

            return internalMessage;
        }

        /// <summary>
        /// Turns exhausted download retries into a recorded export failure and a null return
        /// instead of an exception.
        /// </summary>
        protected byte[] TryDownloadMessage(global::Chilkat.MessageSet messageSet, int index, string messageId)
        {
            Log.Debug("GetInternalMessage: DownloadMessage: {MessageId}", messageId);
            byte[] mailByteArray;
            try
            {
                mailByteArray = this.DownloadMessage(messageSet, index, 0);
            }
            catch (Exception ex)
            {
                ItemResult.RecordItemExportFailure(this._configuration, null, this._userConfiguration.ImportName, MessageType.Mail, ex.Message, this._statistics, null);
                return null;
            }
            return mailByteArray;
        }

        /// <summary>
        /// A missing Message-ID is replaced by a generated id only when both the configuration flag
        /// and the constructor flag are set. Otherwise null is returned, and IsMessageValid rejects
        /// the message.
        /// </summary>
        protected string GetMessageId(Email partialEmail)
        {
            string messageId = partialEmail.GetHeaderField("Message-ID");
            if (messageId == null && this._configuration.ImapAutoMessageIds && this._autoGenerateMessageIds)
            {
                messageId = MessageIdHelper.AutoGenerateId(partialEmail);
            }
            return messageId;
        }

        /// <summary>
        /// Takes everything after the last double quote and decodes it from IMAP modified UTF-7.
        /// For a quoted name the closing quote is dropped first, so ..."/" "Sent" gives Sent. For
        /// an unquoted name the start moves two characters past the delimiter's closing quote,
        /// skipping the quote and the space, so ..."/" Sent also gives Sent.
        /// </summary>
        protected string GetFolderNameFromListEntry(string xlistEntry)
        {
            // the * response has a form like
            // * LIST (\Sent \HasNoChildren) "/" "Sent"
            // * LIST (\HasChildren \Noselect) "/" "[Gmail]"
            // * LIST (\Trash \HasNoChildren) "/" "[Gmail]/Trash"

            string result = null;
            int increasePositionBy = 1;
            if (xlistEntry.EndsWith("\""))
            {
                result = xlistEntry.Substring(0, xlistEntry.Length - 1);
            }
            else
            {
                result = xlistEntry;
                increasePositionBy = 2;
            }

            string folderName = result.Substring(result.LastIndexOf('"') + increasePositionBy);

            return IMAPUTF7Decoder.Decode(folderName);
        }

        /// <summary>
        /// Only a non-empty byte array is parsed into a message and passed on. Null or empty input
        /// is logged and dropped, and no result is recorded here.
        /// </summary>
        protected virtual void SendMessageToProcess(byte[] mailByteArray, ImapSpecialFolderType specialFolder, string folderName, string messageId, List<string> labels, DateTime startTime)
        {
            // if mest.Body is zero, it means that there was an issue downloading it (for whatever reason) - do NOT save it
            // NOTE - there can be an empty Message-Id
            if ((mailByteArray != null) && mailByteArray.Any())
            {
                var mailMessage = MailMessageFactory.Create(this._configuration, this._userConfiguration.ImportName);
                mailMessage.SetFromMimeBytes(mailByteArray);
                ProcessFullMessage(mailMessage, specialFolder, folderName, messageId, labels, startTime);
            }
            else
            {
                Log.Warn("ProcessFullServerMessage - skipping empty message body, messageId: {0}", messageId);
            }
        }

        #region Special Folders Methods

        /// <summary>
        /// Matching is a case-insensitive substring test over the whole line, so the attribute can
        /// appear anywhere in it. None means no listed attribute was found.
        /// </summary>
        private ImapSpecialFolderType GetSpecialFolderType(string rawFolderName)
        {
            foreach (KeyValuePair<ImapSpecialFolderType, string> specialPair in this._specialUseFolders)
            {
                int startIndex = rawFolderName.IndexOf(specialPair.Value, StringComparison.OrdinalIgnoreCase);
                if (startIndex > -1)
                {
                    return specialPair.Key;
                }
            }

            return ImapSpecialFolderType.None;
        }

        /// <summary>
        /// Skips empty names and folders that AllowFolderMigration refuses. A folder that cannot be
        /// selected gets a warning result and is skipped, while search failures beyond the retry
        /// limit propagate out of ProcessFolders.
        /// </summary>
        private void ProcessSpecialFolder(ImapSpecialFolderType specialFolderType, string serverImapFolderName)
        {
            if (string.IsNullOrEmpty(serverImapFolderName))
            {
                return;
            }

            if (!ImapFolderHelper.AllowFolderMigration(this._configuration, serverImapFolderName, this._specialFolders))
            {
                return;
            }

            Log.Debug("ProcessSpecialFolder - selecting folder: {SelectFolder}", serverImapFolderName);

            if (!this.SelectMailbox(serverImapFolderName))
            {
                string warningMessage = "ProcessSpecialFolder - unable to select folder " + serverImapFolderName + ": " + StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);
                Log.Warn(warningMessage);
                ItemResult.SaveExportWarning(this._configuration, this._statistics, null, MessageType.Folder, _userConfiguration.ImportName, warningMessage);
                return;
            }

            Log.Debug("ProcessSpecialFolder - selecting folder success");

            MessageSet resultSet;
            // The search result is disposed once every message in it has been processed.
            using (resultSet = this.GetSearchMessageSet(serverImapFolderName, 0))
            {
                Log.Debug($"ProcessSpecialFolder - GetSearchMessageSet result set count: {resultSet.Count}");
                this.ProcessMessages(resultSet, specialFolderType, serverImapFolderName);
            }

            Log.Debug("ProcessSpecialFolder - completed folder {0}", serverImapFolderName);
        }

        /// <summary>
        /// The list order is the processing order, and each pair holds the type and then the server
        /// folder name.
        /// </summary>
        private void ProcessAllSpecialFolders(List<KeyValuePair<ImapSpecialFolderType, string>> foldersPair)
        {
            foreach (var folderTuple in foldersPair)
            {
                this.ProcessSpecialFolder(folderTuple.Key, folderTuple.Value);
            }
        }

        /// <summary>
        /// Case-insensitive check against the current special folder names, so that a folder
        /// already mapped as special is not queued again as a custom folder.
        /// </summary>
        private bool TestFolderIsSpecial(string folderName)
        {
            foreach (string name in this._specialFolders.Values)
            {
                if (name.Equals(folderName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Special Folders Methods
    }
}
