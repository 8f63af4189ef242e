using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using mireza.Migration.Core;
using mireza.Common;
using Chilkat;
using System.Diagnostics;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Google.Export;
using NLog;
using Google.GData.Client;


namespace mireza.Migration.Google
{
    /// <summary>
    /// IMAP Exporter for GMAIL
    /// </summary>
    public class GMailImapExporter : ImapBaseExporter
    {
        #region Constants/members

        /// <summary>
        /// <para>XLIST(LIST) ALL Mail folder</para>
        /// Contains all incoming mail and mail sent to the customer (including Trash but not including Spam). This label is essentially "Archived".
        /// Mail delivered directly to Trash or Spam folder is not accessible through this label and will show up in Using this label With the SEARCH command lets the customer retrieve mail not listed in other labels.
        /// </summary>
        public const string LIST_FOLDER_ALLMAIL = "\\All";
        /// <summary>
        /// <para>XLIST Inbox folder</para>
        /// Contains all incoming mail not delivered directly to Trash or Spam (including mail that has been archived).
        /// </summary>
        public const string XLIST_FOLDER_INBOX = "\\Inbox";
        /// <summary>
        /// <para>XLIST Draft folder</para>
        /// Contains messages from the Draft folder.
        /// </summary>
        public const string XLIST_FOLDER_DRAFT = "\\Draft";
        /// <summary>
        /// <para>XLIST Sent folder</para>
        /// Contains messages in the mail sender outgoing mail ("Sent Mail") folder. This does not include messages sent through POP or mail sent from the user's email client.
        /// </summary>
        public const string XLIST_FOLDER_SENT = "\\Sent";
        /// <summary>
        /// <para>XLIST Starred folder</para>
        /// Contains messages with a star.
        /// </summary>
        public const string XLIST_FOLDER_STARRED = "\\Starred";
        /// <summary>
        /// <para>XLIST Trash folder</para>
        /// Contains messages that have been placed in the mail trash (trash folder).
        /// </summary>
        public const string XLIST_FOLDER_TRASH = "\\Trash";
        /// <summary>
        /// <para>XLIST Spam folder</para>
        /// Contains conversations from the spam folder. These conversations are not listed as part of the "All Mail" folder and do not respond to SEARCH queries unless the query is specifically directed to this folder (using Gmail's extensions to the SEARCH command).
        /// </summary>
        public const string XLIST_FOLDER_SPAM = "\\Spam";
        /// <summary>
        /// <para>XLIST Important folder</para>
        /// Contains all messages with an important marker.
        /// </summary>
        public const string XLIST_FOLDER_IMPORTANT = "\\Important";
        #endregion

        OAuth2Parameters _oauth2Parameters;
        /// <summary>
        /// Initializes a new instance of the <see cref="GMailImapExporter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userConfiguration">The user.</param>
        /// <param name="statistics">The statistics.</param>
        public GMailImapExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics statistics, IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor, new GMailImapSpecialFolderService(), false, false)
        {
            _oauth2Parameters = ServiceBase.BuildAuthParameters(_configuration, GoogleAddressUtil.GetEmail(userConfiguration, configuration, Core.Enums.Direction.Export), true, ServiceBase.GetMailScopes(_configuration, true));
        }


