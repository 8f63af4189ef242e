/*
 * Carries the caller's identity across the bus in transport headers. On outgoing messages it
 * writes the user, configuration and customer ids when the user is authenticated, and the
 * application name whenever one is set. On incoming messages it reads those headers back, sets the
 * user context on the shared IUserInfoProvider, and sets the NLog context. Both directions use the
 * header names from Constants, so the sending and receiving sides must agree on them.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using System.Collections.Generic;
    using NLog;
    using global::NServiceBus.MessageMutator;
    using global::NServiceBus;
    using global::NServiceBus.Unicast.Messages;
    using PoweredBy.Common.User;
    using mireza.Common;

    public class LoggingMutator : IMutateTransportMessages, IMutateIncomingTransportMessages, IMutateOutgoingTransportMessages
    {
        readonly IUserInfoProvider m_userContextProvider;

        public LoggingMutator(IUserInfoProvider userContextProvider)
        {
            // Fails at construction rather than on the first message when no provider is given.
            if (userContextProvider == null)
                throw new ArgumentNullException("userContextProvider");
            m_userContextProvider = userContextProvider;
        }

        public void MutateIncoming(TransportMessage transportMessage)
        {
            var headers = transportMessage.Headers;

            string appName = null;
            Guid userId;
            // A missing or unparseable header leaves the id as Guid.Empty instead of throwing.
            ParseGuid(headers, Constants.UserIdHeader, out userId);
            Guid customerId;
            ParseGuid(headers, Constants.CustomerIdHeader, out customerId);
            Guid configurationId;
            string configurationIdValue = ParseGuid(headers, Constants.ConfigurationIdHeader, out configurationId);
            if (headers.ContainsKey(Constants.AppName))
                appName = headers[Constants.AppName];

            m_userContextProvider.SetUserContext(userId, customerId, configurationId, appName);

            // The log context gets the raw configuration-id header text, falling back to the app
            // name. For example, with no configuration header and AppName "X", the value is "X".
            NLogContext.Set(customerId, configurationIdValue ?? appName, null);
        }

        public void MutateOutgoing(LogicalMessage logicalMessage, TransportMessage transportMessage)
        {
            var headers = transportMessage.Headers;
            var userInfo = m_userContextProvider.CurrentUser;
            if (m_userContextProvider.IsAuthenticated)
            {
                headers[Constants.UserIdHeader] = userInfo.UserId.ToString();
                headers[Constants.ConfigurationIdHeader] = userInfo.ConfigurationInfo.ConfigurationId.ToString();
                headers[Constants.CustomerIdHeader] = userInfo.CustomerId.ToString();
            }
            // This runs even for unauthenticated users, so CurrentUser and its ConfigurationInfo
            // must be non-null here.
            if (!string.IsNullOrEmpty(userInfo.ConfigurationInfo.ApplicationName))
                headers[Constants.AppName] = userInfo.ConfigurationInfo.ApplicationName;
        }

        /// <summary>
        /// Returns the raw header text, or null when the header is absent. The out value becomes a
        /// Guid only when parsing succeeds; for example, "abc" returns "abc" with Guid.Empty.
        /// </summary>
        string ParseGuid(Dictionary<string, string> headers, string header, out Guid outvalue)
        {
            string userName = null;
            outvalue = Guid.Empty;
            if (headers.ContainsKey(header))
            {
                userName = headers[header];
                Guid.TryParse(userName, out outvalue);
            }

            return userName;
        }
    }
}
