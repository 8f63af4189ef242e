/*
 * Static helpers for migrating group and team content: they detect a team from a group's extra
 * data, grant the admin account membership and ownership of a group, build HTML text for exported
 * channel messages, fetch a domain's configuration document, and validate small inputs.
 * CheckAddAdminOwnerMemberGroup and CheckRemoveAdmin share the static PermissionsToRemove list.
 * The first appends one record per group listing the roles it granted. The second later drops,
 * from records that match, the roles a supplied member list still shows. BuildEmailChannelBody
 * gets the message text from GetBodyContent and the note above the attachment list from
 * GetAttachmentLocation.
 */
using mireza.Common;
using mireza.Migration.Core;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public static class O365GroupHelper
    {
        /// <summary>
        /// One logger, named after the class, is shared by every static method here.
        /// </summary>
        static NLog.Logger logger = LogManager.GetLogger(nameof(O365GroupHelper));


        /// <summary>
        /// list to track users and groups added to Unified Groups when admin is not a member or owner, allow for removing user after exports
        /// </summary>
        public static List<GroupCleanup> PermissionsToRemove = new List<GroupCleanup>();

        /// <summary>
        /// Returns whether the additional data marks the group as a team.
        /// </summary>
        /// <param name="additionalData"></param>
        /// <returns></returns>
        public static bool IsMicrosoftTeam(IDictionary<string, object> additionalData)
        {
            // Each condition guards the next lookup, so a missing key, a value that is not a
            // JArray, or an empty array all fall through to false and nothing throws.
            if (additionalData != null)
            {
                if (additionalData.ContainsKey("resourceProvisioningOptions"))
                {
                    var options = additionalData["resourceProvisioningOptions"] as JArray;
                    if (options != null)
                    {
                        if (options.HasValues)
                        {
                            // The check is only on the array's element values; a single element
                            // "Team" among other options is enough to return true.
                            return options.Children().Contains("Team");
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Makes the admin account a member of the group if it is not one, and an owner unless
        /// IsOwnedObject is set. One cleanup record in PermissionsToRemove holds every grant that
        /// succeeded. An admin email
        /// missing from the reader's Users map only produces a debug entry.
        /// </summary>
        public static void CheckAddAdminOwnerMemberGroup(CheckAddAdminOwnerMemberGroupArgs checkAddAdminOwnerMemberGroupArgs)
        {
            // These checks run before any Graph call, so a bad argument throws at once and adds
            // nothing to PermissionsToRemove.
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs, nameof(checkAddAdminOwnerMemberGroupArgs));
            ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.AdminEmail, nameof(checkAddAdminOwnerMemberGroupArgs.AdminEmail));
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs.GraphServiceReader, nameof(checkAddAdminOwnerMemberGroupArgs.GraphServiceReader));
            ThrowIf.Argument.IsNull(checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter, nameof(checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter));
            ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.GroupId, nameof(checkAddAdminOwnerMemberGroupArgs.GroupId));

            string activeDirectoryUserId;
            List<string> permissionsAdded = new List<string>();
            // The Users map on the reader turns the admin email into the directory id. Only an
            // email found in it leads to any grant.
            if (checkAddAdminOwnerMemberGroupArgs.GraphServiceReader.Users.ContainsKey(checkAddAdminOwnerMemberGroupArgs.AdminEmail) == true)
            {
                activeDirectoryUserId = checkAddAdminOwnerMemberGroupArgs.GraphServiceReader.Users[checkAddAdminOwnerMemberGroupArgs.AdminEmail];
                ThrowIf.Argument.IsEmpty(checkAddAdminOwnerMemberGroupArgs.GroupId, nameof(checkAddAdminOwnerMemberGroupArgs.GroupId));
                ThrowIf.Argument.IsEmpty(activeDirectoryUserId, nameof(activeDirectoryUserId));
                // CheckMemberGroups is given a one-element list holding this group's id. An empty
                // result means the admin is not a member, so the member add runs. A null result
                // skips the member add, but the owner add can still run.
                var spMembers = checkAddAdminOwnerMemberGroupArgs.GraphServiceReader.CheckMemberGroups(activeDirectoryUserId, new List<string> { checkAddAdminOwnerMemberGroupArgs.GroupId.ToString() });
                if (spMembers != null && spMembers.Count == 0)
                {
                    logger.Debug($"CheckAddAdminOwnerMemberGroup: adding member admin account... admin email: {checkAddAdminOwnerMemberGroupArgs.AdminEmail} active directory id: {activeDirectoryUserId} group: {checkAddAdminOwnerMemberGroupArgs.GroupId}  ");
                    // A failed add is logged and swallowed. Only roles that were really granted
                    // reach permissionsAdded, so cleanup never tries to undo a grant that did not
                    // happen.
                    try
                    {
                        // add member
                        checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter.AddGroupMember(activeDirectoryUserId, checkAddAdminOwnerMemberGroupArgs.GroupId, new List<HttpStatusCode> { HttpStatusCode.NotFound });
                        permissionsAdded.Add(InternalSystemGroupMember.MemberTypes.Member.ToString());
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, $"CheckAddAdminOwnerMemberGroup: warning adding member admin account... {ex.Message}");
                    }
                }
                // The owner add does not depend on the membership result. It runs whenever
                // IsOwnedObject is false, even when the admin was already a member.
                if (!checkAddAdminOwnerMemberGroupArgs.IsOwnedObject)
                {
                    try
                    {
                        // adding also owner
                        checkAddAdminOwnerMemberGroupArgs.GraphServiceWriter.AddGroupOwner(activeDirectoryUserId, checkAddAdminOwnerMemberGroupArgs.GroupId, new List<HttpStatusCode> { HttpStatusCode.NotFound });
                        permissionsAdded.Add(InternalSystemGroupMember.MemberTypes.Owner.ToString());
                    }
                    catch (Exception errorAddingAdmin)
                    {
                        logger.Error(errorAddingAdmin, $"CheckAddAdminOwnerMemberGroup: error adding admin {checkAddAdminOwnerMemberGroupArgs.AdminEmail} as member owner {activeDirectoryUserId}");
                    }
                }

                // One record holds every role added here; CheckRemoveAdmin later edits its list in place.
                if (permissionsAdded.Count > 0)
                {
                    // Roles are stored as enum names such as "Member" and "Owner". For example, if
                    // the member add throws and the owner add succeeds, the record holds only
                    // "Owner".
                    PermissionsToRemove.Add(new GroupCleanup
                    {
                        GroupId = checkAddAdminOwnerMemberGroupArgs.GroupId,
                        ActiveDirectoryUserId = activeDirectoryUserId,
                        IsExport = checkAddAdminOwnerMemberGroupArgs.IsExport,
                        PermissionsAdded = permissionsAdded,
                        Email = checkAddAdminOwnerMemberGroupArgs.AdminEmail
                    });
                }
            }
            else
            {
                logger.Debug($"CheckAddAdminOwnerMemberGroup: Cannot add admin, not found in active directory.. admin email: {checkAddAdminOwnerMemberGroupArgs.AdminEmail}");
            }
        }


        /// <summary>
        /// download domain setting document
        /// https://contoso.sharepoint.com/_layouts/15/msappredirect.aspx  
        /// https://localhost:44367/msappredirect
        /// https://github.com/OfficeDev/microsoft-teams-sample-complete-csharp/blob/master/Microsoft-Teams-Sample-Complete-CSharp/Startup.cs       
        /// </summary>
        public static OpenIdConfiguration DownloadOpenId(string domain)
        {
            // The domain is put into the Configuration.wellKnown format string to build the
            // request address. A download failure throws from DownloadString.
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            string stringResult;
            var url = string.Format(Configuration.wellKnown, domain);
            using (System.Net.WebClient httpClient = new System.Net.WebClient())
            {
                stringResult = httpClient.DownloadString(url);
            }
            // An empty response is treated as an error here, not passed on to the JSON parser.
            if (string.IsNullOrEmpty(stringResult))
            {
                throw new Exception("Error getting domain configuration document");
            }
            var openIdConfiguration = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenIdConfiguration>(stringResult);
            return openIdConfiguration;
        }

        /// <summary>
        /// build email body
        /// </summary>
        /// <param name="message"></param>
        /// <param name="configuration"></param>
        /// <param name="userConfiguration"></param>
        /// <returns></returns>
        public static string BuildEmailChannelBody(ChannelMessage.Message message, Core.Configuration configuration, UserConfiguration userConfiguration)
        {
            // Both StringBuilder content and the returned string stay empty unless the configured
            // export type includes attachments. For any other export type the method returns an
            // empty string, not the message body.
            StringBuilder sb = new StringBuilder();
            string imported = string.Empty;

            // The body text is taken from GetBodyContent, so card summaries from applications are
            // part of it too.
            sb.AppendLine(GetBodyContent(message));
            int count = 0;
            if (configuration.ExportChannelMessageType == ExportChatMessage.BodyFilterAndAttachementsMessage
                || configuration.ExportChannelMessageType == ExportChatMessage.AttachementsMessage)
            {
                string appendMessage = string.Empty;
                if (message.Attachments != null && message.Attachments.Count > 0)
                {
                    // appendMessage is the heading plus the location note from
                    // GetAttachmentLocation. It is inserted only if at least one attachment link
                    // is written below.
                    appendMessage = "<p><strong>Attachements</strong></p>" + GetAttachmentLocation(userConfiguration.ObjectType, configuration);
                    sb.Append("<h1>Attachements</h1>");
                    // Only attachments whose content type is the code-snippet card are listed.
                    // Other attachments get no entry even when the message has them.
                    foreach (var item in message.Attachments.Where(d => "application/vnd.microsoft.card.codesnippet".Equals(d.ContentType)))
                    {
                        // A migrated document is looked up by import name and attachment id. A
                        // match becomes a link to its destination, and a miss shows just the
                        // attachment name.
                        var migrated = InternalDocumentRecord.TryFindExistingMigratedDocument(configuration, userConfiguration.ImportName, item.Id);
                        if (migrated != null)
                        {
                            count++;
                            sb.Append($"<li><a href='{migrated.DestinationLocation}'>{migrated.Name}</a></li>");
                        }
                        else
                        {
                            sb.Append($"<li>{item.Name}</li>");
                        }
                    }
                }
                // Example: two snippet attachments, one found as migrated, give count 1, so the
                // heading stays. If none are found, count is 0 and the placeholder is replaced
                // with nothing.
                if (count == 0)
                {
                    appendMessage = string.Empty;
                }
                // The h1 text written earlier is only a placeholder. It marks where the heading
                // and location note go once count is known.
                imported = sb.ToString().Replace("<h1>Attachements</h1>", appendMessage);
            }

            return imported;
        }


        /// <summary>
        /// Returns the message body followed by text taken from application-sent snippet cards,
        /// each piece on its own line. It is empty when there is neither.
        /// </summary>
        public static string GetBodyContent(ChannelMessage.Message message)
        {
            StringBuilder sb = new StringBuilder();

            if (message.Body != null)
            {
                sb.AppendLine(message.Body.Content);
            }

            // Cards are read only when the sender is an application and attachments exist. For
            // user messages the result is just the body.
            if (message.From != null && message.From.Application != null && message.Attachments != null)
            {
                // deal with cards from 3rd party sources
                foreach (var item in message.Attachments.Where(d => "application/vnd.microsoft.card.codesnippet".Equals(d.ContentType)))
                {
                    // bot messages comes from here, if found extract summary and adaptive card message
                    if (!string.IsNullOrEmpty(item.Content))
                    {
                        // The attachment content is parsed as JSON into the card model. Invalid
                        // JSON throws out of this method.
                        AttachmentContent.Content content = Newtonsoft.Json.JsonConvert.DeserializeObject<AttachmentContent.Content>(item.Content);
                        if (content != null)
                        {
                            if (!string.IsNullOrEmpty(content.Summary))
                            {
                                sb.AppendLine(content.Summary);
                            }
                            if (content.Sections != null)
                            {
                                foreach (AttachmentContent.Section section in content.Sections)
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
            // Summary, then each section's title, subtitle and text, are added in that order, and
            // empty values are skipped.
            return sb.ToString();
        }

        /// <summary>
        ///  "user/XXXXX/documents" "user/XXXXX/drive"
        /// </summary>
        /// <returns></returns>
        public static string GetAttachmentLocation(UserType userType, Core.Configuration configuration)
        {
            // v1 is true only when the import platform is GraphApi. It changes only the note for
            // the User type.
            bool v1 = false;
            v1 = configuration.MigrationPlatformImport == MigrationPlatformImport.GraphApi;

            switch (userType)
            {
                case UserType.Team: // "teams/XXXXX/documents" "team/XXXXX/drive"
                case UserType.StandardGroup: // "groups/XXXXX/documents" "group/XXXXX/drive"
                    return "<p>The attachments from the messages were copied to the sites document library.</p>";
                case UserType.User:
                    if (!v1)
                        return "<p>The attachments from the messages were copied to the users' drive. </p>";
                    else
                        return "<p>The attachments from the messages were copied to the migrate mail folder under the users' drive. </p>";
                case UserType.SharedMailBox: // "shared/documents" "shared/drive"
                    return "<p>The attachments from the messages were copied to the Migrated Mail/Folder Name</p>";
                case UserType.DriveType: // "drive"
                    return "<p>The attachments from the messages were copied to the Migrated Mail/Folder Name</p>";
                // A type not listed here gets its enum name as plain text, with no HTML paragraph.
                default:
                    break;
            }
            return userType.ToString();
        }

        /// <summary>
        /// TryParse accepts the usual Guid text forms, with or without braces or hyphens. Any other
        /// input, null included, raises an exception that quotes the input.
        /// </summary>
        public static Guid ValidateGroupId(string groupId)
        {
            Guid groupsId;
            if (Guid.TryParse(groupId, out groupsId))
            {
                return groupsId;
            }
            throw new Exception($"{groupId} must be a Guid");
        }

        /// <summary>
        /// Clamps only from above. For example, 250 becomes 100, while 0 or a negative size is
        /// returned unchanged.
        /// </summary>
        public static int ValidateMaxPageSizeChannels(int pageSize)
        {
            if (pageSize > 100)
            {
                pageSize = 100;
            }
            return pageSize;
        }

        /// <summary>
        /// OneNote can be downloaded and uploaded directly if there's a sharepoint's site containing the group id string at the end.
        /// </summary>
        /// <param name="sharePointHost">https://contoso.sharepoint.com</param>
        /// <param name="groupId">{1BACD9F2-A590-5482-83C6-BE84EF31BD82}</param>
        /// <returns></returns>
        public static string GetOneNoteBookUrl(string sharePointHost, Guid groupId)
        {
            // The Guid is written in its default form: 36 lowercase characters with hyphens and no
            // braces.
            return $"{sharePointHost}/sites/{groupId}/SiteAssets/OneNote.one";
        }

        /// <summary>
        /// Strips from each cleanup record with the same IsExport every permission type the admin
        /// still holds in existingMembers, matched by email, this groupId and type. Only records
        /// whose own GroupId is this groupId are used, and they are never removed from PermissionsToRemove. A
        /// null list changes nothing.
        /// </summary>
        public static void CheckRemoveAdmin(bool isExport, Guid groupId, List<InternalSystemGroupMember> existingMembers)
        {
            // A null list returns early. An empty list runs the loop but finds no match, so it
            // changes nothing either.
            if (existingMembers == null)
            {
                logger.Debug($"CheckRemoveAdmin: No members/no owners");
                return;
            }
            // This query is deferred and runs again on each Count and ElementAt call. It stays
            // stable because only the PermissionsAdded lists change here, not PermissionsToRemove.
            var toRemove = PermissionsToRemove.Where(d => d.IsExport == isExport && d.GroupId == groupId);
            for (int i = 0; i < toRemove.Count(); i++)
            {
                GroupCleanup removeGroupPersmission = toRemove.ElementAt(i);

                // remove permissions found in existing instead of difference
                for (int j = 0; j < removeGroupPersmission.PermissionsAdded.Count; j++)
                {
                    var permissionType = removeGroupPersmission.PermissionsAdded[j];
                    // The probe uses the admin email as MemberId and the group id as a Guid
                    // string. Whether it matches depends on InternalSystemGroupMember's equality
                    // and on how existing members store those values.
                    InternalSystemGroupMember InternalSystemGroupMember = new InternalSystemGroupMember
                    {
                        MemberId = removeGroupPersmission.Email,
                        GroupId = groupId.ToString(),
                        MemberType = permissionType.ToString()
                    };
                    bool found = existingMembers.Contains(InternalSystemGroupMember);
                    if (found)
                    {
                        // permission still on archiving script will be removed in clean up, no need to do it here asyc causes issues
                        removeGroupPersmission.PermissionsAdded.Remove(permissionType);
                        // Removing at index j shifts the later roles down by one. Stepping j back
                        // makes the next pass read the role that moved into this slot.
                        j--;
                    }
                }
            }
        }
    }
}
