/*
 * Extension methods on the Chilkat IMAP client that connect and sign a Gmail user in with XOAUTH2,
 * and read one message's labels. LoginGmail drives the flow. It applies fixed SSL settings and
 * returns early if already logged in. It connects only when not yet connected, then calls
 * AuthenticateOauth, which sends the AUTHENTICATE XOAUTH2 raw command with the payload built by
 * ComputeHttpAuthorization. Connection and authentication failures throw GoogleExporterException.
 * GetMessageLabels sends a raw command for one UID and parses the reply into labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using mireza.Migration.Core;
using mireza.Common;
using Chilkat;
using NLog;

namespace mireza.Migration.Google.Export
{
    using Imap = global::Chilkat.Imap;
    public static class GmailImapExtensions
    {
        static readonly Logger _logger = LogManager.GetLogger(nameof(GmailImapExtensions));

        /// <summary>
        /// Applied at the start of every LoginGmail: unlock with the library key, peek mode so
        /// fetching does not set the Seen flag, and SSL on port 993.
        /// </summary>
        internal static void SetupGmailImap(this Imap instance, Configuration configuration)
        {
            instance.UnlockComponent(ImapConstants.CHILKAT_LICENSE);
            instance.PeekMode = true;
            instance.Ssl = true;
            instance.Port = 993;
        }

        public static bool LoginGmail(this Imap imap, Configuration configuration, string username, string password)
        {
            imap.SetupGmailImap(configuration);

            _logger.Debug("Trying to login the account {0}. ", username);

            // An existing session is reused as is, skipping connection and authentication.
            if (imap.IsLoggedIn() == true)
            {
                _logger.Debug("Account already logged {0}. Logged user {1}", username, imap.LoggedInUser);
                return true;
            }
            if (imap.IsConnected() == false)
            {
                // Connects to the IP address resolved from the Gmail IMAP host name.
                string ipAddress = HostNameResolver.GetIPAddressFromHostName(CstHost.IMAP_GMAIL);
                if (imap.Connect(ipAddress) == false)
                {
                    string details = StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText);
                    string message = "Error when connecting to Imap Gmai server for user: '" + username + "'. Message: " + details +
                        ". Check the proxy configuration and IMAP enablement";

                    _logger.Warn(details);
                    throw new GoogleExporterException(message);
                }
                _logger.Debug("Connection with gmail imap successfully completed for user {0}", username);
            }
            _logger.Debug("Capabilities {1}. User {0}", username, imap.GetCapability());

            // AuthenticateOauth throws on a failed or rejected authentication rather than
            // returning a status.
            if (imap.IsLoggedIn() == false)
            {
                // Authenticate the user with Oauth
                imap.AuthenticateOauth(username, configuration);
                _logger.Debug("User Login {0}. Status {1}. Response {2}", username, imap.IsLoggedIn(), imap.LastResponse);
            }

            // Returns true only when the last response contains the OK status text and the client
            // reports a logged-in state. If authentication did not throw but either check fails,
            // the caller gets false rather than an exception.
            return (imap.LastResponse.Contains(ImapConstants.RESPONSE_TAG_STATUS_OK) && imap.IsLoggedIn());
        }

        public static string GetCapability(this Imap imap)
        {
            // Sends CAPABILITY with the fixed tag 1 and returns the raw reply text.
            const string COMMAND = "1 capability";
            return imap.SendRawCommand(COMMAND);
        }

        public static void AuthenticateOauth(this Imap imap, string username, Configuration configuration)
        {
            // This first reply is only logged; the variable is then reused for the authentication
            // reply.
            string Capabilities = imap.GetCapability();
            _logger.Debug("Authenticating with Oauth. User: {0}, Capabilities [{1}]", username, Capabilities);

            Capabilities = imap.SendRawCommand(ImapConstants.COMMAND_TAG_AUTHENTICATE_XOAUTH2 +
                ComputeHttpAuthorization(username, configuration));


            // A null reply means the raw command itself failed, as opposed to the server rejecting
            // the credentials.
            if (Capabilities == null)
            {
                var details = "Error when Authenticating with XOAuth2 to Imap Gmai server. Details: " + StringUtil.GetFormattedImapErrorMessage(imap.LastErrorText);
                _logger.Warn("Error when Authenticating with Oauth to Imap Gmai server. User: '{0}'. Message: '{1}'", username, details);
                throw new GoogleExporterException(details);
            }

            // The reply is split into non-empty lines. With exactly two lines, the second is taken
            // as the status line. With any other count, the first is used. For example, a two-line
            // reply whose second line is '2 OK done' yields '2 OK done'.
            var lastLine = Capabilities.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string loginResponse;
            if (lastLine.Length == 2)
            {
                loginResponse = lastLine[1];
                Capabilities = lastLine[1];
            }
            else
            {
                loginResponse = lastLine[0];
                Capabilities = lastLine[0];
            }

            // '2 OK done' splits into '2', 'OK' and 'done', and the second token is compared
            // case-insensitively with the OK status. A single-token line passes without throwing.
            var arrResults = Capabilities.Split(' ');
            // Verify if the first and second metachar are o.k for login.
            // - The IMAP string returned should be in the format: '2 OK*'.
            // For further information reference the oAuth rfc at https://developers.google.com/google-apps/gmail/oauth_protocol
            if (arrResults.Length > 1 && !string.Equals(arrResults[1], ImapConstants.RESPONSE_TAG_STATUS_OK, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new GoogleExporterException("XOAuth login error: " + loginResponse);
            }

            _logger.Debug("User Successfully Authenticated {0}", username);
        }


        /// <summary>
        /// Builds the base64 XOAUTH2 initial response: 'user=' plus the address, Ctrl-A,
        /// 'auth=Bearer ' plus the token, then two Ctrl-A characters, all ASCII-encoded.
        /// </summary>
        private static string ComputeHttpAuthorization(string user, Configuration configuration)
        {
            // A bare name gets the configured export domain appended, so 'user1' becomes 'user1@'
            // followed by that domain.
            if (!user.IsValidEmail())
            {
                user += "@" + configuration.GoogleExportDomain;
            }

            var parameters = ServiceBase.BuildAuthParameters(configuration, user, true, ServiceBase.GetMailScopes(configuration, true));
            // A service-account token is requested only when the parameters hold no access token
            // or it has expired. The token appended below is read from these same parameters.
            if (string.IsNullOrEmpty(parameters.AccessToken) || DateTime.UtcNow >= parameters.TokenExpiry)
            {
                GoogleTokenHelper gth = new GoogleTokenHelper(configuration, Core.Enums.Direction.Export);
                global::Google.GData.Client.OAuthUtil.GetServiceAccountAccessToken(parameters, gth.OAuth2TokenIssued);
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("user=").Append(user);
            sb.Append('\x01');
            sb.Append("auth=Bearer ").Append(parameters.AccessToken);
            sb.Append('\x01');
            sb.Append('\x01');

            var userResult = sb.ToString();

            _logger.Debug("Authentication User: {0}", user);
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(userResult));
        }

        public static List<string> GetMessageLabels(this Imap imap, uint uid)
        {
            // The constants must supply the format placeholder that receives the UID.
            const string command = ImapConstants.COMMAND_TAG + ImapFetchDataItems.X_LABELS + " " + ImapFetchDataItems.X_GMAIL_ID +
                " " + ImapFetchDataItems.Flags + ")";
            var result = imap.SendRawCommand(string.Format(CultureInfo.InvariantCulture, command, uid));
            // A null reply yields an empty list instead of an exception.
            if (result == null)
            {
                return new List<string>();
            }

            return result.ParseLabels();
        }
    }
}