        /// <summary>
        /// Holds at most one entry, the All Mail folder name keyed by LIST_FOLDER_ALLMAIL.
        /// </summary>
        private readonly Dictionary<string, string> _folders = new Dictionary<string, string>();
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GMailImapExporter));

        /// <summary>
        /// Process local folders and items to Google user account to destination folders of Google Mail
        /// </summary>
        public override void ProcessFolders()
        {
            _logger.Debug("GMailImapExporter.ProcessFolders");

            // Login to GMail IMAP
            if (Login(this._userConfiguration.ExportName) == false)
            {
                _logger.Warn("User was not able to login. Last IMAP response: {0}", this._imap.LastResponse);
                throw new GoogleExporterException("It is not possible to login to Gmail IMAP user was not authenticated. " + _imap.LastResponse);
            }

            ListFolders();

            if (this._folders.ContainsKey(LIST_FOLDER_ALLMAIL))
            {
                _statistics.UpdateStatus("Processing local folders", MigrationState.InProgress);

                // Get Local Files to Import to target Google users
                ProcessLocalAllMailFolder();
            }

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(this._statistics, MessageType.Mail);
            }
        }

        protected override string ImapHostName
        {
            get
            {
                return CstHost.IMAP_GMAIL;
            }
        }


        /// <summary>
        /// IMAP gets intermittently unavailable. Need to retry this procedure until all the emails are received.
        /// Sometimes Google POP or IMAP server do not respond to all the requests.
        /// </summary>
        protected override int MaxRetryCount
        {
            get
            {
                return 3;
            }
        }

        protected override Exception GetExporterException(string errorMessage)
        {
            return new GoogleExporterException(errorMessage);
        }

        protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType)
        {
            return new global::mireza.Migration.Imap.ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }


        /// <summary>
        /// Authenticates the specified imap using OAuth for the User
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        protected override bool AuthenticateImap(string user)
        {
            // Always returns true; authentication failures surface as a GoogleExporterException,
            // never as false.
            AuthenticateOauthUser(ComputeHttpAuthorization(user));
            return true;
        }

        /// <summary>
        /// Gets the message from Cache or Server to be migrated/exported to target user
        /// </summary>
        /// <param name="set">The set.s</param>
        /// <param name="index">The index.</param>
        /// <param name="specialFolder">The special folder.</param>
        protected override void ProcessServerMessage(MessageSet set, int index, ImapSpecialFolderType specialFolder, string folderName)
        {
            DateTime itemStartTime = DateTime.Now;

            uint id = (uint)set.GetId(index);

            // Check the Regional Settings and skip the item if e-mail has been filtered to not be processed
            string receivedDate;
            // Skips this message if its not between a check period defined  at Regional Settings page
            if (!IsMessageValid(set, index, out receivedDate))
            {
                return;
            }

            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, receivedDate);

            List<string> labels = null;
            // For a partial folder selection, labels are read before the message is loaded, so
            // messages without an allowed label are skipped cheaply.
            if (_configuration.MigrationFolders != MigrationFolders.All)
            {
                // Gmail Specific: Get message IMAP UID based on Gmail X-GM-MSGID to fetch the labels
                labels = GetLabelsMessage(id, receivedDate);
                if (labels == null)
                {
                    return;
                }
            }

            IInternalMailMessage emailMessage = GetInternalMailMessage(receivedDate);

            // For an all-folder selection, labels are read after the cache lookup, but a null
            // result still skips the message.
            if (_configuration.MigrationFolders == MigrationFolders.All)
            {
                // if reach this point, sources folder to be migrated are all folder
                labels = GetLabelsMessage(id, receivedDate);
                if (labels == null)
                {
                    // already logged.
                    return;
                }
            }

            if (emailMessage == null)
                return; // Already logged

            // Only messages missing from the cache are downloaded; cached duplicates are just
            // logged.
            if (!emailMessage.Exists())
            {
                byte[] rawEmail = TryDownloadMessage(set, index, receivedDate);

                SendMessageToProcess(rawEmail, specialFolder, folderName, receivedDate, labels, itemStartTime);
            }
            else
            {
                _logger.Debug("Message {0} Already processed. Cached duplicate", receivedDate);
            }
        }

        /// <summary>
        /// Per-message errors are recorded and counted as failures here; only ImportThreadException
        /// reaches the caller.
        /// </summary>
        protected override void ProcessFullMessage(IInternalMailMessage emailMessage, ImapSpecialFolderType specialFolder, string folderName, string messageId, List<string> labels, DateTime startTime)
        {
            _logger.Debug("ProcessFullMessage()");

            string messageIdLog;

            ItemResultExport itemResult = new ItemResultExport(_configuration, _userConfiguration.ImportName);
            messageIdLog = messageId;
            try
            {
                itemResult.UserId = this._userConfiguration.ImportName;
                itemResult.Details = String.Format("Email Date:{0}, Subject:{1}", emailMessage.EmailDate, emailMessage.Subject);
                itemResult.DetailedType = MessageType.Mail.ToString();

                messageIdLog = emailMessage?.GetHeaderField("Message-Id");

                // A message with no Message-Id gets a random "NoId.{guid}" result id so the error
                // row can still be saved.
                if (messageIdLog == null)
                {
                    itemResult.Id = string.Format(CultureInfo.InvariantCulture, "NoId.{0}", Guid.NewGuid());
                    throw new GoogleExporterException("Missing Message-Id in the e-mail raw data");
                }

                // Has to append the user to the end of Message-Id to identity the item from the user
                messageIdLog = messageIdLog + "@" + this._userConfiguration.ImportName;
                _logger.Debug("The emailMessage.GetHeaderField('Message-Id') is: {0}", messageIdLog);

                itemResult.Id = messageIdLog;

                // HashSet.Add returns false for an id already seen in this run, so the second copy
                // is skipped without saving a result.
                if (_exportedIds.Add(messageIdLog) == false)
                {
                    _logger.Debug("The message: {0} already exists in the destination and is skipped.", messageIdLog);
                    return;
                }

                bool success = true;
                // Any error on processing the the item message-id is stored
                using (GMailItemExporter emailItemProcessor = new GMailItemExporter(_configuration, _userConfiguration, messageIdLog, MessageType.Mail, startTime))
                {
                    // An item processed in an earlier run is reported with code 201 and still
                    // counted as a success.
                    if (emailItemProcessor.ItemHasBeenProcessed(_userConfiguration.ImportName))
                    {
                        // already processed;
                        itemResult.Code = 201;
                        itemResult.Reason = "Email already created";
                    }
                    else
                    {
                        if (emailItemProcessor.ProcessMailMessage(emailMessage.GetMimeBinary(), labels, _statistics, GoogleExportEmailApi.Imap, false))
                        {
                            if (emailItemProcessor.Save(_statistics))
                            {
                                _savedCount++;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    // Result rows, success counts and monitor checks happen only when add and save
                    // both succeeded; otherwise no result row is written here.
                    if (success == true)
                    {
                        itemResult.Save();
                        _statistics.EmailExportSuccess++;
                        if (_monitor != null)
                        {
                            _monitor.CheckImport(messageIdLog, emailItemProcessor.OriginalSize, _statistics, MessageType.Mail);
                        }
                    }
                }
            }
            catch (ImportThreadException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // On error, increment the count statistics
                this._statistics.EmailExportFailure++;
                // In case of any exception the item is saved in the error table to be further analyzed.
                ItemExporterBase.SaveItemError(itemResult, messageIdLog, MessageType.Mail, ex);
            }
        }

        #region New Folders management

        /// <summary>
        /// Gets List of folders from the remote server that are allow to decrypt (migrate) to the User account in the context
        /// <remarks>IMAP Command: LIST "" *</remarks>
        /// </summary>
        /// <returns>List of folders retrieved from remote Gmail server.</returns>
        protected override List<string> ListFolders()
        {
            _logger.Debug("GMailImapExporter.ListFolders");
            const string COMMAND = "LIST \"\" *";
            var result = _imap.SendRawCommand(COMMAND);
            if (result != null)
            {
                var lines = result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var folder in lines)
                {
                    _logger.Debug(folder);

                    // * LIST (\HasNoChildren) "/" Draft
                    if (folder.StartsWith("* LIST ")
                        // Remove folders that are not allow to be selected
                        && !folder.Contains(@"\Noselect") &&
                         folder.Contains(LIST_FOLDER_ALLMAIL)
                        && !_folders.ContainsKey(LIST_FOLDER_ALLMAIL))
                    {
                        _folders.Add(LIST_FOLDER_ALLMAIL, GetFolderNameFromListEntry(folder));
                    }
                }
            }
            else
            {
                throw new GoogleExporterException("Gmail IMAP server returned null to LIST command IMAP, check IMAP is enabled " + StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText));
            }
            if (!_folders.ContainsKey(LIST_FOLDER_ALLMAIL))
            {
                throw new GoogleExporterException("Not possible to obtain X-LIST from IMAP server. Maybe the connection failed in the middle.");
            }

            _logger.Debug("Gmail IMAP folders listed successfully.");
            return null;
        }
        #endregion


        #region Process Specific Folders

        /// <summary>
        /// Processes the messages of the IMAP All Mail folder.
        /// </summary>
        private void ProcessLocalAllMailFolder()
        {
            var localAllMailFolderName =this._folders[LIST_FOLDER_ALLMAIL];
            _logger.Debug("ProcessAllMailFloder: {0}", localAllMailFolderName);

            if (!this.SelectMailbox(localAllMailFolderName))
            {
                string errorMessage = "Unable to Select the .\\All folder: " + localAllMailFolderName + "  on the local IMAP Server ."
                    + StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                _logger.Warn(errorMessage);
                throw new GoogleExporterException(errorMessage);
            }

            _logger.Debug("Selected .\\All folder for processing.");

            using (MessageSet messageSet = GetSearchMessageSet(localAllMailFolderName))
            {
                _logger.Debug("Count of .\\All messages to be migrated {0}.", messageSet.Count);

                ProcessMessages(messageSet, ImapSpecialFolderType.None, localAllMailFolderName);
            }
        }

        #endregion


        #region gmail specific

        /// <summary>
        /// Gets the Gmail Labels from IMAP server based on message UID
        /// </summary>
        /// <param name="uid">Message UID</param>
        /// <param name="folderId">Unique messageId</param>
        /// <returns>List of labels from the message UID the labels are prefixed with the ImapImportConstants.GMAIL_LABEL_PREFIX</returns>
        private List<string> GetLabelsMessage(uint uid, string folderId)
        {
            List<string> result = GetMessageLabels(uid).ToList();
                _logger.Debug("Labels found [{0}].", StringUtil.GetListString(result));

            // An unlabelled message gets an empty label so the allowed-label check can still
            // accept it, for example when empty means no folder.
            if (!CollectionGuards.ListHasItems(result))
            {
                result.Add(string.Empty);
            }

            if (!result.Any(IsAllowedLabel)) // Skip the message if no allowed label is found
            {
                _logger.Debug("Folder:{0} Skipped. No label was specified for migration. Labels: {1}",
                    folderId, StringUtil.GetListString(result));
                return null;
            }

            return result.Where(s=> !string.IsNullOrEmpty(s)).ToList() ; 
        }

        #region Labels

        /// <summary>
        /// Gets the message labels from Gmail IMAP server.
        /// </summary>
        /// <param name="uid">Message UID</param>
        /// <returns>List of labels from the message UID</returns>
        List<string> GetMessageLabels(uint uid)
        {
            var result = _imap.SendRawCommand(string.Format(CultureInfo.InvariantCulture,
                ImapConstants.COMMAND_TAG_GET_MESSAGE_LABELS_BY_UID, uid));
            if (result == null)
            {
                return new List<string>();
            }

            return result.ParseLabels();
        }

        #endregion

        #endregion

        #region OAUTH Authenticate

        /// <summary>
        /// Computes the XOAUTH2 authorization payload for the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        private string ComputeHttpAuthorization(string user)
        {

            // The Uri object is built and thrown away; only a malformed format would make it
            // throw.
            new Uri(String.Format(CultureInfo.InvariantCulture,ImapConstants.URL_SETTLE_XOAUTH2, _configuration.GoogleExportHttpScheme, user, _configuration.GoogleExportDomain));


            // Refreshes the service-account token only when it is missing or expired, in UTC.
            if (string.IsNullOrEmpty(_oauth2Parameters.AccessToken) || DateTime.UtcNow >= _oauth2Parameters.TokenExpiry)
            {
                GoogleTokenHelper gth = new GoogleTokenHelper(_configuration, Core.Enums.Direction.Export);
                global::Google.GData.Client.OAuthUtil.GetServiceAccountAccessToken(_oauth2Parameters, gth.OAuth2TokenIssued);
            }

            // \x01 separates the XOAUTH2 fields, and the string ends with two of them.
            char StandardDelimiter = '\x01';
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("user={0}", GoogleAddressUtil.GetEmail(user, _configuration, Core.Enums.Direction.Export));
            sb.Append(StandardDelimiter);

            sb.AppendFormat("auth=Bearer {0}", _oauth2Parameters.AccessToken);
            sb.Append(StandardDelimiter);
            sb.Append(StandardDelimiter);

            var result = sb.ToString();

            _logger.Debug("Authentication User: {0}", GoogleAddressUtil.GetEmail(user, _configuration, Core.Enums.Direction.Export));


            result = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(result));

            return result;
        }
        /// <summary>
        /// Authenticates the OAuth2 authorization payload in the IMAP Server.
        /// </summary>
        /// <exception cref="GoogleExporterException">When there is any error authenticating the User on Google IMAP Server</exception>
        private void AuthenticateOauthUser(string httpAuthorization)
        {
            string result = this._imap.SendRawCommand(
                ImapConstants.COMMAND_TAG_AUTHENTICATE_XOAUTH2 +
                httpAuthorization);


            if (result == null)
            {
                var errorMessage = "IMAP2.ConnectionError: " + StringUtil.GetFormattedImapErrorMessage(this._imap.LastErrorText);
                _logger.Warn("Error when Authenticating with Oauth into Gmail IMAP Server. Message {0}", errorMessage);

                throw new GoogleExporterException(errorMessage);
            }

            var lastLine = result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string loginResponse = string.Empty;
            // With exactly two lines the second is the tagged status line, for example "2 OK ...";
            // otherwise the first line is used.
            if (lastLine.Length == 2)
            {
                loginResponse = lastLine[1];
                result = lastLine[1];
            }
            else
            {
                loginResponse = lastLine[0];
                result = lastLine[0];
            }

            var arrResults = result.Split(' ');
            // Verify if the first and second metachar are o.k for login.
            // - The IMAP string returned should be in the format: '2 OK*'.
            // For further information reference the oAuth rfc at https://developers.google.com/google-apps/gmail/oauth_protocol
            if (arrResults.Length > 1 && !arrResults[1].Equals(ImapConstants.RESPONSE_TAG_STATUS_OK, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new GoogleExporterException("XOAuth login error: " + loginResponse);
            }

            _logger.Debug("User Successfully Authenticated");
        }
        #endregion


        private bool IsAllowedLabel(string label)
        {
           return ImapFolderHelper.AllowFolderMigration(_configuration, label, this._specialFolders);
        }
    }
}
