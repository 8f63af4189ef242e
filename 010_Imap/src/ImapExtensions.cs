/*
 * Extension methods that prepare a Chilkat IMAP client, connect and authenticate it, and stream a
 * folder's messages as header-only emails. EnsureLoggedIn runs ConfigureImap first, so settings
 * are in place before any connect. It then connects only when needed, reads capabilities and logs
 * in by the configured scheme. GetEmails expects a logged-in client: it examines a folder,
 * searches it with the configured date filter, fetches headers and yields wrapped emails, skipping
 * those whose Message-ID is already in the caller's set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Extensions;
using mireza.Migration.Google.Extensions;
using mireza.Migration.Imap;
using mireza.Migration.Imap.EnvironmentScan;
using mireza.Migration.Imap.Policies;
using NLog;

internal static class ImapExtensions
{
    private static readonly Logger Log = LogManager.GetLogger(nameof(ImapExtensions));

    /// <summary>
    /// Applies connection settings before connecting; PeekMode keeps fetches from setting the \Seen
    /// flag on the server. With useConfig false, only SSL on port 993 is set and the timeouts keep
    /// their current values.
    /// </summary>
    internal static void ConfigureImap(this Imap imap, Configuration configuration, bool useConfig)
    {
        imap.UnlockComponent(StringConstants.IMapUnlockCode);
        imap.PeekMode = true;

        // Set-up SSL
        if (useConfig)
        {
            imap.Ssl = configuration.ImapSSL;
            imap.Port = configuration.ImapServerPort;
            imap.ConnectTimeout = configuration.ImapServerConnectTimeout;
            imap.ReadTimeout = configuration.ImapServerReadTimeout;
        }
        else
        {
            imap.Ssl = true;
            imap.Port = 993;
        }
    }

    /// <summary>
    /// Returns true when the client ends up logged in; returns early if a session already exists,
    /// and throws ImapExporterException when the connection fails or the authentication mode is
    /// unsupported.
    /// </summary>
    internal static bool EnsureLoggedIn(this Imap imap, Configuration configuration, string host, string id, string password,
        bool useConfig)
    {
        imap.ConfigureImap(configuration, useConfig);

        Log.Debug(StringConstants.MigrationSvcLogUser + id + StringConstants.Imap4Connecting);

        if (imap.IsLoggedIn())
        {
            Log.Debug(StringConstants.MigrationSvcLogUser + id + StringConstants.Imap4AlreadyLoggedInFormat
                      + imap.LoggedInUser + StringConstants.Imap4SkippingReconnect);
            return true;
        }

        // A connected but unauthenticated client reuses its connection; only a disconnected client
        // resolves the host and connects.
        if (!imap.IsConnected())
        {
            var ipAddress = HostNameResolver.GetIPAddressFromHostName(host);
            if (!imap.Connect(ipAddress))
            {
                var errorMessage = StringConstants.Imap4ServerConnectionFailedHelpMessage +
                                   StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText);

                Log.Warn(StringConstants.MigrationSvcLogUser + id + ":" + errorMessage);

                throw new ImapExporterException(errorMessage);
            }
            else
            {
                Log.Debug(StringConstants.MigrationSvcLogUser + id + StringConstants.Imap4ServerConnectionSuccess
                          + imap.LastResponse);
            }
        }

        // Capabilities are requested and logged for diagnostics only; the reply does not steer the
        // login choice below.
        var capabilities = imap.SendRawCommand(StringConstants.Imap4CapabilitiesCommand);
        Log.Debug(StringConstants.MigrationSvcLogUser + id + StringConstants.Imap4CapabilitiesLogMessageFormat +
                  capabilities);

        if (!imap.IsLoggedIn())
        {
            // SaslPlain logs in with the admin credentials while authorizing as the user; User
            // logs in with the user's own password; Proxy logs in as admin and sends the proxy
            // command naming the user, but only if that admin login succeeded.
            switch (configuration.ImapAuthentication)
            {
                case ImapAuthentication.SaslPlain:
                    imap.AuthMethod = StringConstants.Imap4AuthMethodSASL;
                    imap.AuthzId = id;
                    imap.Login(configuration.ImapAdminName, configuration.ImapAdminPassword);
                    break;
                case ImapAuthentication.User:
                    imap.Login(id, password);
                    break;
                case ImapAuthentication.Proxy:
                    if (imap.Login(configuration.ImapAdminName, configuration.ImapAdminPassword))
                    {
                        imap.SendRawCommand(StringConstants.Imap4ProxyCommand + id);
                        Log.Debug(StringConstants.MigrationSvcLogUser + id +
                                  StringConstants.Imap4ProxyLogMessageFormat + imap.LastResponse);
                    }

                    break;
                default:
                    throw new ImapExporterException(StringConstants.Imap4UnsupportedAuthenticationExceptionMessage);
            }

            Log.Debug(string.Format(StringConstants.Imap4LoginAttemptLogMessage, id, imap.IsLoggedIn(),
                imap.LastResponse));
        }

        // Success needs both an OK in the last response and a logged-in state; in Proxy mode the
        // last response is the reply to the proxy command, so that reply decides the result.
        return imap.LastResponse.Contains(StringConstants.Imap4OKConstant) && imap.IsLoggedIn();
    }

    /// <summary>
    /// Lazy iterator: nothing touches the server until enumeration starts. knownMessageIds is read
    /// and added to as messages are yielded, so callers sharing one set across folders get
    /// de-duplication across folders; passing null turns de-duplication off.
    /// </summary>
    internal static IEnumerable<EmailWrapper> GetEmails(this Imap imapClient, string userName, string folderName,
        Configuration sourceConfiguration, ICollection<String> knownMessageIds)
    {
        var filter = sourceConfiguration.ToImapFilterString();

        if (!imapClient.ExamineMailbox(folderName))
        {
            Log.Warn(StringConstants.MigrationSvcLogUser + userName + StringConstants.Imap4LogExamineMailboxWarning +
                     folderName + StringConstants.Imap4LogExamineMailboxWarning2 +
                     StringUtil.GetFormattedImapErrorMessage(imapClient.LastErrorText) + StringConstants.IMAPException);
            yield break;
        }

        // The search is retried through the policy from ImapPolicyHelper; a null result after that
        // is logged and ends the folder with no items.
        var imapQueryRetryPolicy = ImapPolicyHelper.Retry<MessageSet>(3);

        // With false as the second argument Chilkat returns sequence numbers rather than UIDs, so
        // the ids in the wrapped emails are sequence numbers within this examined folder.
        var uids = imapQueryRetryPolicy.Execute(() => imapClient.Search(filter, false));
        if (uids == null)
        {
            Log.Error(StringConstants.MigrationSvcLogUser + userName + StringConstants.Imap4EmailCollectionLogMessage +
                      folderName + StringConstants.Imap4LogExamineMailboxWarning2 +
                      StringUtil.GetFormattedImapErrorMessage(imapClient.LastErrorText) + StringConstants.IMAPException);
            yield break;
        }

        var emails = imapClient.FetchHeaders(uids);

        if (emails == null)
        {
            Log.Warn(StringConstants.MigrationSvcLogUser + userName + StringConstants.Imap4EmailCollectionRetrieveLogMessage +
                     folderName + StringConstants.Imap4EmailCollectionRetrieveLogMessage2 +
                     StringUtil.GetFormattedImapErrorMessage(imapClient.LastErrorText) + StringConstants.IMAPException);
            yield break;
        }

        Log.Debug($"{userName} - Retrieved {emails.MessageCount} items from folder {folderName}");

        var duplicateIdentified = false;

        for (var i = 0; i < emails.MessageCount; i++)
        {
            var email = emails.GetEmail(i);

            if (email == null)
            {
                Log.Warn($"{StringConstants.MigrationSvcLogUser}{userName} - Unexpected email message with null entry retrieved from folder {folderName}");
                continue;
            }

            // Ids and fetched emails are paired by position i, which relies on FetchHeaders
            // keeping the order of the message set.
            var messageId = uids.GetId(i);

            if (knownMessageIds != null)
            {
                var emailId = email.GetHeaderField(KnownHeaderFields.MessageId.ToHeaderKey());
                // A message with no Message-ID is still yielded and sets the flag behind the
                // warning after the loop; its empty value is still added to the set.
                if (string.IsNullOrEmpty(emailId))
                {
                    duplicateIdentified = true;
                }
                else if (knownMessageIds.Contains(emailId))
                {
                    Log.Debug($"{StringConstants.MigrationSvcLogUser}{userName} - Ignoring duplicate Email {emailId}");
                    continue;
                }

                knownMessageIds.Add(emailId);
            }

            yield return new EmailWrapper(messageId, email);
        }


        if (duplicateIdentified)
        {
            Log.Warn($"{StringConstants.MigrationSvcLogUser}{userName} - Duplicate Ids Found. Identified duplicate header values for Message-ID while examining folder {folderName}. Migration will ignore identified duplicates.");
        }
    }
}
