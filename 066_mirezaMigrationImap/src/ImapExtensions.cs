/*
 * Prepares a Chilkat IMAP session, logs it in for one source mailbox, and streams that mailbox's
 * message headers as EmailWrapper items. EnsureLoggedIn first applies ConfigureImap, connects by
 * resolved IP address when needed, then logs in by one of three configured methods. FetchEmails
 * expects a logged-in session: it opens a folder read-only, searches it with the configured
 * filter, fetches headers for the hits and yields them one by one. A caller-owned collection of
 * Message-Id values passed to FetchEmails carries duplicate detection across folders and calls.
 */
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Imap.Policies;
using NLog;
using Polly;
using System.Collections.Generic;

namespace mireza.Migration.Imap
{
    internal static class ImapExtensions
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Applied on every EnsureLoggedIn call, before any connect or early return. PeekMode true
        /// keeps fetches from setting the \Seen flag on the server. With randomServer true, SSL,
        /// port and both timeouts come from the configuration; otherwise only SSL and port 993 are
        /// set and the timeouts keep whatever the component already had.
        /// </summary>
        internal static void ConfigureImap(this Chilkat.Imap imap, Configuration config, bool randomServer)
        {
            // Initialize IMAP com object.
            imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            imap.PeekMode = true;

            if(randomServer)
            {
                imap.Ssl = config.ImapSSL;
                imap.Port = config.ImapServerPort;
                imap.ConnectTimeout = config.ImapServerConnectTimeout;
                imap.ReadTimeout = config.ImapServerReadTimeout;
            }
            else
            {
                // It is required to use SSL on port 993 with GSuite, no matter what the settings state.
                imap.Ssl = true;
                imap.Port = 993;
            }
        }

        /// <summary>
        /// Returns true only if the session is logged in (after LOGIN-AS the last server response
        /// must also contain the literal authenticated text); an already logged-in session returns
        /// true early, without that check.
        /// </summary>
        internal static bool EnsureLoggedIn(this Chilkat.Imap imap, Configuration config, string domain, string source, string sourcePassword, bool randomServer)
        {
            imap.ConfigureImap(config, randomServer);

            Logger.Debug("Logging in as job {0}", source);
            // The early return leaves an existing session untouched: no CAPABILITY, no new login,
            // and no check of the LOGIN-AS reply text.
            if (imap.IsLoggedIn())
            {
                Logger.Debug("User {0} is already logged in with {1}", source, imap.LoggedInUser);
                return true;
            }

            if (!imap.IsConnected())
            {
                // Connects to the address resolved from the domain rather than the host name; a
                // failed connect throws ImapExporterException, so callers get an exception here
                // instead of false.
                var ipAddress = HostNameResolver.GetIPAddressFromHostName(domain);
                if (!imap.Connect(ipAddress))
                {
                    var errorMessage = "Cannot connect to IMAP server: " + StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText);
                    Logger.Warn("Job {0} could not be completed due to connection errors. {1}", source, errorMessage);
                    throw new ImapExporterException(errorMessage);
                }
                else
                {
                    Logger.Debug("Job {0} has connected to IMAP server. Response: {1}", source, imap.LastResponse);
                }
            }

            var receiveText = imap.SendRawCommand("A1 CAPABILITY\\r\\n");
            Logger.Debug("Job {0} has sent CAPABILITY raw command to IMAP server. Response: {1}", source, receiveText);

            // Login results are ignored in every branch; success is decided only by IsLoggedIn in
            // the final return.
            if (!imap.IsLoggedIn())
            {
                // Login as admin user.
                switch (config.ImapAuthentication)
                {
                    // SASL PLAIN with AuthzId set to the source user: the admin credentials
                    // authenticate, and the session acts on the source mailbox.
                    case ImapAuthentication.ProxyAuth:
                        imap.AuthMethod = "PLAIN";
                        imap.AuthzId = source;
                        imap.Login(config.ImapAdminName, config.ImapAdminPassword);
                        break;

                    case ImapAuthentication.UserCredentials:
                           imap.Login(source, sourcePassword);
                        break;
                    case ImapAuthentication.AdminCredentials:
                        // LOGIN-AS is sent only after the admin login succeeds; its reply stays in
                        // LastResponse, which the final return searches.
                        if (imap.Login(config.ImapAdminName, config.ImapAdminPassword))
                        {
                            imap.SendRawCommand("A1 LOGIN-AS " + source);
                            Logger.Debug("Job {0} has sent LOGIN-AS raw command to IMAP server. Response: {1}", source, imap.LastResponse);
                        }
                        break;

                    default:
                        throw new ImapExporterException("Invalid authentication method used!");
                }

                Logger.Debug("Job {0} has been logged in to IMAP server as a result IMAP LOGIN as. Logged in: {1} Response: {2}", source, imap.IsLoggedIn(), imap.LastResponse);
            }

