/*
 * Resolves the sender of a channel message to an email address or display name by looking up the
 * sender's user ID in a dictionary of users keyed by email. GetFromEmail and GetDisplayName both
 * read message.From and rely on GetEmailFromUserId, which does the lookup and then applies the
 * configured pre-replacement domain rewrite.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.Common
{
    public static class O365UserEmailResolver
    {
        public static string GetEmailFromUserId(string userId, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration)
        {
            if (allUsers == null)
            {
                throw new ArgumentNullException("Pass a valid Users List to the O365UserEmailResolver.GetEmailFromUserId Method", null as Exception);
            }


            // Matches on UniqueId ignoring case and skips entries with an empty Email, but the
            // email returned is the dictionary key, not Value.Email. With no match, FirstOrDefault
            // yields a pair whose key is null.
            var myUser = allUsers.FirstOrDefault(w => !string.IsNullOrEmpty(w.Value.Email) && w.Value.UniqueId.Equals(userId, StringComparison.OrdinalIgnoreCase));
            //Check email exists - use job -> email
            var fromEmail = string.Empty;
            // The non-empty key check is what leaves fromEmail empty when no user matched.
            if (!myUser.Equals(default(KeyValuePair<string, string>)) && !string.IsNullOrEmpty(myUser.Key))
            {
                fromEmail = myUser.Key;
            }
            // Runs even when no user matched, so the domain rewrite then sees an empty string.
            DomainReplacer.ReplaceDomainAddreses(ref fromEmail, DomainReplacementType.PreReplacement, configuration);


            return fromEmail;
        }

        public static string GetFromEmail(Message message, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration)
        {
            // The admin export name survives only when From is null or has neither User nor
            // Application; a user ID with no match yields the empty result of GetEmailFromUserId
            // instead.
            var fromEmail = configuration.ExchangeWsAdminNameExport;
            if (message.From != null && message.From.User != null)
            {
                fromEmail = GetEmailFromUserId(message.From.User.Id, allUsers, configuration);
            }
            else if (message.From != null && message.From.Application != null)
            {
                fromEmail = message.From.Application.DisplayName;
                DomainReplacer.ReplaceDomainAddreses(ref fromEmail, DomainReplacementType.PreReplacement, configuration);
            }
            return fromEmail;
        }

        public static string GetDisplayName(Message message, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration)
        {
            var displayName = "Failed to get email from user ID";
            if (message.From != null)
            {
                if (message.From.User != null && !string.IsNullOrEmpty(message.From.User.DisplayName))
                {
                    // Senders whose display name has this prefix are shown by their resolved email
                    // instead, and an unmatched ID gives an empty string.
                    if (message.From.User.DisplayName.StartsWith("Microsoft.Exchange.Imtermediate"))
                    {
                        displayName = GetEmailFromUserId(message.From.User.Id, allUsers, configuration);
                    }
                    else
                    {
                        displayName = message.From.User.DisplayName;
                    }
                }
                else if (message.From.Application != null)
                {
                    // An application sender named Bot becomes Bot_ followed by its identity type.
                    displayName = message.From.Application.DisplayName + "_" + message.From.Application.ApplicationIdentityType;
                }
            }
            return displayName;
        }
    }
}
