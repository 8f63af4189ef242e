/*
 * Copies one user's calendars and appointments from the local migration store into an Exchange
 * mailbox through Exchange Web Services. ImportCalendars drives the run. It reads the mailbox time
 * zone once into a field. Then, for each stored calendar, it resolves or creates the target
 * folder, may copy sharing permissions (sending a sharing invitation per grantee), and imports
 * that calendar's appointments. Each appointment is skipped if the folder scanner already holds
 * it; otherwise it is expanded into native appointments, created, given its attachments, and
 * patched for recurrence exception dates and added dates. Per-calendar and per-appointment
 * failures are recorded as results and the loops continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Independentsoft.Exchange;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using CalendarPermissionLevel = Independentsoft.Exchange.CalendarPermissionLevel;
using ItemAttachment = mireza.Migration.Core.ItemAttachment;
using Sensitivity = Independentsoft.Exchange.Sensitivity;

/// <summary>
/// Category handling comes from CategoryAssignerBase. The categoryWriter assigned in the
/// constructor is inherited from it, since this sealed class does not declare that member itself.
/// </summary>
internal sealed class CalendarExchangeImporter : CategoryAssignerBase
{
    /// <summary>
    /// Exchange connection wrapper used for folder, item and attachment calls. Its inner Service
    /// object is used for sending mail and for reading the impersonated sender address.
    /// </summary>
    private readonly ExchangeService service;
    /// <summary>
    /// Resolves or creates the target folders and answers the ContainsAppointment lookups that keep
    /// already imported appointments from being created twice.
    /// </summary>
    private readonly ExchangeFolderScanner folderManager;
    /// <summary>
    /// Decides how the target folder is resolved (group or public folder versus mailbox calendar)
    /// and whether permissions are migrated at all.
    /// </summary>
    private readonly mireza.Migration.Core.UserConfiguration userConfig;
    /// <summary>
    /// Copied from ImportName. It keys every local database lookup and every recorded result for
    /// this user.
    /// </summary>
    private readonly String userEmail;
    /// <summary>
    /// Filled only by GetUserTimeZone. It stays null when the option is off, the lookup fails or no
    /// matching entry exists, and ProcessTimeZone then falls back to the configured zone.
    /// </summary>
    private string userTimeZone;

    /// <summary>
    /// These three values are used only to build the sharing invitation in SendMessage. If any of
    /// them is null or empty, no invitation is sent.
    /// </summary>
    private readonly String impersonationDisplayName;
    private readonly String impersonationEmail;
    private readonly String impersonationPrincipalType;

    /// <summary>
    /// Only stores its arguments. No Exchange call is made until ImportCalendars runs.
    /// </summary>
    public CalendarExchangeImporter(Configuration config, ExchangeService svc, mireza.Migration.Core.UserConfiguration userConfig, ExchangeFolderScanner folderManager, CategoryManager categoryManager, String impersonationDisplayName, String impersonationEmail, String impersonationPrincipalType)
        : base(config)
    {
        service = svc;
        this.userConfig = userConfig;
        this.userEmail = userConfig.ImportName;
        this.folderManager = folderManager;
        this.categoryWriter = categoryManager;
        this.impersonationDisplayName = impersonationDisplayName;
        this.impersonationEmail = impersonationEmail;
        this.impersonationPrincipalType = impersonationPrincipalType;
    }

    /// <summary>
    /// Shared by all instances. Messages go to the "Providers.Calendar" logger.
    /// </summary>
    private static readonly Logger logger = NLog.LogManager.GetLogger("Providers.Calendar");

    /// <summary>
    /// Entry point. The time zone must be read before any appointment is built, because
    /// ProcessTimeZone reads the field it sets. The statistics object receives a result for every
    /// calendar failure and every appointment.
    /// </summary>
    public void ImportCalendars(IUserStatistics statistics)
    {
        try
        {
            // GetUserTimeZone, called next, catches its own errors, so a time zone lookup failure
            // never stops the import.
            logger.Debug("start");

            // Get user time zone
            this.GetUserTimeZone();

            // Opens the local store of InternalCalendar records for this user. Each enumerated
            // entry supplies only an Id, and the full calendar is loaded from it.
            IDbAccess calendarEntries = DbAccessFactory.Create(this.configuration, typeof(InternalCalendar), this.userEmail, true, false, false);
            // Each calendar gets its own try block, so one broken calendar does not stop the
            // others.
            foreach (TableEntry calendarXml in calendarEntries.GetEntries(TableEntry.DEFAULT_TABLE_NAME, this.userEmail))
            {
                try
                {
                    InternalCalendar calendar = new InternalCalendar(this.configuration, this.userEmail);
                    calendar.Load(calendarXml.Id);

                    logger.Debug("Received folder {0}", calendar.Name);
                    // For group or public folders the calendar name is treated as a folder path
                    // and created with the Mix folder type if absent. For other objects the name
                    // is resolved as a calendar folder.
                    FolderId folderId = this.userConfig.IsGroupOrPublicFolder() ? this.folderManager.GetOrCreateFolderByPath(calendar.Name, BasicFolderType.Mix) : this.folderManager.GetCalendarFolder(calendar.Name);

                    // Permissions are copied only when the option is on, the object is not of type
                    // User, and it is not a group or public folder. For example, a room or
                    // resource object with ACL migration enabled gets its permissions copied,
                    // while an ordinary user's calendars do not.
                    if (this.configuration.MigrateCalendarACLs && (this.userConfig.ObjectType != UserType.User) && (!this.userConfig.IsGroupOrPublicFolder()))
                    {
                        this.ImportPermissions(statistics, calendar, folderId);
                    }

                    // Import the appointments if any is found inside
                    this.ImportAppointments(statistics, calendar, folderId);

                    // Delete the local entry
                    if (!this.configuration.RetainLocalData)
                        calendarEntries.Delete(calendarXml.Id);
                }
                catch (Exception ex)
                {
                    // Because the local delete sits inside the try after the import, a failed
                    // calendar keeps its local entry.
                    logger.Warn(ex, "Exception handling Calendar.Id: {0}, Message:{1}", calendarXml.Id, ex.Message);
                    // The failure is recorded with code 500. A synthetic identifier
                    // "CalendarId:<id>" is used because no single item is involved.
                    ItemResult.SaveCalendarImportResult(this.configuration, statistics, null, this.userEmail, string.Format("CalendarId:{0}", calendarXml.Id), ex, 500);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Exception Processing calendar folder. Message: {0}", ex.Message);
            // Errors outside the per-calendar loop, such as opening the store or enumerating its
            // entries, are rethrown wrapped so the caller sees the whole calendar import as
            // failed.
            throw new ExchangeWSImporterException(string.Format("Exception Processing calendar folder. Message: {0}", ex.Message), ex);
        }
    }

    /// <summary>
    /// Gets the user's time zone
    /// </summary>
    private void GetUserTimeZone()
    {
        // Without this option the mailbox is never asked. ProcessTimeZone then always uses the
        // configured Exchange2010WsTimeZone.
        if (this.configuration.ExchangeWsUseCalendarTimezone)
        {
            try
            {
                logger.Debug("Get the user's configuration");

                // Reads the mailbox user configuration object through the service wrapper. Its
                // entries are key/value dictionaries whose Values lists hold strings.
                Independentsoft.Exchange.UserConfiguration configuration = this.service.GetUserConfiguration();
                if (configuration != null && configuration.Entries != null)
                {
                    foreach (UserConfigurationDictionaryEntry entry in configuration.Entries)
                    {
                        // An entry matches only when both key and value have at least one value
                        // and the first key value equals "usertimezone", ignoring case. For
                        // example, a key "UserTimeZone" with value "W. Europe Standard Time"
                        // matches.
                        if (entry.Key != null && entry.Value != null
                            && entry.Key.Values != null && entry.Value.Values != null
                            && entry.Key.Values.Count > 0 && entry.Value.Values.Count > 0
                            && "usertimezone".Equals(entry.Key.Values[0], StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first value of the matching entry is kept. It is later
                            // passed to GetTimeZoneDefinition or matched against the time zone
                            // maps.
                            this.userTimeZone = entry.Value.Values[0];
                            logger.Debug("usertimezone: {0}", this.userTimeZone);
                            // The first matching entry wins, and any later duplicates are ignored.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as a warning only. userTimeZone keeps its previous value, which is null
                // on a fresh instance, so the configured zone is used.
                logger.Warn("Cannot get user time zone. Message: {0}", ex.Message);
            }
        }
    }

    /// <summary>
    /// Imports the calendar's permissions
    /// </summary>
    private void ImportPermissions(IUserStatistics statistics, InternalCalendar internalCalendar, FolderId folderId)
    {
        // Every failure here is caught at the end and only logged, so appointments are still
        // imported when permissions cannot be set.
        try
        {
            // Fetched with PropertyTag4095 included, because SendMessage needs that extended
            // property to build the folder entry id in the invitation.
            CalendarFolder folder = GetCalendarFolder(folderId);

            if (folder != null)
            {
                logger.Debug("Shared Users {0}", internalCalendar.SharedUsers.Count);

                // Tells the per-user method that this is the first grant. On a calendar other than
                // the main one, the first grant replaces the whole existing permission set, and
                // later grants extend it.
                bool firstSharedUser = true;
                if (internalCalendar.SharedUsers.Count > 0)
                {
                    foreach (String shared in internalCalendar.SharedUsers)
                    {
                        // Stored entries that FromString cannot parse (null) are skipped and do
                        // not clear the first-user flag, so the first parsable entry still starts
                        // the fresh set.
                        SharedUser sharedUser = SharedUser.FromString(shared);
                        if (sharedUser != null)
                        {
                            this.CreateCalendarPermissionSetForSharedUser(statistics, sharedUser, folder, firstSharedUser, InternalCalendar.MAIN_CALENDAR.Equals(internalCalendar.Name));
                            // The folder is read again after each grant, so the next user's change
                            // starts from the permission set just written instead of the stale
                            // copy.
                            folder = GetCalendarFolder(folderId);
                            firstSharedUser = false;
                        }
                    }
                }
                else
                {
                    // With no shared users, the main calendar is left untouched. Any other
                    // calendar has its permissions replaced.
                    if (!InternalCalendar.MAIN_CALENDAR.Equals(internalCalendar.Name))
                    {
                        // remove perms preserving user who ran migration
                        CalendarPermissionSet permissionSet = new CalendarPermissionSet();
                        // The new set holds a single entry, the service account at level None.
                        // Writing it replaces every entry the folder had before.
                        permissionSet.Permissions.Add(new CalendarPermission() { UserId = new UserId(this.service.UserEmail), Level = CalendarPermissionLevel.None });
                        Property permissions = new Property(FolderPropertyPath.PermissionSet, permissionSet);
                        FolderChange change = new FolderChange(folder.FolderId, permissions);

                        logger.Debug("ResetAllPermissions");
                        // Sends the whole replacement set in one folder update.
                        this.service.UpdateFolder(change);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logged with the calendar name. The exception is not rethrown.
            logger.Warn(ex, "Failed to process permissions for {0}. Message {1}", internalCalendar.Name, ex.Message);
        }
    }


    /// <summary>
    /// Gets the calendar folder with all its properties
    /// </summary>
    private CalendarFolder GetCalendarFolder(FolderId folderId)
    {
        // Requests every standard folder property plus the extended property PropertyTag4095,
        // which SendMessage later reads from folder.ExtendedProperties by that same definition.
        return this.service.GetFolder<CalendarFolder>(folderId, new List<PropertyPath>(FolderPropertyPath.AllPropertyPaths) { MapiPropertyDefinitions.PropertyTag4095 });
    }

    /// <summary>
    /// Sets the permission set fo a user
    /// </summary>
    private void CreateCalendarPermissionSetForSharedUser(IUserStatistics statistics, SharedUser sharedUser, CalendarFolder folder, bool firstUser, bool isMainCalendar)
    {
        // Kept outside the try block so both catch handlers can name the user. It is overwritten
        // by the domain replacement below.
        String email = sharedUser.EmailAddress;

        try
        {
            logger.Debug("CreateCalendarPermissionSetForSharedUser {0}", sharedUser);

            CalendarPermission calendarPermission = new CalendarPermission();

            // The address may be rewritten to a secondary domain according to configuration. The
            // grant and the duplicate check both use the rewritten address.
            DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.ToSecondaryDomainWhenUserMigratedOrAlwaysForFolders, this.configuration);

            calendarPermission.UserId = new UserId(email);

            // A named level is converted by its enum member name into the library's level. The
            // custom level, or a name with no matching member, falls back to
            // FreeBusyTimeAndSubjectAndLocation.
            if (sharedUser.PermissionLevel != mireza.Migration.Core.CalendarPermissionLevel.custom)
            {
                try
                {
                    // Parsing by name means the source enum names must match the library member
                    // names exactly. Any mismatch lands in the catch below.
                    calendarPermission.Level = mireza.Common.Enum<CalendarPermissionLevel>.Parse(sharedUser.PermissionLevel.ToString());
                }
                catch
                {
                    calendarPermission.Level = CalendarPermissionLevel.FreeBusyTimeAndSubjectAndLocation;
                }
            }
            else
            {
                calendarPermission.Level = CalendarPermissionLevel.FreeBusyTimeAndSubjectAndLocation;
            }

            // The read, edit and delete flags are derived from the same SecurityMask bits by the
            // three static helpers further down.
            calendarPermission.ReadItems = GetReadAccess(sharedUser);
            calendarPermission.EditItems = GetEditAccess(sharedUser);
            calendarPermission.DeleteItems = GetDeleteAccess(sharedUser);
            // A right counts only when every bit of the constant is set in the mask. If a constant
            // had two bits and the mask held only one of them, the right would be denied.
            calendarPermission.CanCreateItems = (sharedUser.SecurityMask & InternalCalendar.RIGHTS_ADD) == InternalCalendar.RIGHTS_ADD;
            calendarPermission.CanCreateSubFolders = (sharedUser.SecurityMask & InternalCalendar.RIGHTS_ADD_FOLDER) == InternalCalendar.RIGHTS_ADD_FOLDER; ;


            // IF it is the main calendar we can't blow away the ailbox users permissions
            CalendarPermissionSet permissionSet = (firstUser && (!isMainCalendar)) ? new CalendarPermissionSet() : folder.PermissionSet;

            // Entries are compared by PrimarySmtpAddress against the rewritten address,
            // case-sensitively. If the user already has an entry, it is kept unchanged and the
            // newly built level is not applied, though the update is still sent. On the first
            // grant for a secondary calendar the set starts empty, so the new entry is always
            // added there.
            if (!permissionSet.Permissions.Any(x => x.UserId.PrimarySmtpAddress == email))
            {
                permissionSet.Permissions.Add(calendarPermission);
            }

            // The complete permission set is written back in one change, not a single entry.
            Property permissions = new Property(FolderPropertyPath.PermissionSet, permissionSet);
            FolderChange change = new FolderChange(folder.FolderId, permissions);

            logger.Debug("UpdatePermissions.User: {0}, Permission: {1}", email, calendarPermission.Level);
            // If this call throws, SendMessage is not reached, so invitations go only to users
            // whose grant was stored.
            this.service.UpdateFolder(change);

            // The main calendar flag selects which fixed group of sharing property values the
            // invitation carries.
            SendMessage(folder, email, isMainCalendar);


        }
        catch (ServiceRequestException srex)
        {
            // Service errors put the response code into the recorded message, in the form
            // "email-folder-code".
            String message = string.Format("{0}-{1}-{2}", email, folder.DisplayName, srex.ResponseCode);
            ItemResult.SaveCalendarImportResult(this.configuration, statistics, null, this.userEmail, message, srex, 500);
        }
        catch (Exception ex)
        {
            // Any other failure is recorded with the same 500 code and without a response code.
            ItemResult.SaveCalendarImportResult(this.configuration, statistics, null, this.userEmail, string.Format("{0}-{1}", email, folder.DisplayName), ex, 500);
        }
    }

    private void SendMessage(CalendarFolder folder, String email, bool isPrimary)
    {
        try
        {
            // Invitations are optional. With notifications off, the permission change is still
            // made and no mail is sent.
            if (!this.configuration.SendCalendarSharingNotifications)
            {
                logger.Trace("SKIP SendMessage - Configuration");
                return;
            }

            // No invitation is sent to the account that would itself send it. The comparison
            // ignores case.
            if (string.Equals(email, this.service.Service.ImpersonationEmail, StringComparison.OrdinalIgnoreCase))
            {
                logger.Trace("SKIP SendMessage - Sender matches Recipient {0}", email);
                return;
            }

            // All three impersonation values feed the binary sharing fields built below. Without
            // any one of them, no invitation is built.
            if (string.IsNullOrEmpty(impersonationDisplayName) || string.IsNullOrEmpty(impersonationEmail) || string.IsNullOrEmpty(impersonationPrincipalType))
            {
                logger.Warn("SKIP SendMessage - Original PrincipalName is empty");
                return;
            }
            logger.Debug("SendMessage for '{0}' from {1} to {2}", folder.DisplayName, this.service.Service.ImpersonationEmail, email);

            // Decodes the base64 value of PropertyTag4095 and turns it into a hex string used as
            // the folder entry id fields. A failure here is caught at the end and only logged.
            string folderEntryId = StringUtil.ToHexString(Convert.FromBase64String(folder.ExtendedProperties[MapiPropertyDefinitions.PropertyTag4095].Value));
            // Both helper values are hex strings assembled from the impersonation details. The
            // source key is converted back to bytes before it is stored.
            string sourceKey = this.GetSharingSourceKey();
            string sharingDate = this.GetSharingDateEscaped();

            // Builds a message of class IPM.Sharing, with a plain body for clients that cannot
            // read sharing invitations and a long list of extended sharing properties.
            Message message = new Message();
            message.Subject = "IPM.Sharing";
            message.Body = new Body("This is a Sharing Invitation for the calendar folder: " + folder.DisplayName + ". If you can't read it, you need an email client capable of reading Sharing Invitations." + Environment.NewLine + "Sharing Message: " + this.impersonationEmail + " is sharing a calendar folder via " + this.service.Service.ImpersonationEmail + ".");
            // Sent from the impersonated service account, while the body names impersonationEmail
            // as the sharer.
            message.From = new Mailbox(this.service.Service.ImpersonationEmail);
            message.Sensitivity = Sensitivity.Normal;
            message.ItemClass = "IPM.Sharing";

            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyTag3613, "IPM.Sharing"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyTag61, String.Empty));
            // isPrimary is the main calendar flag from the caller. It selects one of two fixed
            // groups of four property values, and everything else is identical for both kinds of
            // calendar.
            if (isPrimary)
            {
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35351, 262800L));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17742, "70"));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35352, 131856L));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17777, "Freigabe - Kalender-Ordner"));
            }
            else
            {
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35351, 262832L));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17742, "72"));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35352, 784L));
                message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17777, "Freigabe - Empfangene Kalenderelemente"));
            }
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17522, "4501-01-01T00:00:00.000000Z"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.PropertyTag26, "IPM.Sharing"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35364, String.Empty));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17705, String.Empty));
            // The hex source key is converted to bytes and stored as base64, the encoding used for
            // binary extended properties here.
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35337, Convert.ToBase64String(StringUtil.HexStringToByteArray(sourceKey))));
            // The service account and the impersonated user fill two separate sharing address
            // properties.
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35336, this.service.Service.ImpersonationEmail));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35335, this.impersonationEmail));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35348, "IPF.Appointment"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17818, "IPF.Appointment"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35329, Convert.ToBase64String(new Guid("96357f23-d69a-44c0-8862-4344bffa1ce7").ToByteArray())));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17855, "SharePending"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35330, "ModifyFolderContents ModifySharingRecipients SupportsRichContent SupportsMeetingCreation SupportsNotification "));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17825, "ModifyFolderContents ModifySharingRecipients SupportsRichContent SupportsMeetingCreation SupportsNotification "));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35331, "x0dV6DvbEW2ks6g/8qY2YA-1-2-3-4-5"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17859, "x0dV6DvbEW2ks6g/8qY2YA-1-2-3-4-5"));
            // Most values from here on are written twice, once under a custom property id and once
            // under a named property, each pair carrying the same value.
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35333, folder.DisplayName));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17894, folder.DisplayName));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35400, sharingDate));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17418, sharingDate));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35357, "IPF.Appointment"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17449, "IPF.Appointment"));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.CustomPropertyId35334, folderEntryId));
            message.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyDefinitions.NamedPropertyName17485, folderEntryId));

            // Only one recipient, the grantee's rewritten address.
            message.ToRecipients.Add(new Mailbox(email));
            // The message is sent and a copy kept in the sender's mailbox.
            this.service.Service.Send(message, MessageDisposition.SendAndSaveCopy);

            logger.Debug("SUCCESS SendMessage for '{0}' from {1} to {2}", folder.DisplayName, this.service.Service.ImpersonationEmail, email);
        }
        catch (Exception ex)
        {
            // Errors never propagate, so a failed invitation leaves the permission change in
            // place.
            logger.Warn("Failed to SendMessage {0},{1},{2}", email, impersonationEmail, folder.DisplayName, ex.Message);
        }
    }

    private string GetSharingDateEscaped()
    {
        // Builds a hex string from a fixed header, then the principal type hex-encoded with width
        // 2, then a fixed separator block, then the display name and the same separator again.
        StringBuilder bd = new StringBuilder("434C4F5001000800");
        // Only the text before the first dot of the principal type is used. "A.B" contributes "A",
        // and a value without a dot is used whole. SendMessage has already checked that it is not
        // empty.
        bd.Append(StringUtil.ConvertToHex(this.impersonationPrincipalType.Split('.').First(), 2));
        bd.Append("000000000D000A00");
        bd.Append(StringUtil.ConvertToHex(this.impersonationDisplayName, 2));
        bd.Append("000000000D000A00");

        return bd.ToString();
    }

    private string GetSharingSourceKey()
    {
        // Same header and separator as GetSharingDateEscaped, but only the display name is encoded
        // between them.
        StringBuilder bd = new StringBuilder("434C4F5001000800");
        bd.Append(StringUtil.ConvertToHex(this.impersonationDisplayName, 2));
        bd.Append("000000000D000A00");

        return bd.ToString();
    }

    /// <summary>
    /// Maps the mask to one read level, checking in the order full read, detailed free/busy,
    /// free/busy. A mask with none of these bits gives None.
    /// </summary>
    private static CalendarPermissionReadAccess GetReadAccess(SharedUser sharedUser)
    {
        CalendarPermissionReadAccess ret;

        // Full read is checked first, so it wins when several read bits are set. The detailed
        // free/busy bit is checked before free/busy time only.
        if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
            ret = CalendarPermissionReadAccess.FullDetails;
        else if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY_DETAIL) == InternalCalendar.RIGHTS_FREE_BUSY_DETAIL)
            ret = CalendarPermissionReadAccess.TimeAndSubjectAndLocation;
        else if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) == InternalCalendar.RIGHTS_FREE_BUSY)
            ret = CalendarPermissionReadAccess.TimeOnly;
        else
            ret = CalendarPermissionReadAccess.None;

        return ret;
    }

    /// <summary>
    /// Edit of all items wins over edit of own items. For example, a mask with both bits set yields
    /// All, and a mask with neither yields None.
    /// </summary>
    private static PermissionAction GetEditAccess(SharedUser sharedUser)
    {
        PermissionAction ret;

        if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT)
            ret = PermissionAction.All;
        else if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_EDIT_OWN) == InternalCalendar.RIGHTS_EDIT_OWN)
            ret = PermissionAction.Owned;
        else
            ret = PermissionAction.None;

        return ret;
    }

    /// <summary>
    /// Same precedence as edit access: delete-all outranks delete-own, and no matching bits give
    /// None.
    /// </summary>
    private static PermissionAction GetDeleteAccess(SharedUser sharedUser)
    {
        PermissionAction ret;

        if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_DELETE) == InternalCalendar.RIGHTS_DELETE)
            ret = PermissionAction.All;
        else if ((sharedUser.SecurityMask & InternalCalendar.RIGHTS_DELETE_OWN) == InternalCalendar.RIGHTS_DELETE_OWN)
            ret = PermissionAction.Owned;
        else
            ret = PermissionAction.None;

        return ret;
    }

    /// <summary>
    /// Imports the calendar's appointments
    /// </summary>
    public void ImportAppointments(IUserStatistics statistics, InternalCalendar internalCalendar, FolderId folderId)
    {
        // Public, but it relies on the time zone field set during ImportCalendars. Called out of
        // that order, it uses the configured zone.
        try
        {
            // Logs both the name and the source id, since GetIDs selects appointments by whichever
            // one is present.
            logger.Debug("ImportAppointments {0}, {1}", internalCalendar.Name, internalCalendar.CalendarSourceId);

            InternalAppointment appointment;

            // Get all appointments
            IDbAccess entryDb = DbAccessFactory.Create(this.configuration, typeof(InternalAppointment), this.userEmail, true, false, false);



            // Either source id or calendar name selects the records, so two calendars sharing a
            // name and having no source id would receive the same appointments.
            TableEntry[] ids = GetIDs(internalCalendar, entryDb);

            logger.Debug("ImportAppointments Count={0}", ids.Length);

            // Each appointment is processed in its own try block, so one failure is recorded and
            // the loop moves on.
            foreach (var id in ids)
            {
                appointment = new InternalAppointment(this.configuration, this.userEmail);
                try
                {
                    // A false Load is turned into a DatabaseException so it is recorded as a 500
                    // result like any other failure.
                    if (appointment.Load(id.Id))
                    {
                        // Appointments whose start date falls outside the configured range are
                        // skipped silently, and no result is recorded for them.
                        if (AppointmentFilter.CheckAppointmentDateIsInRange(configuration, appointment.Id, appointment.Title, String.Empty, appointment.StartDate))
                        {
                            logger.Debug("ImportAppointment Appointment Id {0} is in range", id.Id);

                            this.ImportAppointment(appointment, internalCalendar, statistics, entryDb, folderId);
                        }
                    }
                    else throw new DatabaseException($"Failed to load appointment from database. Id={id.Id}");
                }
                catch (OutOfMemoryException ome)
                {
                    // Memory is released before the failure is recorded, so the remaining
                    // appointments have a chance to be processed.
                    MemoryUtils.FlushMemory(true);
                    logger.Warn("Exception ImportAppointment Appointment Id:{0}, Message:{1}", id.Id, ome.Message);
                    ItemResult.SaveCalendarImportResult(this.configuration, statistics, id.Id, this.userEmail, id.Id, ome, 500);
                }
                catch (Exception ex)
                {
                    logger.Warn("Exception ImportAppointment Appointment Id:{0}, Message:{1}", id.Id, ex.Message);
                    // The appointment id is used both as the item id and as the description of the
                    // recorded failure.
                    ItemResult.SaveCalendarImportResult(this.configuration, statistics, id.Id, this.userEmail, id.Id, ex, 500);
                }

            }
        }
        catch (Exception ex)
        {
            // Only failures outside the per-appointment loop reach this handler. ImportCalendars
            // then records them against the whole calendar.
            logger.Error(ex, "Exception Processing calendar folder. Message: {0}", ex.Message);
            throw new ExchangeWSImporterException(String.Format("Exception Processing calendar folder. Message: {0}", ex.Message), ex);
        }
    }



    /// <summary>
    /// Checks whether the appointment already exists under its legacy event id
    /// </summary>
    private bool DoRestoreByLegacyEventId(InternalAppointment a)
    {
        // An empty or null legacy id returns false without querying the folder scanner.
        return !string.IsNullOrEmpty(a.LegacyId) && folderManager.ContainsAppointment(a.LegacyId);
    }

    private void ImportAppointment(InternalAppointment appointment, InternalCalendar internalCalendar, IUserStatistics statistics, IDbAccess entryDb, FolderId folderId)
    {
        // Collects the stored records behind this appointment's attachments, which are deleted in
        // the finally block whatever the outcome.
        List<IPersistable> persistableToDelete = new List<IPersistable>();
        try
        {
            // Runs before the duplicate check, so attachment records of skipped appointments are
            // also collected and deleted.
            this.GatherData(appointment, persistableToDelete);

            // Skip appointments that already exist
            if (folderManager.ContainsAppointment(appointment.Id) || folderManager.ContainsAppointment(appointment.GetMetadataId()) || this.DoRestoreByLegacyEventId(appointment))
            {
                // Process Results
                ItemResultsHelper.ProcessResults(this.configuration, entryDb, statistics, new[] { new BatchResult(appointment.Id, 201, "Existing item", null, null, null) }, MessageType.Appointment, new[] { new ImportMessageBase(appointment.Id, 0) }, this.userEmail, false, false, true);
                // An existing item is reported with status 201 "Existing item" and size 0, and
                // nothing is created.
                return;
            }

            // A single stored appointment can expand into several native appointments. Each one is
            // created separately in the same folder.
            List<ExchangeAppointment> nativeAppointments = ExchangeAppointment.ExpandRecurrences(this.configuration, appointment, this.ProcessTimeZone());

            foreach (ExchangeAppointment nativeAppointment in nativeAppointments)
            {
                // Categories are registered only for import platforms newer than Exchange 2007.
                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(this.configuration.MigrationPlatformImport))
                {
                    this.AddCategories(appointment.Categories, null);
                }


                // Sets the time zone on the native appointment before it is created, since it is
                // not changed afterwards.
                this.ProcessTimeZoneInfo(internalCalendar, appointment, nativeAppointment);

                logger.Debug("ImportAppointment {0}", appointment.Id);
                // The returned item id is the target for the attachments and the starting point
                // for recurrence processing.
                Independentsoft.Exchange.ItemId itemId = service.CreateItem(nativeAppointment.GetAppointment(), folderId);
                // The same stored attachments are added to every native appointment created from
                // this record.
                this.ProcessAttachments(appointment, itemId.Id);
                if (appointment.Attachments != null && appointment.Attachments.Count > 0)
                {
                    // Adds the byte length of every attachment that has content. Attachments
                    // stored only by id add nothing to the size.
                    int attachmentSize = appointment.Attachments.Where(x => x.Content != null).Sum(x => x.Content.Length);
                    nativeAppointment.MessageSize += attachmentSize;
                }
                this.ProcessRecurringItem(appointment, folderId, itemId, nativeAppointment);
            }

            // Sizes are summed into the first native appointment, which alone is reported. For
            // example, natives of 1000 and 500 bytes report 1500.
            nativeAppointments[0].MessageSize = nativeAppointments.Sum(x => x.MessageSize);
            ItemResultsHelper.ProcessResults(this.configuration, entryDb, statistics, new[] { new BatchResult(appointment.Id, 200, "Success", null, null, null) }, MessageType.Appointment, new[] { nativeAppointments[0] }, this.userEmail, true, false, true);
        }
        catch (Exception ex)
        {
            logger.Error("Failed creating appointment for id {0}. Message {1}", appointment.Id, ex.Message);
            // Any failure during creation records a 500 result carrying the exception message. The
            // cleanup below still runs.
            ItemResultsHelper.ProcessResults(this.configuration, entryDb, statistics, new[] { new BatchResult(appointment.Id, 500, ex.Message, null, null, null) }, MessageType.Appointment, this.userEmail);
        }
        finally
        {
            // Each delete has its own try block, so one failed delete does not stop the others.
            if (persistableToDelete.Count > 0)
            {
                // Cleanup any left over files that may not have been used.
                foreach (IPersistable persistable in persistableToDelete)
                {
                    try
                    {
                        persistable.Delete(persistable.Id);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Failed to delete persistable item {0}. Message {1}", persistable.Id, ex.Message);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Registers a persistable record for each attachment by id. Appointment and task attachments
    /// are also loaded and searched recursively, so nested attachments are collected too. Mail,
    /// contact and note records are registered but not loaded, and any other type is ignored.
    /// </summary>
    private void GatherData(IHasAttachments hasAttachment, ICollection<IPersistable> persistables)
    {
        if (hasAttachment.HasAttachments)
        {
            foreach (var attachment in hasAttachment.Attachments)
            {
                switch (attachment.MessageType)
                {
                    case MessageType.Mail:
                        IInternalMailMessage mailMessage = MailMessageFactory.Create(this.configuration, this.userEmail);
                        mailMessage.Id = attachment.Id;
                        persistables.Add(mailMessage);
                        break;

                    case MessageType.Appointment:
                        InternalAppointment appointment = new InternalAppointment(this.configuration, this.userEmail);
                        appointment.Id = attachment.Id;
                        persistables.Add(appointment);

                        // Loading is needed only to discover the attachment's own attachments for
                        // the recursive call.
                        appointment.Load(attachment.Id);
                        this.GatherData(appointment, persistables);
                        break;

                    case MessageType.Contact:
                        InternalContact contact = new InternalContact(this.configuration, this.userEmail);
                        contact.Id = attachment.Id;
                        persistables.Add(contact);
                        break;

                    case MessageType.Task:
                        InternalTask task = new InternalTask(this.configuration, this.userEmail);
                        task.Id = attachment.Id;
                        persistables.Add(task);
                        task.Load(attachment.Id);
                        this.GatherData(task, persistables);
                        break;

                    case MessageType.Note:
                        InternalNote note = new InternalNote(this.configuration, this.userEmail);
                        note.Id = attachment.Id;
                        persistables.Add(note);
                        break;
                }
            }
        }
    }


    /// <summary>
    /// Used for appointments and for tasks nested as attachments. Items without attachments are
    /// left alone.
    /// </summary>
    private void ProcessAttachments(InternalRepeatingItem item, String calendarItemId)
    {
        if (!item.HasAttachments)
            return;

        logger.Debug("ProcessAttachments EventCount:{0} Id:{1}", item.Attachments.Count, item.Id);

        foreach (ItemAttachment itemAttachment in item.Attachments)
        {
            try
            {
                // Each attachment is added on its own, so a failed one is logged and the rest are
                // still attached.
                this.ProcessAttachment(itemAttachment, calendarItemId, item.Id);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Failed to add attachment {0} Message:{1}", itemAttachment.FileName, ex.Message);
            }
        }
    }


    /// <summary>
    /// Content bytes become a file attachment. Without content, the stored item with that Id is
    /// loaded, converted and attached as an item attachment. With neither content nor Id, nothing
    /// is attached.
    /// </summary>
    private void ProcessAttachment(ItemAttachment itemAttachment, String calendarItemId, String mailMessageId)
    {
        logger.Debug("ProcessAttachment FileName:{0} Id: {1}", itemAttachment.FileName, mailMessageId);

        if (itemAttachment.Content != null)
        {
            FileAttachment fileAttachment = new FileAttachment(itemAttachment.Content, itemAttachment.FileName);
            fileAttachment.IsInline = itemAttachment.IsInline;
            this.service.CreateAttachment(fileAttachment, calendarItemId);
        }
        else if (itemAttachment.Id != null)
        {
            switch (itemAttachment.MessageType)
            {
                case MessageType.Mail:
                    IInternalMailMessage mail = MailMessageFactory.Create(this.configuration, this.userEmail);
                    mail.Id = itemAttachment.Id;
                    mail.Load(itemAttachment.Id);

                    // Makes sure the mail has its RFC 822 bytes before conversion, since the
                    // converted message is built from the loaded record.
                    MailMessageUtils.EnsureRfc822Bytes(configuration, mail, mireza.Common.BackingFileOperation.None);

                    Independentsoft.Exchange.ItemAttachment mailAttachment = new Independentsoft.Exchange.ItemAttachment()
                    {
                        Item = ExchangeMessageImporter.ConvertToExchangeMessage(this.configuration, this.userConfig, mail),
                        Name = itemAttachment.FileName
                    };
                    service.CreateAttachment(mailAttachment, calendarItemId);
                    break;

                case MessageType.Appointment:
                    InternalAppointment appointment = new InternalAppointment(this.configuration, this.userEmail);
                    appointment.Id = itemAttachment.Id;
                    appointment.Load(itemAttachment.Id);
                    // Builds a single native appointment (index 0) in the same time zone as the
                    // parent, without expanding recurrences.
                    var tmp = ExchangeAppointment.CreateExchangeAppointment(this.configuration, appointment, this.ProcessTimeZone(), 0);

                    Independentsoft.Exchange.ItemAttachment appointmentAttachment = new Independentsoft.Exchange.ItemAttachment()
                    {
                        Item = tmp.GetAppointment(),
                        Name = itemAttachment.FileName
                    };

                    AttachmentId attachmentId = service.CreateAttachment(appointmentAttachment, calendarItemId);
                    // Attachments of the attached appointment are added to the new attachment id,
                    // by calling back into ProcessAttachments.
                    this.ProcessAttachments(appointment, attachmentId.Id);
                    break;

                case MessageType.Contact:
                    InternalContact contact = new InternalContact(this.configuration, this.userEmail);
                    contact.Id = itemAttachment.Id;
                    contact.Load(itemAttachment.Id);
                    ContactImportMessage contactItem = ContactImportMessage.ConvertFromInternal(this.configuration, contact);

                    Independentsoft.Exchange.ItemAttachment contactAttachment = new Independentsoft.Exchange.ItemAttachment()
                    {
                        Item = contactItem.GetContact(),
                        Name = itemAttachment.FileName
                    };
                    service.CreateAttachment(contactAttachment, calendarItemId);
                    break;

                case MessageType.Task:
                    InternalTask task = new InternalTask(this.configuration, this.userEmail);
                    task.Id = itemAttachment.Id;
                    task.Load(itemAttachment.Id);

                    TaskItemConverter taskItem = TaskItemConverter.FromInternalTask(this.configuration, task);

                    Independentsoft.Exchange.ItemAttachment taskAttachment = new Independentsoft.Exchange.ItemAttachment()
                    {
                        Item = taskItem.GetTask(),
                        Name = itemAttachment.FileName
                    };
                    AttachmentId taskAttachmentId = service.CreateAttachment(taskAttachment, calendarItemId);
                    // Nested task attachments are added the same way as for appointments.
                    this.ProcessAttachments(task, taskAttachmentId.Id);
                    break;

                case MessageType.Note:
                    InternalNote note = new InternalNote(this.configuration, this.userEmail);
                    note.Id = itemAttachment.Id;
                    note.Load(itemAttachment.Id);
                    NoteItem noteItem = NoteItem.FromInternalNote(note);

                    Independentsoft.Exchange.ItemAttachment noteAttachment = new Independentsoft.Exchange.ItemAttachment()
                    {
                        Item = noteItem.GetNote(),
                        Name = itemAttachment.FileName
                    };
                    service.CreateAttachment(noteAttachment, calendarItemId);
                    break;

                default:
                    // Raised for any other message type. ProcessAttachments catches it and logs
                    // it, so the appointment is still created.
                    throw new ArgumentOutOfRangeException(string.Format("Unsupported message type: {0}", itemAttachment.MessageType));
            }
        }
    }


    /// <summary>
    /// Runs after the master item exists. It removes occurrences that fall on exception dates and
    /// moves or adds occurrences for added dates parsed from the recurrence rule.
    /// </summary>
    private void ProcessRecurringItem(InternalAppointment appointment, FolderId folderId, Independentsoft.Exchange.ItemId calendarItemId, ExchangeAppointment nativeAppointment)
    {
        // Items with no recurrence rule need no processing.
        if (String.IsNullOrEmpty(appointment.RecurranceRule))
            return;

        try
        {
            logger.Debug("ProcessRecurringItem {0}", appointment.RecurranceRule);

            List<DateTime> exceptionDates = new List<DateTime>();
            int indexEvents;
            List<DateTime> newEntryDates = new List<DateTime>();
            // Fills the lists of added dates and exception dates. A false result leaves the
            // created series unchanged.
            if (ICalHelper.GetExceptionDates(appointment.RecurranceRule, ref newEntryDates, ref exceptionDates))
            {
                logger.Debug("ProcessRecurringItem ExceptionDates:{0}, NewEntries:{1}", exceptionDates.Count, newEntryDates.Count);
                // Shares the master item id. Only Index changes, and occurrence indexes start at
                // 1.
                OccurrenceItemId occurrenceItemId = new OccurrenceItemId(calendarItemId.Id, calendarItemId.ChangeKey);

                List<Appointment> appointmentList = new List<Appointment>();
                Appointment appointmentDeleted;
                Appointment appointmentBoundry;
                // True when the previous step fetched the next occurrence as a boundary and
                // appended it to the list. The next iteration then reuses that list entry instead
                // of fetching again.
                bool needsRecalc = false;

                // Walks at most 998 occurrences. It stops earlier once every exception date is
                // handled or the server reports that the index is past the end of the series.
                for (indexEvents = 1; indexEvents < 999; indexEvents++)
                {
                    occurrenceItemId.Index = indexEvents;
                    try
                    {
                        // Without exception dates nothing is removed. The loop ends, and added
                        // dates are only created as new items below.
                        if (exceptionDates.Count > 0)
                        {
                            appointmentBoundry = null;
                            // appointmentList holds one entry per occurrence index, so index n is
                            // at position n-1.
                            appointmentDeleted = needsRecalc ? appointmentList[indexEvents - 1] : service.GetAppointment(occurrenceItemId);

                            Appointment previousAppointment = null;
                            if (appointmentList.Count > 0)
                            {
                                // The entry for the previous index is used to keep a moved
                                // occurrence from starting before the previous one ends.
                                previousAppointment = appointmentList[indexEvents - 2];
                            }

                            // Only the first remaining exception date is compared, so exception
                            // dates must come in the same order as the occurrences.
                            if (exceptionDates[0].Date == appointmentDeleted.StartTime.Date)
                            {
                                logger.Debug("Deleting occurance no: {0}", exceptionDates[0]);

                                // When added dates exist, the occurrence is moved to one of them
                                // if it fits. Otherwise it is deleted.
                                if (newEntryDates.Count > 0)
                                {
                                    // The following occurrence is fetched as an upper limit. It is
                                    // null when the series ends here.
                                    occurrenceItemId.Index = indexEvents + 1;
                                    appointmentBoundry = GetDeletedAppointment(occurrenceItemId);
                                    appointmentDeleted = this.ProcessExtraAppointment(newEntryDates, previousAppointment, appointmentBoundry, appointmentDeleted);
                                }
                                else
                                {
                                    logger.Debug("No new entries, delete item as is exception date {0}", exceptionDates[0]);
                                    // With no added dates, an exception date simply removes the
                                    // occurrence.
                                    service.DeleteItem(appointmentDeleted.ItemId);
                                }

                                // Remove the first instance
                                exceptionDates.RemoveAt(0);
                            }

                            // This is stored even when the occurrence was deleted, so list
                            // positions keep matching occurrence indexes.
                            if (needsRecalc)
                                appointmentList[indexEvents - 1] = appointmentDeleted;
                            else
                                appointmentList.Add(appointmentDeleted);

                            // Example: exception at occurrence 3 with a boundary fetched for
                            // occurrence 4. The list then holds entries 1 to 4, and the next
                            // iteration (index 4) reuses entry 4 instead of calling the server.
                            if (appointmentBoundry != null)
                            {
                                needsRecalc = true;
                                appointmentList.Add(appointmentBoundry);
                            }
                            else
                            {
                                needsRecalc = false;
                            }

                            if (exceptionDates.Count == 0)
                            {
                                logger.Debug("Stop recalculating indexOccurrence iteration");
                                // All exception dates are handled, so later occurrences are left
                                // untouched.
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (ServiceRequestException srex)
                    {
                        // Past the end of the series the walk ends. Other service errors for one
                        // index are swallowed and the next index is tried.
                        if ("ErrorCalendarOccurrenceIndexIsOutOfRecurenceRange".Equals(srex.ResponseCode))
                        {
                            logger.Trace("Received {0}, Breaking iteration:{1}", srex.ResponseCode, indexEvents);
                            break;
                        }
                    }
                }

                // Add the new ones
                if (newEntryDates.Count > 0)
                {
                    // Once you disable recurring it is permanent
                    nativeAppointment.GetAppointment().Recurrence = null;
                    // Each remaining added date becomes a separate non-recurring item with the
                    // same duration. For example, a 10:00 to 11:00 appointment with an added entry
                    // at 14:00 gets a copy running from 14:00 to 15:00.
                    foreach (DateTime newEntry in newEntryDates)
                    {
                        // The end is computed before the start changes, so the duration comes from
                        // the current start and end.
                        nativeAppointment.GetAppointment().EndTime = newEntry + (nativeAppointment.GetAppointment().EndTime - nativeAppointment.GetAppointment().StartTime);
                        nativeAppointment.GetAppointment().StartTime = newEntry;
                        logger.Debug("New occurance no: {0}", newEntry);
                        service.CreateItem(nativeAppointment.GetAppointment(), folderId);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed ProcessRecurringItem {0}. Message: {1}", calendarItemId.Id, ex.Message);
            // Any failure here propagates to ImportAppointment, which records the appointment as
            // failed even though the master item was already created.
            throw new ExchangeWSImporterException(String.Format("Exception ProcessRecurringItem . Message: {0}", ex.Message));
        }
    }

    /// <summary>
    /// Picks the first added date that starts after the previous occurrence ends and whose moved
    /// end falls before the next occurrence starts, then moves the occurrence there. If no date
    /// fits, the occurrence is deleted.
    /// </summary>
    private Appointment ProcessExtraAppointment(List<DateTime> newEntryDates, Appointment previousAppointment, Appointment appointmentBoundry, Appointment appointmentDeleted)
    {
        bool replaced = false;
        for (int index = 0; index < newEntryDates.Count; index++)
        {
            DateTime dt = newEntryDates[index];
            // The proposed end keeps the original duration. For example, a 60-minute occurrence
            // moved to 09:00 ends at 10:00, and it fits only if the next occurrence starts after
            // 10:00.
            DateTime proposed = dt + (appointmentDeleted.EndTime - appointmentDeleted.StartTime);
            if ((previousAppointment == null) || (dt > previousAppointment.EndTime))
            {
                if ((appointmentBoundry == null) || (proposed < appointmentBoundry.StartTime))
                {
                    logger.Debug("Updating occurance with: {0}", newEntryDates[index]);
                    appointmentDeleted = this.UpdateAppointment(newEntryDates[index], appointmentDeleted);
                    // The date is removed so it is not also created as a separate item later. The
                    // loop breaks at once, so the index shift does not matter.
                    newEntryDates.RemoveAt(index);
                    replaced = true;
                    break;
                }
            }
        }

        if (!replaced)
        {
            logger.Warn("Deleting occurrence to make way for new time {0} {1}", appointmentDeleted.StartTime, appointmentDeleted.Subject);
            // The returned appointment is still placed in the occurrence list, which keeps list
            // positions aligned with occurrence indexes.
            service.DeleteItem(appointmentDeleted.ItemId);
        }

        return appointmentDeleted;
    }


    /// <summary>
    /// Moves the item to the new start, keeps its duration, and reads the item back so the caller
    /// holds the server's current values and id.
    /// </summary>
    private Appointment UpdateAppointment(DateTime start, Appointment appointment)
    {
        TimeSpan duration = appointment.EndTime - appointment.StartTime;

        Property pStart = new Property(AppointmentPropertyPath.StartTime, start);
        Property pEnd = new Property(AppointmentPropertyPath.EndTime, start + duration);
        List<Property> changes = new List<Property>() { pStart, pEnd };
        ItemId itemId = service.UpdateItem(new ItemChange(appointment.ItemId, changes));

        return service.GetAppointment(itemId);
    }


    /// <summary>
    /// Returns null when the index is past the end of the series, meaning there is no boundary. Any
    /// other service error is rethrown.
    /// </summary>
    private Appointment GetDeletedAppointment(OccurrenceItemId occurrenceItemId)
    {
        try
        {
            logger.Debug("GetDeletedAppointment {0}", occurrenceItemId.Id);
            return service.GetAppointment(occurrenceItemId);
        }
        catch (Independentsoft.Exchange.ServiceRequestException srex)
        {
            logger.Warn("Received Error: {0} getting occurrence: {1}", srex.ResponseCode, occurrenceItemId.Id);
            if ("ErrorCalendarOccurrenceIndexIsOutOfRecurenceRange".Equals(srex.ResponseCode))
            {
                return null;
            }

            throw;
        }
    }

    /// <summary>
    /// For platforms newer than 2007 it resolves a Windows time zone name and sets its definition
    /// as both start and end time zone. For Exchange 2007 it sets the configured meeting time zone.
    /// Any other platform is left unchanged.
    /// </summary>
    private void ProcessTimeZoneInfo(InternalCalendar internalCalendar, InternalAppointment appointment, ExchangeAppointment nativeAppointment)
    {
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(this.configuration.MigrationPlatformImport))
        {
            // The appointment's own Windows zone id is used first.
            String olsonTimeZone = appointment.WindowsTzId;

            // if timezone not supplied then use default
            if (String.IsNullOrEmpty(olsonTimeZone))
            {
                // force default tz
                if (!String.IsNullOrEmpty(internalCalendar.TzId) && TimeZoneUtil.OlsonMap.ContainsKey(internalCalendar.TzId))
                {
                    // The calendar's Olson id is translated to a Windows name when the map knows
                    // it.
                    olsonTimeZone = TimeZoneUtil.OlsonMap[internalCalendar.TzId].WindowsName;
                }
                else
                {
                    // Otherwise the mailbox or configured zone is used. It may be a display name
                    // rather than a key, which the lookup below handles.
                    olsonTimeZone = this.ProcessTimeZone();

                    if (!TimeZoneUtil.WindowsMap.ContainsKey(olsonTimeZone))
                    {
                        // Finds a map entry whose Windows display name equals the value and uses
                        // its Windows name. If nothing matches, the value is passed on unchanged.
                        var olson = TimeZoneUtil.OlsonMap.Values.FirstOrDefault(v => v.WindowsDisplayName.Equals(olsonTimeZone));
                        if (olson != null)
                        {
                            olsonTimeZone = olson.WindowsName;
                        }
                    }
                }
            }

            logger.Debug("ProcessTimeZoneInfo.TimeZone:{0}", olsonTimeZone);
            // A null definition leaves the appointment's time zones unchanged.
            TimeZoneDefinition timeZoneDefinition = this.service.GetTimeZoneDefinition(olsonTimeZone);

            if (timeZoneDefinition != null)
            {
                nativeAppointment.GetAppointment().StartTimeZone = timeZoneDefinition;
                nativeAppointment.GetAppointment().EndTimeZone = timeZoneDefinition;
            }
        }
        else if (this.configuration.MigrationPlatformImport == MigrationPlatformImport.Exchange2007)
        {
            // Converts the configured Exchange 2007 zone setting into the library's standard zone
            // enum.
            nativeAppointment.GetAppointment().MeetingTimeZone = new Independentsoft.Exchange.TimeZone(this.configuration.Exchange2007WsTimeZone.ConvertEnum<StandardTimeZone>());
        }
    }

    /// <summary>
    /// Returns the mailbox time zone when the option is on and a value was found. Otherwise it
    /// returns the configured Exchange2010WsTimeZone.
    /// </summary>
    private String ProcessTimeZone()
    {
        if (this.configuration.ExchangeWsUseCalendarTimezone && !String.IsNullOrEmpty(this.userTimeZone))
            return this.userTimeZone;
        return this.configuration.Exchange2010WsTimeZone;
    }

    /// <summary>
    /// Selects this user's appointment records by CalendarSourceId when the calendar has one, and
    /// by CalendarName otherwise.
    /// </summary>
    private TableEntry[] GetIDs(mireza.Migration.Core.InternalCalendar internalCalendar, mireza.Common.IDbAccess dbAccess)
    {
        if (!string.IsNullOrEmpty(internalCalendar.CalendarSourceId))
        {
            logger.Trace("GetIDs {0}", internalCalendar.CalendarSourceId);
            return dbAccess.GetEntries(TableEntry.DEFAULT_TABLE_NAME, this.userEmail
                , "CalendarSourceId", internalCalendar.CalendarSourceId);
        }

        logger.Trace("GetIDs {0}", internalCalendar.Name);
        return dbAccess.GetEntries(TableEntry.DEFAULT_TABLE_NAME, this.userEmail
                              , "CalendarName", internalCalendar.Name);
    }
}