            // Only the LOGIN-AS answer names the user it authenticated as; the other methods are
            // decided by the login itself (a Dovecot LOGIN answers "OK ... Logged in").
            return (config.ImapAuthentication != ImapAuthentication.AdminCredentials || imap.LastResponse.Contains("has authenticated as user"))
                   && imap.IsLoggedIn();
        }

        /// <summary>
        /// An iterator: nothing below runs until the result is enumerated, and the closing warning
        /// is logged only if the caller enumerates to the end. When messageIds is not null it is
        /// read and extended here, so a Message-Id seen in an earlier folder or call is skipped;
        /// null turns duplicate checks off.
        /// </summary>
        internal static IEnumerable<EmailWrapper> FetchEmails(this Chilkat.Imap imap, string serverName, string folderName, Configuration config, ICollection<string> messageIds)
        {
            // Open source mailbox.
            if (!imap.ExamineMailbox(folderName))
            {
                Logger.Warn("Source {0} is unable to open public folders mailbox {1} to IMAP server. Response: {2}", serverName, folderName, StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText));
                yield break;
            }

            Logger.Debug("Source {0} has opened public folders mailbox {1} with {2} messages", serverName, imap.NumMessages, folderName);
            var warningLogged = false;

            var filter = config.ToImapFilterString();
            // The search runs through this policy; if it still ends with null, the folder yields
            // nothing.
            var policy = ImapPolicyHelper.Retry<MessageSet>(3);

            Logger.Debug("Source {0} is searching {1} for message headers with filter {2}.", serverName, folderName, filter);
            var messageIdSet = policy.Execute(() => imap.Search(filter, false));
            if (messageIdSet == null)
            {
                Logger.Error("Source {0} was unable to search for message UIDs in folder {1}. Response: {2}", serverName, folderName,
                    StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText));
                yield break;
            }

            Logger.Debug("Source {0} has found {1} messages in folder {2}", serverName, messageIdSet.Count, folderName);

            // Only headers are fetched; bundle entries follow the order of messageIdSet, so index
            // n addresses both.
            var bundle = imap.FetchHeaders(messageIdSet);
            if (bundle == null)
            {
                Logger.Warn($"Source {serverName} could not fetch email bundle for folder {folderName}. Response: {StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText)}");
                yield break;
            }
            Logger.Debug("Source {0} has fetched {1} messages in folder {2}", serverName, bundle.MessageCount, folderName);

            // Process messages.
            for (var n = 0; n < bundle.MessageCount; ++n)
            {
                var email = bundle.GetEmail(n);

                // Skipping a missing email does not shift n, so the bundle index and the id lookup
                // below stay aligned.
                if (email == null)
                {
                    Logger.Warn("Source {0} was unable to retrieve email from folder {1}.", serverName, folderName);
                    continue;
                }

                var imapUid = messageIdSet.GetId(n);
                if (messageIds != null)
                {
                    var messageId = email.GetHeaderField(KnownHeaderFields.MessageId);
                    // An email without a Message-Id is never skipped; it only sets warningLogged,
                    // which triggers the warning after the loop. Example: messageIds {a} and
                    // headers a, b yield only b and leave {a, b}.
                    if (string.IsNullOrEmpty(messageId)) warningLogged = true;
                    else if (messageIds.Contains(messageId))
                    {
                        Logger.Debug("Source {0} has skipped email with duplicate id {1}", serverName, messageId);
                        continue;
                    }
                    messageIds.Add(messageId);
                }

                yield return new EmailWrapper(imapUid, email);
            }

            if(warningLogged)
                Logger.Warn("{0}({1}) contains duplicate messages. Duplicated messages have been skipped. Turn on verbose debug logging in order to display skipped message ids.", serverName, folderName);
        }
    }
}
