/*
 * Exports mail from a configured IMAP server by supplying ImapBaseExporter with the host, retry
 * count, exception type, item exporter and login steps. Special folders come from
 * ConfigSpecialFolderService, so their names are read from configuration. Login supports three
 * modes: SASL PLAIN, where the admin logs in on behalf of the user; direct login with the user's
 * own password; and admin login followed by a raw command naming the user.
 */
using Chilkat;
using mireza.Migration.Core;
using mireza.Migration.Imap.Policies;
using NLog;
using Polly;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Imap
{
    /// <summary>
    /// Service for exporting IMAP folders and messages using Chilkat's IMAP API
    /// </summary>
    /// <remarks>
    /// Is a disposable object for cleaning up the IMAP connection
    /// </remarks>
    public class GenericImapExporter : ImapBaseExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GenericImapExporter));

        #region Constructor
        public GenericImapExporter(Configuration configuration,
                            UserConfiguration userConfiguration,
                            UserStatistics statistics,
                            IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor,
                  new ConfigSpecialFolderService(configuration), true, true) { }
        #endregion

        #region Folder Methods
        /// <summary>
        /// Gets the IMAP Special Folder names
        /// </summary>
        /// <returns></returns>
        public Dictionary<ImapSpecialFolderType, string> GetSpecialFolders()
        {
            // Runs a connection test before returning the base class's _specialFolders. The
            // field's dictionary itself is returned, not a copy.
            TestConnection();
            return _specialFolders;
        }

        #endregion

        #region Protected Methods
        protected override string ImapHostName => _configuration.ImapServerAddress;

        /// <summary>
        /// Allows ten retries here, compared with three in the Outlook exporter.
        /// </summary>
        protected override int MaxRetryCount => 10;

        protected override Exception GetExporterException(string errorMessage)
        {
            return new ImapExporterException(errorMessage);
        }

        protected override void ConnectImap()
        {
            // Connects to the configured server address through the base overload that takes a
            // host name.
            base.ConnectImap(ImapHostName);
        }


        protected override bool AuthenticateImap(string user)
        {
            bool success = false;

            switch (_configuration.ImapAuthentication)
            {
                case ImapAuthentication.PlainText:
                    // With PLAIN, setting AuthzId makes the admin credentials authenticate while
                    // the session acts as the given user, which is the SASL PLAIN authorization
                    // identity.
                    _imap.AuthMethod = "PLAIN";
                    _imap.AuthzId = user;

                    success = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);
                    break;

                case ImapAuthentication.Ssl:
                    // Uses the user's own name together with the password from their user
                    // configuration.
                    success = _imap.Login(user, _userConfiguration.Password);
                    break;

                case ImapAuthentication.Delegated:
                    // The admin logs in first, and the switch to the user is attempted only if
                    // that login succeeds.
                    success = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);

                    if (success)
                    {
                        _imap.SendRawCommand("XOAUTH2 " + user);
                        // The raw response is logged before it is checked.
                        _logger.Debug("Success: " + _imap.LastResponse);
                        // A refused switch must not leave the admin session logged in.
                        success = _imap.LastResponse.Contains(" OK ");
                        if (!success) _imap.Disconnect();
                    }
                    break;
                default:
                    // An unknown ImapAuthentication value throws instead of returning false.
                    throw new ImapExporterException("Undefined Authentication");
            }

            return success;            
        }

        protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType)
        {
            return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }
        #endregion

    }
}
