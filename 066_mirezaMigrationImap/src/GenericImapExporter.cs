/*
 * Supplies the generic-server details of the IMAP export: host name from the configuration, a
 * retry limit of ten, the exception type, how each authentication mode logs in, and which item
 * exporter handles a message. The base class also gets a ConfigSpecialFolderService built on the
 * same configuration.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using NLog;

namespace mireza.Migration.Imap
{
    public class GenericImapExporter : ImapBaseExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GenericImapExporter));

        public GenericImapExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics statistics, IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor, new ConfigSpecialFolderService(configuration), true, true)
        {

        }

        /// <summary>
        /// Calls TestConnection first, so _specialFolders is read only after a connection attempt.
        /// The caller gets that field's dictionary itself.
        /// </summary>
        public Dictionary<ImapSpecialFolderType, string> GetSpecialFolders()
        {
            TestConnection();
            return _specialFolders;
        }

        protected override string ImapHostName => _configuration.ImapServerAddress;
        protected override int MaxRetryCount => 10;
        protected override Exception GetExporterException(string errorMessage)
        {
            return new ImapExporterException(errorMessage);
        }

        protected override void ConnectImap()
        {
            ConnectImap(ImapHostName);
        }

        /// <summary>
        /// Returns whether the session now acts for user. Each mode picks whose credentials are
        /// sent, and an unsupported mode throws ImapExporterException instead of returning false.
        /// </summary>
        protected override bool AuthenticateImap(string user)
        {
            var authSuccessful = false;
            switch (_configuration.ImapAuthentication)
            {
                // Proxy mode logs in with the admin credentials, with AuthzId set to the user as
                // the identity to act for.
                case ImapAuthentication.ProxyAuth:
                    _imap.AuthMethod = "Login";

                    _imap.AuthzId = user;
                    authSuccessful = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);
                    break;
                case ImapAuthentication.UserCredentials:
                    // Uses the caller's user name with the password from the user configuration.
                    authSuccessful = _imap.Login(user, _userConfiguration.Password);
                    break;
                case ImapAuthentication.AdminCredentials:
                    authSuccessful = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);
                    if (authSuccessful)
                    {
                        // An admin login alone is not enough. The raw impersonate command's last
                        // response must contain " OK ", or the result turns false.
                        _imap.SendRawCommand("impersonate user " + user);
                        _logger.Debug("Impersonate response: ", _imap.LastResponse);
                        // A refused switch must not leave the admin session logged in.
                        authSuccessful = _imap.LastResponse.Contains(" OK ");
                        if (!authSuccessful) _imap.Disconnect();
                    }
                    break;
                default:
                    throw new ImapExporterException("Not Supported authentication");
            }

            return authSuccessful;
        }

        /// <summary>
        /// Creates a fresh ImapItemExporter for each item id and message type.
        /// </summary>
        protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId,
            MessageType messageType)
        {
            return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }
    }
}
