/*
 * Moves calendars and their appointments from a local migration store into an Exchange mailbox
 * through an EWS client wrapper. ImportCalendars reads each stored calendar and resolves its
 * target folder through the folder mapper. It can copy sharing permissions, sending an invitation
 * after each grant, and then passes the calendar to ImportAppointments. Each appointment is
 * converted, created and given its attachments; when it recurs, its exception dates are applied by
 * walking the created series one occurrence at a time. LoadCalendarTimeZone runs first because it
 * fills the field that every later time zone choice reads. Failures are mostly recorded per item,
 * so one bad calendar, appointment or attachment does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Ews = Independentsoft.Exchange;

/// <summary>
/// Holds one user's import context: the EWS service, the folder mapper, the user configuration and
/// the identifiers needed for sharing invitations.
/// </summary>
internal sealed class CalendarImporter : MigrationItemBase
{
    private static readonly NLog.Logger Log = NLog.LogManager.GetLogger(StringTable.xp(1968680832));
    private readonly ExchangeService exchangeService;
    private readonly FolderMapper folderMapper;
    private readonly UserConfiguration userConfiguration;
    /// <summary>
    /// Used as the key for every local store lookup and every result record of this import.
    /// </summary>
    private readonly string importName;
    /// <summary>
    /// Not readonly. LoadCalendarTimeZone fills it at the start of ImportCalendars and GetTimeZone
    /// reads it. It stays null when the option is off, when no matching entry exists or when the
    /// lookup fails.
    /// </summary>
    private string calendarTimeZone;
    /// <summary>
    /// mailboxId, calendarFolderId and serverName are used only by the sharing notification and the
    /// hex builders. If any of them is null or empty, the notification is skipped with a warning.
    /// </summary>
    private readonly string mailboxId;
    private readonly string calendarFolderId;
    private readonly string serverName;

    /// <summary>
    /// Only stores its arguments. The import name is copied from the user configuration once, and
    /// the category manager is handed to the base class as its item writer.
    /// </summary>
    public CalendarImporter(Configuration configuration, ExchangeService service, UserConfiguration user,
        FolderMapper mapper, CategoryManager categoryManager, string mailbox, string folderId, string server)
        : base(configuration)
    {
        exchangeService = service;
        userConfiguration = user;
        importName = user.ImportName;
        folderMapper = mapper;
        ItemWriter = categoryManager;
        mailboxId = mailbox;
        calendarFolderId = folderId;
        serverName = server;
    }

    public void ImportCalendars(UserStatistics statistics)
    {
        try
        {
            Log.Debug(StringTable.xp(1968680959));

            // This call must come before any conversion, because GetTimeZone reads the field it
            // fills.
            LoadCalendarTimeZone();

            InternalCalendar calendar;
            IDbAccess calendarStore =
                DbAccessFactory.Create(
                    MigrationConfig,
                    typeof(InternalCalendar),
                    importName,
                    true,
                    false);

            foreach (TableEntry entry in
                calendarStore.GetEntries(
                    StringTable.xp(1968680914),
                    importName))
            {
                // Each calendar runs in its own try block. A failure is logged and recorded
                // against the entry id, and the loop continues with the next calendar.
                try
                {
                    calendar = new InternalCalendar(MigrationConfig, importName);
                    calendar.Load(entry.Id);

                    Log.Debug(StringTable.xp(1968680903) + calendar.Name);

                    // Groups and public folders get a mail folder of calendar type, while ordinary
                    // mailboxes get a calendar folder. In both cases the mapper resolves the
                    // folder by the calendar's name.
                    Ews.FolderId folderId =
                        userConfiguration.IsGroupOrPublicFolder()
                            ? folderMapper.GetOrCreateMailFolder(calendar.Name, BasicFolderType.Calendar)
                            : folderMapper.GetOrCreateCalendar(calendar.Name);

                    // Permissions are copied only when the option is on and the owner is neither a
                    // resource nor a group or public folder.
                    if (MigrationConfig.MigrateCalendarACLs
                        && userConfiguration.ObjectType != UserType.Resource
                        && !userConfiguration.IsGroupOrPublicFolder()
                       )
                    {
                        MigrateCalendarPermissions(statistics, calendar, folderId);
                    }

                    ImportAppointments(statistics, calendar, folderId);

                    // The local record is deleted only after ImportAppointments returns. If
                    // ImportAppointments throws, control jumps to the catch below and the record
                    // stays in the store.
                    if (!MigrationConfig.RetainLocalData)
                    {
                        calendarStore.Delete(entry.Id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex,
                        StringTable.xp(1968680763) + entry.Id + StringTable.xp(1968680820) +
                        ex.Message);
                    ItemResult.SaveCalendarImportResult(MigrationConfig, statistics, null, importName,
                        string.Format(
                            StringTable.xp(1968680802),
                            entry.Id),
                        ex);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, StringTable.xp(1968680634) + e.Message);
            // A failure outside the per-calendar loop, such as opening the store or reading its
            // entries, is wrapped and rethrown as AutodiscoverException. This ends the calendar
            // import for this user.
            throw new AutodiscoverException(string.Format(StringTable.xp(1968680701), e.Message),
                e);
        }
    }

    private void LoadCalendarTimeZone()
    {
        // With the option off, nothing is read and GetTimeZone uses the configured
        // Exchange2010WsTimeZone.
        if (MigrationConfig.ExchangeWsUseCalendarTimezone)
        {
            try
            {
                Log.Debug(StringTable.xp(1968680499));
                Ews.UserConfiguration configuration =
                    exchangeService.
                        GetUserConfiguration(
                            0);

                // Scans the configuration dictionary for the first entry whose first key value
                // matches the wanted key, ignoring case, and takes that entry's first value. The
                // guards skip entries whose key or value lists are missing or empty instead of
                // throwing.
                if ((object)configuration != null && configuration.Entries != null)
                {
                    foreach (Ews.UserConfigurationDictionaryEntry entry in configuration.Entries)
                    {
                        if ((object)entry.Key != null && (object)entry.Value != null && entry.Key.Values != null
                            && entry.Value.Values != null
                            && entry.Key.Values.Count > 0
                            && entry.Value.Values.Count > 0
                            && StringTable.xp(1968680474).Equals(
                                entry.Key.Values[0],
                                StringComparison.OrdinalIgnoreCase)
                           )
                        {
                            calendarTimeZone = entry.Value.Values[0];
                            Log.Debug(
                                StringTable.xp(1968680457) + calendarTimeZone + StringTable.xp(1968680542));
                            // The first match wins, and later entries are not examined.
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed lookup is only logged. calendarTimeZone stays null, so GetTimeZone
                // falls back to the configured zone.
                Log.Warn(StringTable.xp(1968680518) + e.Message);
            }
        }
    }

    /// <summary>
    /// Copies the calendar's shared users onto the target folder as EWS calendar permissions. A
    /// secondary calendar with no shared users is given an Owner entry instead. Errors are recorded
    /// but not rethrown, so the appointments of this calendar are still imported afterwards.
    /// </summary>
    private void MigrateCalendarPermissions(UserStatistics statistics, InternalCalendar calendar, Ews.FolderId folderId)
    {
        try
        {
            // The folder is read together with the extra property that SendSharingNotification
            // turns into the folder entry id.
            Ews.CalendarFolder folder = GetCalendarFolder(folderId);

            if ((object)folder != null)
            {
                Log.Debug(string.Format(
                    StringTable.xp(1968679312),
                    calendar.SharedUsers.Count));

                if (calendar.SharedUsers.Count > 0)
                {
                    // isFirst lets the first grant on a secondary calendar start a new permission
                    // set, and later grants append to it.
                    bool isFirst = true;
                    foreach (string sharedUserText in calendar.SharedUsers)
                    {
                        SharedUser sharedUser = SharedUser.FromString(sharedUserText);

                        // Entries that fail to parse are skipped and do not clear isFirst, so the
                        // first user that does parse still starts the new set.
                        if ((object)sharedUser != null)
                        {
                            AddCalendarPermission(statistics, sharedUser, folder, isFirst, InternalCalendar.MAIN_CALENDAR.Equals(calendar.Name));

                            // The folder is read again after each grant, so the next
                            // AddCalendarPermission appends to the permission set now stored on
                            // the server rather than to the copy read before this update. isFirst
                            // is cleared even if that grant failed, so later grants then append to
                            // the folder's existing set.
                            folder = GetCalendarFolder(folderId);
                            isFirst = false;
                        }
                    }
                }
                else if (!InternalCalendar.MAIN_CALENDAR.Equals(calendar.Name))
                {
                    Ews.CalendarPermissionSet permissionSet = new Ews.CalendarPermissionSet();
                    permissionSet.Permissions.Add(
                        new Ews.CalendarPermission
                        {
                            UserId = new Ews.UserId(exchangeService.UserEmail),
                            Level = Ews.CalendarPermissionLevel.Owner
                        });

                    Ews.Property property =
                        new Ews.Property(
                            Ews.FolderPropertyPath.PermissionSet,
                            permissionSet);

                    Ews.FolderChange change = new Ews.FolderChange(folder.FolderId, property);
                    Log.Debug(
                        StringTable.xp(1968679410));

                    exchangeService.UpdateFolder(
                        change,
                        0);
                }
            }
        }
        catch (Exception e)
        {
            // Permission failures are logged and recorded as a calendar import result, and the
            // caller continues with ImportAppointments.
            Log.Warn(e,
                StringTable.xp(1968679385) + calendar.Name + StringTable.xp(1968680820) +
                e.Message);
            ItemResult.SaveCalendarImportResult(MigrationConfig, statistics, null, importName,
                string.Format(
                    StringTable.xp(1968679195),
                    calendar.Name),
                e);
        }
    }

    /// <summary>
    /// Requests every folder property path plus PropertyTag4095. The permission code reads
    /// FolderId, DisplayName and PermissionSet from the result, and the sharing notification reads
    /// the extra tag.
    /// </summary>
    private Ews.CalendarFolder GetCalendarFolder(Ews.FolderId folderId)
    {
        return exchangeService.GetFolder<Ews.CalendarFolder>(
            folderId,
            new List<Ews.PropertyPath>(Ews.FolderPropertyPath.AllPropertyPaths)
            {
                MapiPropertyCatalog.PropertyTag4095
            }
            ,
            0);
    }

    /// <summary>
    /// Builds one EWS permission from a shared user's level and security mask, writes it to the
    /// folder's permission set, and then tries to send that user a sharing invitation. Errors are
    /// recorded as import results and not rethrown.
    /// </summary>
    private void AddCalendarPermission(UserStatistics statistics, SharedUser sharedUser, Ews.CalendarFolder folder, bool replaceExisting, bool isMainCalendar)
    {
        string emailAddress = sharedUser.EmailAddress;

        try
        {
            Log.Debug(
                string.Format(StringTable.xp(1968679251), sharedUser));

            Ews.CalendarPermission permission = new Ews.CalendarPermission();
            // The address is rewritten in place by the configured domain replacement. The
            // permission, the log line, the invitation and any later error record therefore all
            // use the replaced address.
            DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.Email, MigrationConfig, null);
            permission.UserId = new Ews.UserId(emailAddress);

            // The level is mapped by enum member name. A source level whose name also exists in
            // the EWS enum is kept; any other name, or None, becomes Custom. The detailed flags
            // below are set in every case.
            if (sharedUser.PermissionLevel != CalendarPermissionLevel.None)
            {
                try
                {
                    permission.Level = Enum<Ews.CalendarPermissionLevel>.Parse(sharedUser.PermissionLevel.ToString());
                }
                catch
                {
                    permission.Level = Ews.CalendarPermissionLevel.Custom;
                }
            }
            else
            {
                permission.Level = Ews.CalendarPermissionLevel.Custom;
            }

            // Each right is tested as a whole: it counts only when all of its bits are present in
            // SecurityMask.
            permission.ReadItems = GetReadAccess(sharedUser);
            permission.EditItems = GetEditAction(sharedUser);
            permission.DeleteItems = GetDeleteAction(sharedUser);
            permission.CanCreateItems =
                (sharedUser.SecurityMask &
                 InternalCalendar.RIGHTS_ADD)
                == InternalCalendar.RIGHTS_ADD;
            permission.CanCreateSubFolders =
                (sharedUser.SecurityMask &
                 InternalCalendar.RIGHTS_ADD_FOLDER)
                == InternalCalendar.RIGHTS_ADD_FOLDER;

            // A first grant on a secondary calendar starts an empty set, so the folder's existing
            // entries are replaced by this one. Later grants, and every grant on the main
            // calendar, add to the set read from the folder.
            Ews.CalendarPermissionSet permissionSet =
                replaceExisting && !isMainCalendar
                    ? new Ews.CalendarPermissionSet()
                    : folder.PermissionSet;

            permissionSet.Permissions.Add(permission);

            Ews.Property property =
                new Ews.Property(
                    Ews.FolderPropertyPath.PermissionSet,
                    permissionSet);

            Ews.FolderChange change = new Ews.FolderChange(folder.FolderId, property);

            Log.Debug(
                string.Format(
                    StringTable.xp(1968679101),
                    emailAddress,
                    permission.Level));

            exchangeService.UpdateFolder(
                change,
                0);

            // Runs only after the update succeeded. It catches its own errors, so a failed
            // invitation does not mark the permission as failed.
            SendSharingNotification(folder, emailAddress, isMainCalendar);
        }
        catch (Ews.ServiceRequestException fe)
        {
            string message = string.Format(
                StringTable.xp(1968679047),
                emailAddress,
                folder.DisplayName,
                fe.ResponseCode);
            ItemResult.SaveCalendarImportResult(MigrationConfig, statistics, null, importName, message,
                fe);
        }
        catch (Exception e)
        {
            ItemResult.SaveCalendarImportResult(MigrationConfig, statistics, null, importName,
                string.Format(
                    StringTable.xp(1968678947),
                    emailAddress,
                    folder.DisplayName),
                e);
        }
    }

    /// <summary>
    /// Sends a sharing invitation for the folder from the impersonated mailbox to the recipient and
    /// keeps a sent copy. The message carries extended properties describing the shared folder and
    /// its store. Three early exits come first: notifications turned off, the recipient being the
    /// impersonated mailbox itself, or missing mailbox, folder or server identifiers.
    /// </summary>
    private void SendSharingNotification(Ews.CalendarFolder folder, string recipient, bool isMainCalendar)
    {
        try
        {
            if (!MigrationConfig.SendCalendarSharingNotifications)
            {
                Log.Trace(
                    StringTable.xp(1968679008));

                return;
            }

            // No invitation is sent to the impersonated mailbox itself. The comparison ignores
            // case.
            if (string.Equals(recipient, exchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress,
                StringComparison.OrdinalIgnoreCase))
            {
                Log.Trace(
                    StringTable.xp(1968679859) + recipient +
                    StringTable.xp(1968679809));
                return;
            }

            // All three values come from the constructor and feed the body and the hex
            // identifiers. If any of them is missing, nothing is sent and a warning is logged.
            if (string.IsNullOrEmpty(mailboxId)
                || string.IsNullOrEmpty(calendarFolderId)
                || string.IsNullOrEmpty(serverName))
            {
                Log.Warn(
                    StringTable.xp(1968679878));
                return;
            }

            Log.Debug(
                StringTable.xp(1968679791),
                folder.DisplayName,
                exchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress, recipient);

            // The PropertyTag4095 value fetched by GetCalendarFolder is base64 text. It is decoded
            // to bytes and written as a hex string, which is then stored under two properties
            // below.
            string folderEntryId =
                StringUtil.ToHexString(
                    Convert.FromBase64String(
                        (folder.ExtendedProperties[MapiPropertyCatalog.PropertyTag4095] as Ews.Property).Value));

            string mailboxHex = BuildMailboxHex();
            string storeHex = BuildStoreHex();

            // The subject, item class and body text come from the string table, and the body ends
            // with calendarFolderId.
            Ews.Message message =
                new Ews.Message
                {
                    Subject = StringTable.xp(1968679598),
                    Body =
                        new Ews.Body(
                            StringTable.xp(1968679667)
                            + calendarFolderId),
                    From =
                        new Ews.Mailbox(
                            exchangeService.Service
                                .ExchangeImpersonation.PrimarySmtpAddress),
                    Sensitivity = Ews.Sensitivity.Normal,
                    ItemClass = StringTable.xp(1968679630)
                };

            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.PropertyTag3613,
                    StringTable.xp(1968679598)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.PropertyTag61, string.Empty));

            // The main calendar and other calendars differ only in these four properties: two
            // numeric values and two string-table texts. Everything after this block is the same
            // for both.
            if (isMainCalendar)
            {
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(MapiPropertyCatalog.CustomPropertyId2, 262800L));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(
                        MapiPropertyCatalog.NamedProperty2,
                        StringTable.xp(1968679480)));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(MapiPropertyCatalog.CustomPropertyId3, 131856L));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(
                        MapiPropertyCatalog.NamedProperty3,
                        StringTable.xp(1968679468)));
            }
            else
            {
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(MapiPropertyCatalog.CustomPropertyId2, 262832L));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(
                        MapiPropertyCatalog.NamedProperty2,
                        StringTable.xp(1968679440)));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(MapiPropertyCatalog.CustomPropertyId3, 784L));
                message.ExtendedProperties.Add(
                    new Ews.ExtendedProperty(
                        MapiPropertyCatalog.NamedProperty3,
                        StringTable.xp(1968679428)));
            }

            // NamedProperty12 holds a string-table text of its own.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty12,
                    StringTable.xp(1968679438)));
            // PropertyTag26 repeats the same string-table text that was set as the message's
            // ItemClass.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.PropertyTag26,
                    StringTable.xp(1968679630)));
            // From here on, many values are written twice with the same content, once under a
            // CustomPropertyId and once under a NamedProperty. This first pair is empty.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId1, string.Empty));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty1, string.Empty));

            // The mailbox hex from BuildMailboxHex is turned back into bytes and stored as base64.
            // The store hex further down is stored as the hex text itself.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId4,
                    Convert.ToBase64String(
                        StringUtil.HexStringToByteArray(mailboxHex))));
            // CustomPropertyId6 holds the impersonated sender address, and CustomPropertyId5 holds
            // the calendarFolderId that is also appended to the body.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId6,
                    exchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress));

            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId5,
                    calendarFolderId));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.cpu,
                    StringTable.xp(1968679548)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty4,
                    StringTable.xp(1968679548)));
            // A GUID parsed from a string-table text is stored as base64 of its byte array.
            // Guid.ToByteArray writes the first three fields little-endian, so the bytes do not
            // follow the textual order.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId8,
                    Convert.ToBase64String(
                        new Guid(StringTable.xp(1968679530))
                            .ToByteArray())));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty5,
                    StringTable.xp(1968678333)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId9,
                    StringTable.xp(1968678276)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty6,
                    StringTable.xp(1968678276)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId10,
                    StringTable.xp(1968678397)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty7,
                    StringTable.xp(1968678397)));
            // The folder's display name is stored under both properties of this pair.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId11,
                    folder.DisplayName));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty8,
                    folder.DisplayName));
            // The store hex is stored as hex text under both properties of this pair.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId12,
                    storeHex));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty9,
                    storeHex));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId13,
                    StringTable.xp(1968679548)));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty10,
                    StringTable.xp(1968679548)));
            // The hex folder entry id built above is stored under the last pair.
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.CustomPropertyId14,
                    folderEntryId));
            message.ExtendedProperties.Add(
                new Ews.ExtendedProperty(
                    MapiPropertyCatalog.NamedProperty11,
                    folderEntryId));

            // SendAndSaveCopy sends the invitation and keeps a copy in the sending mailbox.
            message.ToRecipients.Add(new Ews.Mailbox(recipient));
            exchangeService.Service.Send(message, Ews.MessageDisposition.SendAndSaveCopy);

            Log.Debug(
                StringTable.xp(1968678341),
                folder.DisplayName,
                exchangeService.Service.ExchangeImpersonation.PrimarySmtpAddress, recipient);
        }
        catch (Exception e)
        {
            // Any failure in this method, including decoding the entry id, is logged as a warning
            // and swallowed. AddCalendarPermission does not see it.
            Log.Warn(StringTable.xp(1968678169),
                new object[]
                {
                    recipient, calendarFolderId,
                    folder.DisplayName,
                    e.Message
                });
        }
    }

    /// <summary>
    /// Assembles a hex string from five parts: a string-table prefix, the hex form of the server's
    /// first DNS label, a string-table separator, the hex form of mailboxId, and the same separator
    /// again. For a serverName of srv01.example.com only srv01 is encoded, and a name without dots
    /// is used whole.
    /// </summary>
    private string BuildStoreHex()
    {
        StringBuilder builder =
            new StringBuilder(
                StringTable.xp(1968678068));
        builder.Append(
            StringUtil.ConvertToHex(serverName.Split('.').First(), 2));
        builder.Append(
            StringTable.xp(1968678091));
        builder.Append(
            StringUtil.ConvertToHex(mailboxId, 2));
        builder.Append(
            StringTable.xp(1968678091));

        return builder.ToString();
    }

    /// <summary>
    /// Follows the same pattern with a different prefix and only mailboxId, ending with the
    /// separator that BuildStoreHex also uses. SendSharingNotification parses the result back into
    /// bytes.
    /// </summary>
    private string BuildMailboxHex()
    {
        StringBuilder builder =
            new StringBuilder(
                StringTable.xp(1968677948));
        builder.Append(StringUtil.ConvertToHex(mailboxId, 2));
        builder.Append(
            StringTable.xp(1968678091));

        return builder.ToString();
    }

    /// <summary>
    /// Checks the rights from widest to narrowest and returns the first one that is fully present.
    /// A mask carrying both RIGHTS_READ and RIGHTS_FREE_BUSY therefore yields FullDetails, and a
    /// mask with none of the three yields None.
    /// </summary>
    private static Ews.CalendarPermissionReadAccess GetReadAccess(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_READ)
            == InternalCalendar.RIGHTS_READ)
        {
            return Ews.CalendarPermissionReadAccess.FullDetails;
        }
        if ((user.SecurityMask &
             InternalCalendar.RIGHTS_FREE_BUSY_DETAIL)
            == InternalCalendar.RIGHTS_FREE_BUSY_DETAIL)
        {
            return Ews.CalendarPermissionReadAccess.TimeAndSubjectAndLocation;
        }
        if ((user.SecurityMask &
             InternalCalendar.RIGHTS_FREE_BUSY)
            == InternalCalendar.RIGHTS_FREE_BUSY)
        {
            return Ews.CalendarPermissionReadAccess.TimeOnly;
        }

        return Ews.CalendarPermissionReadAccess.None;
    }

    /// <summary>
    /// Uses the same priority scheme: RIGHTS_EDIT gives All ahead of RIGHTS_EDIT_OWN, which gives
    /// Owned; otherwise the result is None.
    /// </summary>
    private static Ews.PermissionAction GetEditAction(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_EDIT)
            == InternalCalendar.RIGHTS_EDIT)
        {
            return Ews.PermissionAction.All;
        }
        if ((user.SecurityMask &
             InternalCalendar.RIGHTS_EDIT_OWN)
            == InternalCalendar.RIGHTS_EDIT_OWN)
        {
            return Ews.PermissionAction.Owned;
        }

        return Ews.PermissionAction.None;
    }

    /// <summary>
    /// Works like GetEditAction, with RIGHTS_DELETE taking priority over RIGHTS_DELETE_OWN.
    /// </summary>
    private static Ews.PermissionAction GetDeleteAction(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_DELETE)
            == InternalCalendar.RIGHTS_DELETE)
        {
            return Ews.PermissionAction.All;
        }
        if ((user.SecurityMask &
             InternalCalendar.RIGHTS_DELETE_OWN)
            == InternalCalendar.RIGHTS_DELETE_OWN)
        {
            return Ews.PermissionAction.Owned;
        }

        return Ews.PermissionAction.None;
    }

    /// <summary>
    /// Reads the stored appointment entries whose calendar column matches calendar.Name and imports
    /// each one into the given folder. Per-entry failures are recorded and the loop continues;
    /// failures outside the loop are wrapped as AutodiscoverException.
    /// </summary>
    public void ImportAppointments(UserStatistics statistics, InternalCalendar calendar, Ews.FolderId folderId)
    {
        try
        {
            Log.Debug(StringTable.xp(1968678003) + calendar.Name);

            InternalAppointment appointment;
            IDbAccess appointmentStore = DbAccessFactory.Create(MigrationConfig, typeof(InternalAppointment), importName, true, false);
            TableEntry[] entries = appointmentStore.GetEntries(StringTable.xp(1968680914), importName, StringTable.xp(1968677983), calendar.Name);

            Log.Debug(string.Format(StringTable.xp(1968677962), entries.Length));

            foreach (TableEntry entry in entries)
            {
                appointment = new InternalAppointment(MigrationConfig, importName);

                try
                {
                    // A record that fails to load is turned into an exception, so it goes through
                    // the same logging and result recording as any other per-entry failure.
                    if (appointment.Load(entry.Id))
                    {
                        // Appointments outside the configured date range are skipped without any
                        // result being recorded.
                        if (
                            AppointmentFilter.CheckAppointmentDateIsInRange(MigrationConfig, appointment.Id,
                                appointment.Title, string.Empty, appointment.StartDate))
                        {
                            Log.Debug(
                                StringTable.xp(1968678804)
                                + entry.Id);
                            ImportAppointment(appointment, calendar, statistics, appointmentStore, folderId);
                        }
                    }
                    else
                    {
                        throw new Exception(
                            string.Format(
                                StringTable.xp(1968678795), entry.Id));
                    }
                }
                catch (Exception w)
                {
                    // On OutOfMemoryException memory is flushed before the failure is recorded,
                    // and the loop then continues with the next entry.
                    if (w is OutOfMemoryException)
                    {
                        MemoryUtils.FlushMemory(true);
                    }

                    Log.Warn(
                        StringTable.xp(1968678698) + entry.Id
                        + StringTable.xp(1968678757) + w.Message);
                    ItemResult.SaveCalendarImportResult(MigrationConfig, statistics, entry.Id, importName,
                        entry.Id, w);
                }
                finally
                {
                    // Each appointment is disposed whether it was imported, skipped or failed.
                    appointment.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, StringTable.xp(1968680634) + e.Message);
            // When ImportCalendars is the caller, this exception lands in its per-calendar catch,
            // and that calendar's store record is not deleted.
            throw new AutodiscoverException(string.Format(StringTable.xp(1968680701), e.Message),
                e);
        }
    }

    /// <summary>
    /// An appointment counts as already imported under its legacy id only when that id is present;
    /// a null or empty id skips the mapper lookup.
    /// </summary>
    private bool ContainsLegacyItem(InternalAppointment appointment)
    {
        return !string.IsNullOrEmpty(appointment.LegacyId)
               && folderMapper.ContainsCalendarItem(appointment.LegacyId);
    }

    /// <summary>
    /// Creates one stored appointment in Exchange, or reports it as already present. The path runs
    /// through one or more converters, time zone setup, item creation, attachments and recurrence
    /// exceptions, and ends in a single result for the appointment. The stored records of its
    /// attachments are removed at the end in every case.
    /// </summary>
    private void ImportAppointment(InternalAppointment appointment, InternalCalendar calendar, UserStatistics statistics, IDbAccess appointmentStore, Ews.FolderId folderId)
    {
        List<AppointmentConverter> converters;
        List<IPersistable> attachedItems = new List<IPersistable>();
        try
        {
            // Attachments are collected before anything can fail, so the finally block can delete
            // the stored records of every attachment, nested ones included, on success, on skip
            // and on failure.
            CollectAttachedItems(appointment, attachedItems);

            // An item the folder mapper already knows, by its own id or its legacy id, is reported
            // with status 201 and not created again. Its attachment records are still removed by
            // the finally block.
            if (folderMapper.ContainsCalendarItem(appointment.Id) || ContainsLegacyItem(appointment))
            {
                ItemResultsHelper.ProcessResults(MigrationConfig, appointmentStore, statistics,
                    new[]
                    {
                        new BatchResult(appointment.Id, 201,
                            StringTable.xp(1968678738),
                            null, null)
                    }, MessageType.Appointment, new IImportMessage[]
                    {
                        new ImportMessageBase(appointment.Id, 0)
                    }, importName, skipError: false);
            }
            else
            {
                // The converter call can return several converters for one appointment, and each
                // one becomes its own created item in the loop below.
                converters =
                    AppointmentConverter.cck(
                        MigrationConfig,
                        appointment, GetTimeZone());

                foreach (AppointmentConverter converter in converters)
                {
                    // Categories are added only for import platforms newer than Exchange 2007, and
                    // this happens once per converter.
                    if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(MigrationConfig.MigrationPlatformImport))
                    {
                        AddCategories(appointment.Categories, null);
                    }

                    // The time zone is set on the converter's item before CreateItem, because the
                    // create call sends that same item.
                    ApplyTimeZone(calendar, appointment, converter);

                    Log.Debug(StringTable.xp(1968678735) + appointment.Id);
                    Ews.ItemId createdId = exchangeService.CreateItem(converter.cce(), folderId, 0);

                    // Every item created from a converter receives the full set of the
                    // appointment's attachments.
                    CreateAttachments(appointment, createdId.Id);

                    // Only file attachments with content add to the size. For example, two
                    // converters of 1000 and 1200 bytes and one 500-byte file become 1500 and
                    // 1700.
                    if (appointment.Attachments != null && appointment.Attachments.Count > 0)
                    {
                        int attachmentSize =
                            appointment.Attachments
                                .Where(cx => cx.Content != null)
                                .Sum(cx => cx.Content.Length);

                        converter.MessageSize += attachmentSize;
                    }

                    // Exception dates are applied against the series just created. A failure there
                    // throws out of this loop into the catch below, and the appointment is
                    // recorded as failed with status 500.
                    ProcessRecurrenceExceptions(appointment, folderId, createdId, converter);
                }

                // The first converter stands for the whole appointment in the result, so it
                // carries the total: 1500 + 1700 = 3200 in the example above. An empty converter
                // list makes this index throw, and the catch records the appointment as a 500.
                converters[0].MessageSize =
                    converters.Sum(cx => cx.MessageSize);
                ItemResultsHelper.ProcessResults(MigrationConfig, appointmentStore, statistics,
                    new[]
                    {
                        new BatchResult(appointment.Id, 200,
                            StringTable.xp(1968678563),
                            null, null)
                    }, MessageType.Appointment, new IImportMessage[]
                    {
                        converters[0]
                    }, importName);
            }
        }
        catch (Exception e)
        {
            // Any failure is recorded as a 500 with the exception message, even when some items
            // were already created on the server.
            Log.Error(StringTable.xp(1968678545) + appointment.Id + StringTable.xp(1968678652) + e.Message);
            ItemResultsHelper.ProcessResults(MigrationConfig, appointmentStore, statistics, new[]
            {
                new BatchResult(appointment.Id, 500, e.Message, null, null)
            }, MessageType.Appointment, importName);
        }
        finally
        {
            // Attached-item records are deleted one by one. A failed delete is logged and the
            // remaining deletes still run.
            if (attachedItems.Count > 0)
            {
                foreach (IPersistable attachedItem in attachedItems)
                {
                    try
                    {
                        attachedItem.Delete(attachedItem.Id);
                    }
                    catch (Exception e)
                    {
                        Log.Warn(
                            StringTable.xp(1968678629) + attachedItem.Id
                            + StringTable.xp(1968678652) + e.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds an object for every item attachment of the given item to attachedItems, identified only
    /// by its id. Appointments and tasks are loaded and walked recursively, so attachments nested
    /// inside them are collected too; mail, contacts and notes are not loaded. Attachments of any
    /// other message type are ignored.
    /// </summary>
    private void CollectAttachedItems(IHasAttachments item, ICollection<IPersistable> attachedItems)
    {
        if (item.HasAttachments)
        {
            foreach (ItemAttachment attachment in item.Attachments)
            {
                switch (attachment.MessageType)
                {
                    case MessageType.Mail:
                        attachedItems.Add(new InternalMailMessage(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        });
                        break;
                    case MessageType.Appointment:
                        InternalAppointment appointment = new InternalAppointment(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        };
                        attachedItems.Add(appointment);
                        // Loading here lets the recursive call see this appointment's own
                        // attachments; the task case below works the same way.
                        appointment.Load(attachment.Id);
                        CollectAttachedItems(appointment, attachedItems);
                        break;
                    case MessageType.Contact:
                        attachedItems.Add(new InternalContact(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        });
                        break;
                    case MessageType.Task:
                        InternalTask task = new InternalTask(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        };
                        attachedItems.Add(task);
                        task.Load(attachment.Id);
                        CollectAttachedItems(task, attachedItems);
                        break;
                    case MessageType.Note:
                        attachedItems.Add(new InternalNote(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        });
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Uploads each attachment of the item onto the Exchange item or attachment identified by
    /// itemId. A failure on one attachment is logged with its file name and the rest still upload.
    /// The failure is not reported to the caller, so the parent appointment still counts as
    /// imported.
    /// </summary>
    private void CreateAttachments(InternalRepeatingItem item, string itemId)
    {
        if (!item.HasAttachments)
        {
            return;
        }

        Log.Debug(
            StringTable.xp(1968678607),
            item.Attachments.Count,
            item.Id);

        foreach (ItemAttachment attachment in item.Attachments)
        {
            try
            {
                CreateAttachment(attachment, itemId, item.Id);
            }
            catch (Exception e)
            {
                Log.Warn(e,
                    StringTable.xp(1968678406) + attachment.FileName +
                    StringTable.xp(1968678652) + e.Message);
            }
        }
    }

    /// <summary>
    /// Content takes precedence: when bytes are present, the attachment is uploaded as a file with
    /// its inline flag, whatever its MessageType. Without content but with an id, the stored item
    /// is loaded and converted according to its type. With neither, nothing is uploaded.
    /// </summary>
    private void CreateAttachment(ItemAttachment attachment, string itemId, string sourceItemId)
    {
        Log.Debug(
            StringTable.xp(1968678511) + attachment.FileName +
            StringTable.xp(1968678477) + sourceItemId);

        InternalAppointment appointment;
        InternalTask task;
        InternalMailMessage mailMessage;
        InternalContact contact;

        if (attachment.Content != null)
        {
            Ews.FileAttachment fileAttachment =
                new Ews.FileAttachment(attachment.Content, attachment.FileName) { IsInline = attachment.IsInline };

            exchangeService.CreateAttachment(fileAttachment, itemId, 0);
        }
        else if (attachment.Id != null)
        {
            switch (attachment.MessageType)
            {
                case MessageType.Mail:
                    mailMessage = new InternalMailMessage(MigrationConfig, importName)
                    {
                        Id = attachment.Id
                    };
                    mailMessage.Load(attachment.Id);

                    Ews.Message message = EmailMessageBuilder.bos(MigrationConfig, userConfiguration, mailMessage);
                    exchangeService.CreateAttachment(new Ews.ItemAttachment
                    {
                        Item = message,
                        Name = attachment.FileName
                    }, itemId, 0);
                    break;
                // A nested appointment is converted with cch and attached. Its own attachments are
                // then uploaded onto the returned attachment id, which is how the recursion goes
                // down a level.
                case MessageType.Appointment:
                    appointment = new InternalAppointment(MigrationConfig, importName)
                    {
                        Id = attachment.Id
                    };
                    appointment.Load(attachment.Id);

                    AppointmentConverter converter =
                        AppointmentConverter.cch(
                            MigrationConfig,
                            appointment, GetTimeZone(),
                            0);

                    Ews.AttachmentId appointmentAttachmentId =
                        exchangeService.CreateAttachment(
                            new Ews.ItemAttachment
                            {
                                Item = converter.cce(),
                                Name = attachment.FileName
                            },
                            itemId,
                            0);

                    CreateAttachments(appointment, appointmentAttachmentId.Id);
                    break;
                case MessageType.Contact:
                    contact = new InternalContact(MigrationConfig, importName)
                    {
                        Id = attachment.Id
                    };
                    contact.Load(attachment.Id);

                    ContactImportMessage contactMessage =
                        ContactImportMessage.ToExchangeContact(
                            MigrationConfig,
                            contact,
                            importName);

                    exchangeService.CreateAttachment(new Ews.ItemAttachment
                    {
                        Item = contactMessage.GetExchangeContact(),
                        Name = attachment.FileName
                    }, itemId, 0);
                    break;
                // Tasks follow the same pattern and go down into their own attachments through the
                // new attachment id. Mail, contacts and notes are attached without going down a
                // level.
                case MessageType.Task:
                    task = new InternalTask(MigrationConfig, importName)
                    {
                        Id = attachment.Id
                    };
                    task.Load(attachment.Id);

                    ExchangeImportItem taskItem =
                        ExchangeImportItem.eed(
                            MigrationConfig,
                            task);

                    Ews.AttachmentId taskAttachmentId =
                        exchangeService.CreateAttachment(
                            new Ews.ItemAttachment
                            {
                                Item = taskItem.eea(),
                                Name = attachment.FileName
                            },
                            itemId,
                            0);

                    CreateAttachments(task, taskAttachmentId.Id);
                    break;
                case MessageType.Note:
                    InternalNote note =
                        new InternalNote(MigrationConfig, importName)
                        {
                            Id = attachment.Id
                        };
                    note.Load(attachment.Id);

                    ItemHelper noteItem =
                        ItemHelper.bks(note);

                    exchangeService.CreateAttachment(new Ews.ItemAttachment
                    {
                        Item = noteItem.bko(),
                        Name = attachment.FileName
                    }, itemId, 0);
                    break;
                default:
                    // Any other message type throws. CreateAttachments catches this and logs a
                    // warning for this attachment only.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Applies exception dates from the recurrence rule to the series that was just created.
    /// Excluded dates are matched against occurrences in index order. A matching occurrence is
    /// moved to an added date if one fits between its neighbours, and deleted otherwise. Added
    /// dates not used by a move are created afterwards as separate single appointments.
    /// Appointments without a rule return at once.
    /// </summary>
    private void ProcessRecurrenceExceptions(InternalAppointment appointment, Ews.FolderId folderId, Ews.ItemId itemId, AppointmentConverter converter)
    {
        if (string.IsNullOrEmpty(appointment.RecurranceRule))
        {
            return;
        }

        try
        {
            Log.Debug(
                StringTable.xp(1968677287) + appointment.RecurranceRule);

            List<DateTime> excludedDates =
                new List<DateTime>();

            List<DateTime> addedDates =
                new List<DateTime>();

            // When GetExceptionDates returns false, nothing on the server is changed.
            if (ICalHelper.GetExceptionDates(appointment.RecurranceRule, ref addedDates, ref excludedDates))
            {
                Log.Debug(
                    string.Format(
                        StringTable.xp(1968677367),
                        excludedDates.Count, addedDates.Count));

                // The occurrence id reuses the master's id and change key. Only Index varies, from
                // 1 up to 998.
                Ews.OccurrenceItemId occurrenceId =
                    new Ews.OccurrenceItemId(
                        itemId.Id,
                        itemId.ChangeKey);

                List<Ews.Appointment> occurrences =
                    new List<Ews.Appointment>();

                // occurrences[i - 1] is kept to hold occurrence i once it has been visited or
                // prefetched. nextAlreadyLoaded means the current index was fetched as the
                // previous iteration's next, so it is read from the list instead of fetched again.
                bool nextAlreadyLoaded = false;

                for (int index = 1; index < 999; index++)
                {
                    occurrenceId.Index = index;
                    try
                    {
                        // Only the head of excludedDates is compared, so excluded dates are
                        // consumed in list order. An empty list ends the walk.
                        if (excludedDates.Count > 0)
                        {
                            Ews.Appointment next = null;

                            Ews.Appointment current =
                                nextAlreadyLoaded
                                    ? occurrences[index - 1]
                                    : exchangeService.GetAppointment(occurrenceId,
                                        0);

                            Ews.Appointment previous = null;

                            // At index 1 the list is empty and previous stays null, so the move
                            // has no left bound. From index 2 on, previous is the occurrence one
                            // index back.
                            if (occurrences.Count > 0)
                            {
                                previous = occurrences[index - 2];
                            }

                            // Dates are compared by calendar day only, so an excluded date matches
                            // the occurrence whatever time it starts.
                            if (excludedDates[0].Date.Equals(current.StartTime.Date))
                            {
                                Log.Debug(
                                    string.Format(
                                        StringTable.xp(1968677321),
                                        excludedDates[0]));

                                if (addedDates.Count > 0)
                                {
                                    // Index is moved to the following occurrence only for this
                                    // lookup; the next iteration resets it at the top of the loop.
                                    occurrenceId.Index = index + 1;
                                    // next bounds the move on the right. When it is null, there is
                                    // no right bound.
                                    next = TryGetOccurrence(occurrenceId);

                                    current = MoveOccurrence(addedDates, previous, next, current);
                                }
                                else
                                {
                                    Log.Debug(
                                        string.Format(
                                            StringTable.xp(1968677143),
                                            excludedDates[0]));
                                    // With no added dates left, an excluded occurrence is simply
                                    // deleted.
                                    exchangeService.DeleteItem(current.ItemId,
                                        0);
                                }

                                excludedDates.RemoveAt(0);
                            }

                            // Stored even when deleted or moved, to keep occurrences aligned
                            // with index for the index-1 and index-2 lookups.
                            if (nextAlreadyLoaded)
                            {
                                occurrences[index - 1] = current;
                            }
                            else
                            {
                                occurrences.Add(current);
                            }
                            // A prefetched next is stored at position index and reused by the next
                            // iteration instead of being fetched again.
                            if (next != null)
                            {
                                nextAlreadyLoaded = true;

                                occurrences.Add(next);
                            }
                            else
                            {
                                nextAlreadyLoaded = false;
                            }

                            if (excludedDates.Count == 0)
                            {
                                Log.Debug(
                                    StringTable.xp(1968677225));

                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Ews.ServiceRequestException w)
                    {
                        // That one response code ends the walk. Other service errors skip this
                        // index and the loop continues with the next one, while other exception
                        // types go to the outer catch.
                        if (StringTable.xp(1968677037).Equals(
                            w.ResponseCode))
                        {
                            break;
                        }
                    }
                }

                // Added dates still in the list were not used to move an occurrence, so they
                // become separate single appointments.
                if (addedDates.Count > 0)
                {
                    // The converter's item is reused as a template: its recurrence is cleared, and
                    // each pass shifts it to the next added date and creates it again.
                    converter.cce().Recurrence = null;

                    foreach (DateTime addedDate in addedDates)
                    {
                        // The end is computed before the start is overwritten, so the original
                        // duration is kept: a 09:00–10:00 item moved to 14:00 becomes 14:00–15:00.
                        // Setting the start first would leave the old end in place.
                        converter.cce().EndTime =
                            addedDate + (converter.cce().EndTime - converter.cce().StartTime);
                        converter.cce().StartTime = addedDate;

                        Log.Debug(
                            string.Format(
                                StringTable.xp(1968677094),
                                addedDate));

                        exchangeService.CreateItem(converter.cce(), folderId, 0);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e,
                StringTable.xp(1968676882) + itemId.Id +
                StringTable.xp(1968678652) + e.Message);
            // Errors are logged and rethrown as a plain Exception, which ImportAppointment records
            // as a 500 for the whole appointment. Changes already made on the server stay in
            // place.
            throw new Exception(
                string.Format(
                    StringTable.xp(1968676970),
                    e.Message));
        }
    }

    /// <summary>
    /// Tries the added dates in list order and moves current to the first one whose full span lies
    /// strictly after previous ends and strictly before next starts; a missing neighbour sets no
    /// limit. Example: previous ends Monday 10:00, next starts Wednesday 09:00, current lasts an
    /// hour, and the added dates are Monday 09:30 and Tuesday 09:00. Monday 09:30 fails the left
    /// check, while Tuesday 09:00–10:00 fits, so current moves there.
    /// </summary>
    private Ews.Appointment MoveOccurrence(List<DateTime> addedDates, Ews.Appointment previous, Ews.Appointment next, Ews.Appointment current)
    {
        bool moved = false;
        for (int index = 0;
            index < addedDates.Count;
            index++)
        {
            DateTime start = addedDates[index];
            DateTime end =
                start + (current.EndTime - current.StartTime);

            if (previous == null
                || start > previous.EndTime)
            {
                if (next == null
                    || end < next.StartTime)
                {
                    Log.Debug(
                        string.Format(
                            StringTable.xp(1968677801),
                            addedDates[index]));

                    current = RescheduleAppointment(addedDates[index], current);

                    // The used date is removed so it is not also created as a single appointment
                    // later. The loop breaks right after, so the shifted indexes are not read.
                    addedDates.RemoveAt(index);
                    moved = true;

                    break;
                }
            }
        }

        // If no added date fits, the occurrence is deleted and returned unchanged. The caller
        // still stores it so its list stays aligned with the index.
        if (!moved)
        {
            Log.Warn(
                string.Format(
                    StringTable.xp(1968677841),
                    current.StartTime, current.Subject));
            exchangeService.DeleteItem(current.ItemId,
                0);
        }

        return current;
    }

    /// <summary>
    /// Sets a new start and end while keeping the duration, then reads the appointment again
    /// through the id returned by the update. The caller therefore gets the new times for the next
    /// neighbour checks.
    /// </summary>
    private Ews.Appointment RescheduleAppointment(DateTime start, Ews.Appointment appointment)
    {
        TimeSpan duration = appointment.EndTime - appointment.StartTime;

        Ews.Property startProperty =
            new Ews.Property(
                Ews.AppointmentPropertyPath.StartTime, start);

        Ews.Property endProperty =
            new Ews.Property(Ews.AppointmentPropertyPath.EndTime,
                start + duration);
        List<Ews.Property> properties =
            new List<Ews.Property>
            {
                startProperty,
                endProperty
            };

        Ews.ItemId updatedId =
            exchangeService.UpdateItem(
                new Ews.ItemChange(appointment.ItemId, properties),
                0);

        return exchangeService.GetAppointment(updatedId, 0);
    }

    /// <summary>
    /// Returns null for the same response code that ends the walk in ProcessRecurrenceExceptions,
    /// so MoveOccurrence sees no right-hand neighbour. Every other service error is rethrown.
    /// </summary>
    private Ews.Appointment TryGetOccurrence(Ews.OccurrenceItemId occurrenceId)
    {
        try
        {
            return exchangeService.GetAppointment(occurrenceId, 0);
        }
        catch (Ews.ServiceRequestException e)
        {
            if (StringTable.xp(1968677037).Equals(e.ResponseCode))
            {
                return null;
            }
            throw;
        }
    }

    /// <summary>
    /// Chooses a Windows time zone id for the created item. For platforms newer than 2007 the order
    /// is the appointment's own WindowsTzId, then the calendar's Olson TzId mapped through
    /// OlsonMap, then GetTimeZone(). Exchange2007 gets the configured Exchange2007WsTimeZone as its
    /// meeting time zone, and other platforms are left unchanged.
    /// </summary>
    private void ApplyTimeZone(InternalCalendar calendar, InternalAppointment appointment, AppointmentConverter converter)
    {
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(MigrationConfig.MigrationPlatformImport))
        {
            string timeZoneId = appointment.WindowsTzId;
            if (string.IsNullOrEmpty(timeZoneId))
            {
                if (!string.IsNullOrEmpty(calendar.TzId)
                    && TimeZoneUtil.OlsonMap.ContainsKey(calendar.TzId))
                {
                    timeZoneId =
                        TimeZoneUtil.OlsonMap[calendar.TzId].WindowsName;
                }
                else
                {
                    timeZoneId = GetTimeZone();

                    // If GetTimeZone returns text that is not a known Windows id, the OlsonMap
                    // entry whose WindowsDisplayName equals that text supplies its WindowsName.
                    // With no match, the text is passed on unchanged.
                    if (!TimeZoneUtil.WindowsMap.ContainsKey(timeZoneId))
                    {
                        TimeZoneDetail detail =
                            TimeZoneUtil.OlsonMap.Values.FirstOrDefault(
                                cw =>
                                    cw.WindowsDisplayName
                                        .Equals(timeZoneId));

                        if ((object)detail != null)
                        {
                            timeZoneId = detail.WindowsName;
                        }
                    }
                }
            }

            Log.Debug(
                StringTable.xp(1968677637) + timeZoneId +
                StringTable.xp(1968677754));

            // The definition is fetched from the server once per converter. A null result leaves
            // the item's zones unset.
            Ews.TimeZoneDefinition definition =
                exchangeService.GetTimeZoneDefinition(timeZoneId, 0);

            if ((object)definition != null)
            {
                // Start and end share one definition.
                converter.cce().StartTimeZone = definition;
                converter.cce().EndTimeZone = definition;
            }
        }
        else if (MigrationConfig.MigrationPlatformImport == MigrationPlatformImport.Exchange2007)
        {
            converter.cce().MeetingTimeZone =
                new Ews.TimeZone(
                    MigrationConfig.Exchange2007WsTimeZone);
        }
    }

    /// <summary>
    /// Prefers the mailbox calendar zone read by LoadCalendarTimeZone, but only while the option is
    /// on and a value was found. Otherwise it returns the configured Exchange2010WsTimeZone,
    /// whatever the import platform.
    /// </summary>
    private string GetTimeZone()
    {
        if (MigrationConfig.ExchangeWsUseCalendarTimezone
            && !string.IsNullOrEmpty(calendarTimeZone))
        {
            return calendarTimeZone;
        }

        return MigrationConfig.Exchange2010WsTimeZone;
    }
}
