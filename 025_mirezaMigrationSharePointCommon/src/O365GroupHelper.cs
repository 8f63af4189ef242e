/*
 * Helpers for moving Microsoft 365 groups and Teams channels. CheckAddAdminOwnerMemberGroup gives
 * the migration admin membership or ownership of a group and records each grant in the shared
 * PermissionsToRemove list. CheckRemoveAdmin later trims that list against the group's existing
 * members. Other methods download an OpenID configuration, trying a second URL if the first fails.
 * Others build the HTML body for an exported channel message from quoted-message summaries, the
 * body itself, connector card text and links to attachments that were already migrated. The
 * remaining methods map Graph channel and member objects to the program's own models, resolve
 * member emails to directory ids and bind strings, and read channel membership types and site
 * URLs.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.Common.Models.ChannelMessage;
using HtmlAgilityPack;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using Attachment = mireza.Migration.SharePoint.Common.Models.ChannelMessage.Attachment;
using Message = mireza.Migration.SharePoint.Common.Models.ChannelMessage.Message;
using UserType = mireza.Migration.Core.UserType;

namespace mireza.Migration.SharePoint.Common
{
    public static class O365GroupHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("mireza.Migration.SharePoint.Common.O365GroupHelper");
        /// <summary>
        /// Shared across every call in the process and never cleared here. Entries are added when
        /// the admin was made a member or an owner, and CheckRemoveAdmin later reads and trims them.
        /// </summary>
        public static List<GroupCleanup> PermissionsToRemove = new List<GroupCleanup>();
        /// <summary>
        /// Reads the group's resourceProvisioningOptions from Graph's additional data and reports
        /// whether any entry names a Team.
        /// </summary>
        public static bool IsMicrosoftTeam(IDictionary<string, object> additionalData)
        {
            // A group with no additional data at all is treated as a plain group.
            if (additionalData is null)
            {
                return false;
            }

            if (!additionalData.TryGetValue("resourceProvisioningOptions", out var result))
            {
                return false;
            }

            // The value counts only if it was deserialized as a System.Text.Json JsonElement. Any
            // other runtime type gives false, even if its content says Team.
            if (result is not JsonElement resourceProvisioningOptions)
            {
                return false;
            }

            // ValueEquals is an ordinal, case-sensitive match. For example, ["Team"] gives true,
            // while [] or ["team"] give false.
            return resourceProvisioningOptions.EnumerateArray().Any(@as => @as.ValueEquals("Team"));
        }

        /// <summary>
        /// Looks the admin up by AdminEmail in GraphServiceReader.AllUsers. If found, it adds the
        /// admin as a member when not already one, and as an owner when the object is not owned. If
        /// the admin is not found, nothing is changed or recorded and only a debug line is written.
        /// </summary>
        public static void CheckAddAdminOwnerMemberGroup(CheckAddAdminOwnerMemberGroupArgs checkAddAdminOwnerMemberGroupArgs)
        {
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs, nameof(checkAddAdminOwnerMemberGroupArgs));
            ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.AdminEmail, nameof(checkAddAdminOwnerMemberGroupArgs.AdminEmail));
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs.GraphServiceReader, nameof(checkAddAdminOwnerMemberGroupArgs.GraphServiceReader));
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter, nameof(checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter));
            ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.GroupId, nameof(checkAddAdminOwnerMemberGroupArgs.GroupId));

            UserGroupDetailed user;

            // Holds only the role names whose Graph call returned without throwing, so a failed
            // grant is never recorded for later cleanup.
            var permissionsAdded = new List<string>();
            
            if (checkAddAdminOwnerMemberGroupArgs.GraphServiceReader.AllUsers.TryGetValue(checkAddAdminOwnerMemberGroupArgs.AdminEmail, out user))
            {
                ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.GroupId, nameof(checkAddAdminOwnerMemberGroupArgs.GroupId));
                ThrowIf.Argument.IsEmpty(user.UniqueId, nameof(user.UniqueId));
                // Membership is checked against this single group id. A non-null empty result
                // means the admin is not a member yet. A null result skips the member step
                // entirely.
                var memberShip = checkAddAdminOwnerMemberGroupArgs.GraphServiceReader.CheckMemberGroups(user.UniqueId, [checkAddAdminOwnerMemberGroupArgs.GroupId.ToString()]);

                if (memberShip != null && memberShip.Count == 0)
                {
                    Logger.Debug("CheckAddAdminOwnerMemberGroup MemberAdding {0} UniqueId: {1} group: {2}", checkAddAdminOwnerMemberGroupArgs.AdminEmail, user.UniqueId, checkAddAdminOwnerMemberGroupArgs.GroupId);

                    try
                    {
                        // A failure here is logged only as a warning, so the owner step below
                        // still runs.
                        checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter.AddGroupMember(checkAddAdminOwnerMemberGroupArgs.GroupId, user.UniqueId, [HttpStatusCode.NotFound]);
                        permissionsAdded.Add(O365Constants.MEMBER);
                    }
                    catch (Exception exc)
                    {
                        Logger.Warn(exc, "CheckAddAdminOwnerMemberGroup Exception adding member {0}", exc.Message);
                    }
                }

                // The admin is made an owner only for objects it does not already own. A failure
                // is logged.
                if (checkAddAdminOwnerMemberGroupArgs.IsOwnedObject == false)
                {
                    try
                    {
                        // Existing ownership is not checked first, so the owner call is made every
                        // time for an object that is not owned.
                        checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter.AddGroupOwner(checkAddAdminOwnerMemberGroupArgs.GroupId, user.UniqueId, [HttpStatusCode.NotFound]);
                        permissionsAdded.Add(O365Constants.OWNER);
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc, "Exception adding admin {0} to owners list, please add the admin manually to the private team site. Details: {1}", checkAddAdminOwnerMemberGroupArgs.AdminEmail, user);
                    }
                }

                // One record holds every role added here, so a member grant is cleaned up too.
                if (permissionsAdded.Count > 0)
                {
                    // IsExport goes into the record so that CheckRemoveAdmin trims only entries
                    // from the same side of the migration for this group.
                    PermissionsToRemove.Add(new GroupCleanup()
                    {
                        GroupId = checkAddAdminOwnerMemberGroupArgs.GroupId,
                        ActiveDirectoryUserId = user.UniqueId,
                        IsExport = checkAddAdminOwnerMemberGroupArgs.IsExport,
                        PermissionsAdded = permissionsAdded,
                        Email = checkAddAdminOwnerMemberGroupArgs.AdminEmail
                    });
                }
            }
            else
            {
                Logger.Debug("CheckAddAdminOwnerMemberGroup User not found in AD {0}", checkAddAdminOwnerMemberGroupArgs.AdminEmail);
            }
        }
        public static OpenIdConfiguration DownloadOpenId(string domain, string openId = "https://login.microsoftonline.com/{0}/.well-known/openid-configuration", bool isRetry = false)
        {
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            OpenIdConfiguration openIdConfiguration = null;
            string content = string.Empty;

            try
            {
                // The retry executor gets a count of 5, a sleep time of 250 and a maximum sleep of
                // 10 * 1000, all passed by parameter name.
                var retryExecuterManual = new RetryExecuterBase(new RetryExecuterManualConfiguration(
                retryCount: 5,
                sleepTime: 250,
                maxSleep: 10 * 1000));

                retryExecuterManual.Execute(() =>
                {
                    string url = string.Format(openId, domain);

                    Logger.Debug("Checking Key Url: {0}", url);
                    string versionString = VersionHelper.GetUserAgent();

                    // A new client is made on each attempt and disposed in the finally block, even
                    // when DownloadString throws.
                    WebClient client = new WebClient();

                    try
                    {
                        client.Headers.Add("User-Agent", versionString);
                        content = client.DownloadString(url);
                    }
                    finally
                    {
                        client.Dispose();
                    }

                    // An empty response is turned into an exception so that the attempt counts as
                    // a failure, not as a null configuration.
                    if (string.IsNullOrEmpty(content))
                    {
                        throw new Exception("Failed to retrieve OpenId Configuration");
                    }

                    // The result is written to the captured variable, which is returned after
                    // Execute completes.
                    openIdConfiguration = JsonConvert.DeserializeObject<OpenIdConfiguration>(content);
                }, nameof(DownloadOpenId), false, false);
            }
            catch (Exception exc)
            {
                const string ERROR = "Error for url: {0}, with response: {1}, retrieved from domain {2}, detailed error message -> {3}";
                var webException = exc as WebException;

                // Any exception other than WebException leaves unchanged through a bare throw,
                // which keeps its stack trace, and the fallback URL is not tried.
                if (!(exc is WebException))
                {
                    throw;
                }

                // A WebException with no response, such as a failure to connect, is also rethrown
                // without trying the fallback URL.
                if (webException.Response == null)
                {
                    throw;
                }

                // The error body from the server replaces content so that it appears in the log
                // entry below.
                using (Stream data = webException.Response.GetResponseStream())
                using (var reader = new StreamReader(data))
                {
                    content = reader.ReadToEnd();
                }

                Logger.Error(exc, ERROR, "DownloadOpenId", openId, content, exc.Message);

                // isRetry stops the recursion, so the fallback call never triggers a third
                // attempt.
                if (isRetry)
                {
                    throw;
                }

                return DownloadOpenId(domain, "https://{0}/.well-known/openid-configuration", true);
            }

            return openIdConfiguration;
        }
        /// <summary>
        /// Starts from GetBodyContent. For every export type except HtmlBodyOnly, it appends each
        /// Reference attachment after a placeholder. An attachment found among migrated documents
        /// becomes a link, and any other attachment becomes its plain name. The placeholder turns
        /// into the intro text only when at least one link was written.
        /// </summary>
        public static string BuildEmailChannelBody(Message message, string fromEmailAddress, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration, UserConfiguration userConfiguration)
        {
            var sb = new StringBuilder();
            string query = string.Empty;

            sb.AppendLine(GetBodyContent(message, allUsers, configuration));
            // Counts linked attachments only. Attachments listed by name alone do not count.
            int attachmentsCount = 0;

            // With HtmlBodyOnly the body content alone is returned.
            query = sb.ToString();

            if (configuration.ExportChannelMessageType != ExportChatMessage.HtmlBodyOnly)
            {
                var additionalSection = string.Empty;

                if (message.Attachments != null && message.Attachments.Count > 0)
                {
                    if (message.Attachments.Any(a => AttachmentTypes.Reference.Equals(a.ContentType)))
                    {
                        // The intro wording depends on the object type and import platform,
                        // through GetAttachmentLocation.
                        additionalSection = Constants.ATTACHMENTS_INTRO + GetAttachmentLocation(userConfiguration.ObjectType, configuration) + Constants.YOUR_ATTACHMENTS_ARE;
                        // The placeholder is written before the list because whether the intro is
                        // kept is known only after the loop.
                        sb.Append(Constants.ATTACHMENTS_PLACEHOLDER);

                        foreach (var attachment in message.Attachments.Where(ma => AttachmentTypes.Reference.Equals(ma.ContentType)))
                        {
                            // The sender is mapped to the import name of a configured user. If no
                            // mapping is found, the current user's ImportName is used as the owner
                            // of the migrated documents.
                            var fromEmailAddressReplaced = ValidateExistingMigratedEmailAddress(fromEmailAddress, configuration, userConfiguration);

                            if (string.IsNullOrEmpty(fromEmailAddressReplaced))
                            {
                                fromEmailAddressReplaced = userConfiguration.ImportName;
                            }

                            // The earlier migration record is looked up by that owner name and the
                            // attachment id. A null result means the document was not migrated for
                            // that owner.
                            var record = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, fromEmailAddressReplaced, attachment.Id);

                            if (record != null)
                            {
                                attachmentsCount++;
                                sb.Append(string.Format("<br /><a href='{0}' target='_blank'>{1}</a>", record.DestinationLocation, record.Name));
                            }
                            else
                            {
                                sb.Append(string.Format("<br />{0}", attachment.Name));
                            }
                        }
                    }
                }

                // For example, three Reference attachments with no records give three names and no
                // intro. If one of them is found, the intro is kept and one link appears.
                if (attachmentsCount == 0)
                {
                    additionalSection = string.Empty;
                }

                query = sb.ToString().Replace(Constants.ATTACHMENTS_PLACEHOLDER, additionalSection);
            }

            return query;
        }

        /// <summary>
        /// Joins, in this order: one summary line per quoted Teams message, the message body, and
        /// then, for application-sent messages, the text of card attachments. Quoted-message tags
        /// are removed from message.Body.Content in place, so the caller's message object is
        /// changed.
        /// </summary>
        public static string GetBodyContent(Message message, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration)
        {
            StringBuilder sb = new StringBuilder();

            if (message.Attachments != null && message.Attachments.Any())
            {

                // Only TeamsMessageReference attachments become quoted-message summary lines.
                foreach (var attachment in message.Attachments.Where(a => AttachmentTypes.TeamsMessageReference.Equals(a.ContentType)))
                {
                    string builder;
                    builder = BuildTeamsChatAttachmentDetail(attachment, allUsers, configuration, out string body);

                    if (!string.IsNullOrEmpty(builder))
                    {
                        sb.AppendLine(builder);

                        if (!string.IsNullOrEmpty(body))
                        {
                            // Removes the attachment tag returned through body, so the quoted
                            // message appears only as the summary line written above. Nothing is
                            // removed when no summary was built.
                            message.Body.Content = message.Body.Content.Replace(body, string.Empty);
                        }
                    }
                }
            }

            if (message.Body != null)
            {
                sb.AppendLine(message.Body.Content);
            }

            // Every attachment that is not of the Reference type is parsed here as card JSON,
            // including any quoted-message references already handled above.
            if (message.From?.Application != null && message.Attachments != null && message.Attachments.Any())
            {
                foreach (var attachment in message.Attachments.Where(a => !AttachmentTypes.Reference.Equals(a.ContentType)))
                {
                    if (!string.IsNullOrEmpty(attachment.Content))
                    {
                        // Invalid JSON throws from JsonConvert, and that exception is not caught
                        // in this method.
                        AttachmentContent.Content content = JsonConvert.DeserializeObject<AttachmentContent.Content>(attachment.Content);

                        if (content != null)
                        {
                            if (!string.IsNullOrEmpty(content.Summary))
                            { 
                                // Each non-empty summary is written first, followed by the title,
                                // subtitle and text of each section, in that order.
                                sb.AppendLine(content.Summary);
                            }

                            if (content.Sections != null)
                            {
                                foreach (var section in content.Sections)
                                {
                                    if (!string.IsNullOrEmpty(section.ActivityTitle))
                                    { 
                                        sb.AppendLine(section.ActivityTitle);
                                    }

                                    if (!string.IsNullOrEmpty(section.ActivitySubtitle))
                                    { 
                                        sb.AppendLine(section.ActivitySubtitle);
                                    }

                                    if (!string.IsNullOrEmpty(section.ActivityText))
                                    { 
                                        sb.AppendLine(section.ActivityText);
                                    }
                                }
                            } 
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps a sender address to an import name. It first tries the current user, then the first
        /// configured user whose ExportName matches either the full address or GetEmailNamePart of
        /// it, ignoring case. It returns an empty string when nothing matches or an exception
        /// occurs, and the caller then falls back.
        /// </summary>
        private static string ValidateExistingMigratedEmailAddress(string fromEmailAddress, Configuration configuration, UserConfiguration userConfiguration)
        {
            string emailAddress = string.Empty;

            try
            {
                var exportUser = userConfiguration.ExportName;

                if (string.Equals(exportUser, fromEmailAddress, StringComparison.InvariantCultureIgnoreCase) || string.Equals(exportUser, fromEmailAddress.GetEmailNamePart(), StringComparison.InvariantCultureIgnoreCase))
                {
                    emailAddress = userConfiguration.ImportName;
                    return emailAddress;
                }

                var existingUserMigrated = configuration.UserConfigurations.FirstOrDefault(uc => string.Equals(uc.ExportName, fromEmailAddress, StringComparison.InvariantCultureIgnoreCase) || string.Equals(uc.ExportName, fromEmailAddress.GetEmailNamePart(), StringComparison.InvariantCultureIgnoreCase));

                if (existingUserMigrated != null)
                { 
                    emailAddress = existingUserMigrated.ImportName;
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "An error occured while checking if email address exist in existing configuration");
            }

            return emailAddress;
        }

        /// <summary>
        /// Turns an object type into the location phrase used in the attachments intro. For User,
        /// the phrase depends on whether the import platform is GoogleApps. Any type not listed
        /// returns its enum name.
        /// </summary>
        public static string GetAttachmentLocation(UserType userType, Configuration configuration)
        {
            bool isGoogleSource = configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps;

            switch (userType)
            {
                case UserType.TeamChannel:
                case UserType.DistributionList:
                    return Constants.YOUR_TEAM_SITE;

                case UserType.User:
                    if (!isGoogleSource)
                    {
                        return Constants.YOUR_PERSONAL_LIBRARY;
                    }

                    return Constants.ORIGINAL_SENDER_LIBRARY;

                case UserType.UnifiedGroup:
                    return Constants.YOUR_GROUP_SITE;

                case UserType.TeamDrive:
                    return Constants.YOUR_SHARED_DRIVE_LIBRARY;
            }

            return userType.ToString();
        }

        /// <summary>
        /// Guid.TryParse accepts the usual Guid text forms and returns false for null, so null or
        /// malformed input both end in the exception below.
        /// </summary>
        public static Guid ValidateGroupId(string groupId)
        {
            Guid newGuid;

            if (Guid.TryParse(groupId, out newGuid))
            {
                return newGuid;
            }

            throw new Exception(groupId + " is an invalid unique guid identifier");
        }

        /// <summary>
        /// Caps the page size at 50 and leaves smaller values as they are, zero and negatives
        /// included. For example, 100 becomes 50 and 20 stays 20.
        /// </summary>
        public static int ValidateMaxPageSizeChannels(int pageSize)
        {
            if (pageSize > 50)
            {
                pageSize = 50;
            }

            return pageSize;
        }

        public static string GetObjectMovedToFromOneNoteBookResponse(string sharePointHost, string response)
        {
            if (string.IsNullOrEmpty(response) || string.IsNullOrEmpty(sharePointHost))
            {
                return null;
            }

            try
            {
                var htmlDocument = new HtmlDocument();
                byte[] byteArray = Encoding.ASCII.GetBytes(response);
                htmlDocument.Load(new MemoryStream(byteArray));
                // With HtmlAgilityPack, SelectNodes returns null when no anchor matches. The
                // exception that the Select then raises is caught below, so the result is still
                // null.
                var linkNodes = htmlDocument.DocumentNode.SelectNodes("//a[@href]")
                            .Select(p => p.Attributes["href"])
                            .Select(p => p.Value)
                            .ToList();

                if (linkNodes.Any())
                {
                    return "https://" + sharePointHost + linkNodes.First();
                }
            }
            catch (Exception exc)
            {
                Logger.Warn(exc, "Exception, {0} {1}", "GetObjectMovedToFromOneNoteBookResponse", exc.Message);
            }

            return null;
        }

        /// <summary>
        /// Trims the recorded grants for this group and this export or import side. Any role that
        /// existingMembers already shows for the admin's email is removed from PermissionsAdded.
        /// The group itself is not changed here. A null member list leaves everything as it is.
        /// </summary>
        public static void CheckRemoveAdmin(bool isExport, Guid groupId, List<InternalSystemGroupMember> existingMembers)
        {
            if (existingMembers == null)
            {
                Logger.Debug("CheckRemoveAdmin Existing members is null");
                return;
            }

            // Only this group's entries for this side are trimmed.
            foreach (var setting in PermissionsToRemove.Where(@as => @as.IsExport == isExport && @as.GroupId == groupId))
            {
                // Remove takes out the first equal entry and shifts later items left, so j is
                // stepped back to look at the same index again. For example, with
                // ["member","owner"] both existing, the list becomes ["owner"] and then [].
                for (int j = 0; j < setting.PermissionsAdded.Count; j++)
                {
                    var permission = setting.PermissionsAdded[j];

                    // The candidate is keyed by the admin's email, the group id text and the role
                    // name. Contains depends on how InternalSystemGroupMember defines equality.
                    var ism = new InternalSystemGroupMember()
                    {
                        MemberId = setting.Email,
                        GroupId = groupId.ToString(),
                        MemberType = permission
                    };

                    if (existingMembers.Contains(ism))
                    {
                        setting.PermissionsAdded.Remove(permission);
                        j--;
                    }
                }
            }
        }

        /// <summary>
        /// Extension that throws with groupName in the message when the group is null, and does
        /// nothing otherwise.
        /// </summary>
        public static void IsValidGroup(this InternalO365Group group, string groupName)
        {
            if (group == null)
            {
                throw new Exception(groupName + " returned NULL value");
            }
        }

        /// <summary>
        /// Wraps the admin as a single member with the given roles. The result is empty when the
        /// admin's email is not in users.
        /// </summary>
        public static List<ChannelMember> ConvertAdminToMemberId(string adminEmail, List<string> roles, IDictionary<string, UserGroupDetailed> users)
        {
            return ConvertChannelMembersToIds(new List<ChannelMember>() { new ChannelMember() { Email = adminEmail, Roles = roles } }, users);
        }

        /// <summary>
        /// Builds Graph user bind entries for each member whose Email is a key in users, keeping
        /// the input order. Members not found are logged and skipped. A null input list gives an
        /// empty list.
        /// </summary>
        public static List<ChannelMember> ConvertChannelMembersToIds(List<ChannelMember> channelMembers, IDictionary<string, UserGroupDetailed> users)
        {
            if (channelMembers == null)
            {
                Logger.Debug("ConvertChannelMembersToIds ChannelMembers {0} - NULL value", "channelMembers");
                return new List<ChannelMember>();
            }

            List<ChannelMember> uniqueIds = new List<ChannelMember>();

            foreach (var member in channelMembers)
            {
                if (users.TryGetValue(member.Email, out var user))
                {
                    // Role names are lowercased, and null entries stay null. A null or empty role
                    // list becomes an empty list.
                    uniqueIds.Add(new ChannelMember()
                    {
                        OdataType = Constants.CONVERSATION_MEMBERS_USERS,
                        UserOdataBind = string.Format(Constants.CONVERSATION_MEMBERS_USERS_BIND, user.UniqueId),
                        Roles = member.Roles != null && member.Roles.Any() ? member.Roles.Select(@as => @as?.ToLower()).ToList() : new List<string>(0),
                        UserId = user.UniqueId,
                        Email = member.Email,
                    });
                }
                else
                {
                    Logger.Warn("Teams chat: {0} - does not exist in Google users report so we cannot add as a user!", member.Email);
                }
            }

            return uniqueIds;
        }

        /// <summary>
        /// Returns a dictionary holding only the MEMBERS_BIND key, whose single bind string points
        /// to the admin named in ExchangeWsAdminName. If the admin is not in users, or users is
        /// null, the dictionary is empty.
        /// </summary>
        public static Dictionary<string, object> ConvertAdminToAdId(Configuration configuration, IDictionary<string, UserGroupDetailed> users)
        {
            if (users == null)
            {
                return new Dictionary<string, object>(0);
            }

            Dictionary<string, object> adminsBind = new Dictionary<string, object>();

            UserGroupDetailed adminUser;
            if (users.TryGetValue(configuration.ExchangeWsAdminName, out adminUser))
            {
                adminsBind.Add(Constants.MEMBERS_BIND, new List<string>(1) { string.Format(Constants.CONVERSATION_MEMBERS_USERS_BIND, adminUser.UniqueId) });
            }

            return adminsBind;
        }

        /// <summary>
        /// Compares without regard to case. Null or unknown values give false.
        /// </summary>
        public static bool IsSharedOrPrivateChannel(string membershipType)
        {
            return Constants.CHANNEL_PRIVATE.Equals(membershipType, StringComparison.OrdinalIgnoreCase) ||
                   Constants.CHANNEL_SHARED.Equals(membershipType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null or empty input throws before any comparison, and any value other than the three
        /// known types throws ArgumentException.
        /// </summary>
        public static ChannelMembershipType GetChannelType(string membershipType)
        {
            ThrowIf.Argument.IsEmpty(membershipType, nameof(membershipType));

            if (membershipType.Equals(Constants.CHANNEL_PRIVATE, StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Private;
            }

            if (membershipType.Equals(Constants.CHANNEL_SHARED, StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Shared;
            }
           
            if (membershipType.Equals(Constants.CHANNEL_STANDARD, StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Standard;
            }

            throw new ArgumentException("Only Standard, Shared and Private channels are supported");            
        }

        /// <summary>
        /// For an ODataError, returns the service's error code and message. For any other
        /// exception, returns its Message.
        /// </summary>
        public static string TryGetUserFriendlyMessage(Exception ex)
        {
            if (ex is ODataError oDataError)
            {
                return oDataError.Error.Code + ": " + oDataError.Error.Message;
            }

            return ex.Message;
        }

        public static string GetSafePrivateSiteUrl(string url)
        {
            return O365GroupHelper.GetHostAndPath(url, out _, out _, true, true);
        }

        /// <summary>
        /// The Uri constructor throws for a relative or malformed URL. The query and fragment are
        /// never part of the result.
        /// </summary>
        public static string GetHostAndPath(string url, out string host, out string path, bool withScheme = true, bool isPrivateChannel = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                host = string.Empty;
                path = string.Empty;

                return string.Empty;
            }

            var uri = new Uri(url);
            host = (withScheme ? uri.Scheme + Uri.SchemeDelimiter + uri.Host : uri.Host).Trim('/');
            var chunks = 3;

            // Outside private channels, a URL with more than three segments keeps the whole path.
            // With three or fewer segments the result is the same either way.
            if (!isPrivateChannel && uri.Segments.Length > 3)
            {
                chunks = uri.Segments.Length;
            }

            path = string.Join(string.Empty, uri.Segments.Take(chunks)).TrimEnd('/');

            if (string.IsNullOrEmpty(path))
            {
                path = "/";
            }

            return host + path;
        }

        /// <summary>
        /// Only directory-user members are converted. Any other member type returns null, and
        /// BuildChannelMembers filters those out.
        /// </summary>
        public static ChannelMember BuildChannelMember(ConversationMember conversationMember)
        {
            if (conversationMember is not AadUserConversationMember userConversationMember)
            {
                return null;
            }

            return new()
            {
                Id = userConversationMember.Id,
                Roles = userConversationMember.Roles.ToList(),
                DisplayName = userConversationMember.DisplayName,
                Email = userConversationMember.Email,
                UserId = userConversationMember.UserId
            };
        }

        public static List<ChannelMember> BuildChannelMembers(IList<ConversationMember> conversationMembers)
        {
            var members = new List<ChannelMember>();

            if (conversationMembers == null || !conversationMembers.Any())
            {
                return members;
            }

            // Keeps the input order and drops the null results of non-user members.
            members.AddRange(conversationMembers.ToList().Select(BuildChannelMember).Where(x => x != null).ToList());

            return members;
        }

        public static Core.Channel BuildChannel(Microsoft.Graph.Models.Channel channel)
        {
            if (channel == null)
            {
                return null;
            }
            // MembershipType becomes the Graph enum's name through ToString. The channel-type
            // helpers in this class compare that name with their constants, ignoring case.
            var result = new Core.Channel()
            {
                Id = channel.Id,
                Description = channel.Description,
                DisplayName = channel.DisplayName,
                Email = channel.Email,
                MembershipType = channel.MembershipType?.ToString(),
                WebUrl = channel.WebUrl,
                ChannelMembers = BuildChannelMembers(channel.Members),
                CreatedDateTime = channel.CreatedDateTime,
                IsFavoriteByDefault = channel.IsFavoriteByDefault
            };
            return result;
        }

        /// <summary>
        /// Reads a quoted Teams message reference and returns one line saying who said what, built
        /// from the resolved sender email, the sender's display name and the message preview.
        /// Through body it outputs the attachment tag with the quoted message id, so the caller can
        /// strip it from the message. Any exception is logged and gives an empty result with an
        /// empty body.
        /// </summary>
        private static string BuildTeamsChatAttachmentDetail(Attachment attachment, IDictionary<string, UserGroupDetailed> allUsers, Configuration configuration, out string body)
        {
            body = string.Empty;
            var messageTemplate = string.Empty;

            try
            {
                // Repeats the caller's type filter, so any other attachment type gives an empty
                // result.
                if (attachment.ContentType != AttachmentTypes.TeamsMessageReference)
                {
                    return string.Empty;
                }

                var chatReference = JsonConvert.DeserializeObject<TeamsChatMessageReference>(attachment.Content);

                if (chatReference != null)
                {
                    StringBuilder template = new StringBuilder();
                    string email = Constants.UNKNOWN_MESSAGE;
                    string name = string.Empty;
                    // Without a user map, the email stays UNKNOWN_MESSAGE and the name stays
                    // empty.
                    if (allUsers != null)
                    {
                        email = O365UserEmailResolver.GetEmailFromUserId(chatReference.MessageSender.User.Id, allUsers, configuration);
                        name = chatReference?.MessageSender?.User?.DisplayName;
                    }

                    template.AppendLine(email + " said to " + name + " who is part of the message details: \"" + chatReference.MessagePreview + "\"");
                    // The tag is built in the same form as the attachment tag in the message body,
                    // so the Replace in GetBodyContent can find it.
                    body = "<attachment id=\"" + chatReference.MessageId + "\"></attachment>";

                    messageTemplate = template.ToString();
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Exception BuildTeamsChatAttachmentDetail");
                return string.Empty;
            }

            return messageTemplate;
        }

        /// <summary>
        /// Compares without regard to case. Null gives false.
        /// </summary>
        public static bool IsSharedChannel(string membershipType)
        {
            return Constants.CHANNEL_SHARED.Equals(membershipType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Compares without regard to case. Null gives false.
        /// </summary>
        public static bool IsPrivateChannel(string membershipType)
        {
            return Constants.CHANNEL_PRIVATE.Equals(membershipType, StringComparison.OrdinalIgnoreCase);
        }
    }
}
