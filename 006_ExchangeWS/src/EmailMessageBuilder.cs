/*
 * Converts mail items between the Independentsoft Exchange types and InternalMailMessage, in both
 * directions. Going inbound, ToInternalMailMessage and AppointmentToInternalMailMessage build an
 * InternalMailMessage from a fetched Message or Appointment. They copy headers or full MIME, set
 * folder-derived flags, and carry over the selected extended MAPI properties. Going outbound,
 * ToExchangeMessage builds a library Message and ToExchangeWsMailMessage builds a web-service
 * MailMessage. Both use the RFC 822 bytes, flags, categories and stored extended properties, and
 * both add a Message-ID property derived from the message Id. The static converters share only the
 * logger. The instance just holds one Message through GetMessage and SetMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using MailMessage = mireza.Migration.ExchangeWS.MailMessage;
using MailMessageFlag = mireza.Migration.ExchangeWS.MailMessageFlag;
using MailMessageFlagStatus = mireza.Migration.ExchangeWS.MailMessageFlagStatus;
using Importance = Independentsoft.Exchange.Importance;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using ItemAttachment = mireza.Migration.Core.ItemAttachment;

internal sealed class EmailMessageBuilder : AttachmentImportMessage

    {
    /// <summary>
    /// Logs under a fixed logger name rather than the class name, so the output of this type is
    /// grouped with that named logger's.
    /// </summary>
    private static readonly NLog.Logger logger = LogManager.GetLogger("ErsatzExchangeAdapterv2");

    /// <summary>
    /// The Exchange message attached to this builder instance. It stays null until SetMessage is
    /// called.
    /// </summary>
    private Independentsoft.Exchange.Message item;

    public EmailMessageBuilder(string messageId, int collectionCount)
        : base(messageId, collectionCount)
        {

        }

    public Independentsoft.Exchange.Message GetMessage()
        {
        return item;
        }

    public void SetMessage(Independentsoft.Exchange.Message message)
        {
        item = message;
        }

    /// <summary>
    /// Builds the message in two modes. With MessageHeadersOnly, only addressing, subject, date and
    /// In-Reply-To are copied. Otherwise the full MIME is loaded and categories and the attachment
    /// policy are applied. In both modes the folder flags and read state are set.
    /// </summary>
    public static InternalMailMessage ToInternalMailMessage(Configuration configuration,
        Independentsoft.Exchange.Message item,
        FolderInfo iFolder,
        CategoryManager correlator,
        string messageId, string userId )
        {

        var message = new InternalMailMessage(configuration, userId)
                          {
                              Id = messageId,
                              MessageId = messageId,
                              UserId = userId
                          };

        // Must run before RehidrateFromArchive2Anywhere. That call passes
        // message.ExtendedMapiProperties to the stub lookup, and that list is filled only here.
        ParseCustomProps(configuration, item, userId, message);

        if (configuration.MessageHeadersOnly)
            {
            // Common metadata
            message.MessageId = item.InternetMessageId;
            message.AddHeaderField(InternalMailMessage.HEADER_IN_REPLY_TO, item.InReplyTo);

            if (item.From != null)
                {
                message.FromAddress = item.From.EmailAddress;
                message.FromName = item.From.Name;
                }
            message.Subject = item.Subject;
            message.EmailDate = item.ReceivedTime;



            foreach (var mailAddress in item.ToRecipients)
                message.AddTo(mailAddress.Name, mailAddress.EmailAddress);
            foreach (var mailAddress in item.CcRecipients)
                message.AddCC(mailAddress.Name, mailAddress.EmailAddress);
            foreach (var mailAddress in item.BccRecipients)
                message.AddBcc(mailAddress.Name, mailAddress.EmailAddress);
            }
        else
            {

            // A successful stub rehydration supplies the MIME. Only when it is skipped or fails is
            // the item's own MimeContent used.
            if (!RehidrateFromArchive2Anywhere(configuration, userId, message, item.ItemClass))
                {
                message.SetFromMimeText(item.MimeContent.Text);
                }


            // For S/MIME items the raw MIME text is also stored as UTF-8 bytes, and the sent time
            // and item class are kept as well. ToExchangeMessage then restores the same ItemClass
            // on import.
            if (configuration.ExchangeWsMigrateSmimeUnmodified &&
             "IPM.Note.SMIME".Equals(item.ItemClass, StringComparison.OrdinalIgnoreCase))
                {
                //we want to migrate unmodified content
                message.Rfc822Message = Encoding.UTF8.GetBytes(item.MimeContent.Text);
                message.InternalDate = item.SentTime;
                message.ExchangeMessageClass = item.ItemClass;
                }
            }


        message.IsRead = item.IsRead;
        // Each flag depends on the folder type alone, not on the item. For example, a message in
        // UnwantedEmail gets IsTrash set, and every other folder flag stays false.
        message.IsDraft = iFolder.GetFolderType() == BasicFolderType.Drafts;
        message.IsSent = iFolder.GetFolderType() == BasicFolderType.Sent;
        message.IsTrash = iFolder.GetFolderType() == BasicFolderType.Trash || iFolder.GetFolderType() == BasicFolderType.UnwantedEmail;
        // Recoverable-items folders are marked only when the configured destination is Auto. Under
        // any other setting these messages are handled as ordinary folder content.
        message.IsRecoverableItem = configuration.ExchangeWsRecoverableItemsDestination == RecoverableItemsDestination.Auto && iFolder.GetFolderType() == BasicFolderType.Recoverableitems;
        message.IsInbox = iFolder.GetFolderType() == BasicFolderType.Inbox || iFolder.GetFolderType() == BasicFolderType.TopInbox;


        // High importance is treated as "flagged". Both outbound converters map IsFlagged back to
        // High, so this round-trips.
        message.IsFlagged = item.Importance == Importance.High;


        message.FolderName = iFolder.GetFolderName();

        if (!configuration.MessageHeadersOnly)
            {
            // Every category becomes a label. Only categories found in the correlator's cache also
            // get a ColoredCategory with the cached color index. With a null correlator or cache,
            // categories stay plain labels.
            foreach (var label in item.Categories)
                {
                message.AddLabel(label);
                if (correlator != null && correlator.GetCategoryCache() != null && correlator.GetCategoryCache().ContainsKey(label))
                    message.Categories.Add(new ColoredCategory()
                        {
                        Name = label,
                        ColorIndex = (int)correlator.GetCategoryCache()[label].Color
                        });
                }


            // When attachments are not migrated they are removed. The configured label marks the
            // message as altered, but only if labelling is enabled and the label is non-empty.
            if (!configuration.MigrateAttachments)
                {
                if (configuration.LabelModifiedMessages && !string.IsNullOrEmpty(configuration.ModifiedMessagesLabel))
                    message.AddLabel(configuration.ModifiedMessagesLabel);
                message.DropAttachments();
                }
        }

        return message;
        }

    /// <summary>
    /// Turns a calendar appointment into a mail-style message. The body is the appointment's MIME
    /// text, the date is its start time, and the sender is the organizer. Required and optional
    /// attendees all become To recipients.
    /// </summary>
    public static InternalMailMessage AppointmentToInternalMailMessage(Configuration configuration,
Independentsoft.Exchange.Appointment item,
FolderInfo iFolder, ExchangeService service, string messageId, string userId)
    {

        var message = new InternalMailMessage(configuration, userId)
        {
            Id = messageId,
            MessageId = messageId,
            UserId = userId
        };

        message.Body = item.MimeContent.Text;

        // InternalDate takes the creation time while EmailDate takes the start time. Both are set
        // because the message carries the two dates separately.
        message.InternalDate = item.CreatedTime;
        message.ExchangeMessageClass = item.ItemClass;

        message.FolderName = iFolder.GetFolderName();
        message.Subject = item.Subject;
        message.EmailDate = item.StartTime;

        // Set unconditionally for every appointment. This does not depend on the folder type or
        // the RecoverableItemsDestination setting.
        message.IsRecoverableItem = true;

        if (item.Organizer != null && item.Organizer.EmailAddress != null)
        {
            message.FromAddress = item.Organizer.EmailAddress.ToLowerInvariant();
            message.FromName = string.IsNullOrEmpty(item.Organizer.Name) ? message.FromAddress : item.Organizer.Name;
        }
        else
        {
            // Without an organizer address, both sender fields are empty strings rather than null.
            message.FromName = string.Empty;
            message.FromAddress = string.Empty;
        }

        // Null attendees, and attendees without a mailbox address, are skipped. A null name falls
        // back to the lowercased address.
        foreach (var attendee in item.RequiredAttendees)
        {
            if (attendee != null)
            {
                if (attendee.Mailbox != null && attendee.Mailbox.EmailAddress != null)
                { 
                    message.AddTo(attendee.Mailbox.Name ?? attendee.Mailbox.EmailAddress.ToLowerInvariant(), attendee.Mailbox.EmailAddress.ToLowerInvariant());
                }
             }
        }
        // Optional attendees are added to To as well, so the result does not separate them from
        // required attendees.
        foreach (var attendee in item.OptionalAttendees)
        {
            if (attendee != null)
            {
                if (attendee.Mailbox != null && attendee.Mailbox.EmailAddress != null)
                    message.AddTo(attendee.Mailbox.Name ?? attendee.Mailbox.EmailAddress.ToLowerInvariant(), attendee.Mailbox.EmailAddress.ToLowerInvariant());
            }

        }

        if (configuration.MigrateAttachments == true)
        {
            // Appointment attachments are fetched through the service and added as data
            // attachments by file name and content. Nothing is fetched when attachments are not
            // migrated.
            var attachments = AttachmentImportMessage.GetItemAttachments(configuration, item, service, null, userId);
            foreach (ItemAttachment attachment in attachments)
            {
                message.AddDataAttachment(attachment.FileName, attachment.Content);
            }
        }
        return message;
    }


    /// <summary>
    /// Returns true only when a stub was fetched and SetFromMimeBytes accepted it. Returns false
    /// when the URI or API key is empty, when no stub comes back, or when parsing fails, and the
    /// caller then uses the item's MIME text.
    /// </summary>
    private static bool RehidrateFromArchive2Anywhere(Configuration configuration, string userId, InternalMailMessage message, string messageClass)
        {
        if (!string.IsNullOrEmpty(configuration.ExchangeWsArchive2AnywhereUri) &&
            !string.IsNullOrEmpty(configuration.ExchangeWsArchive2AnywhereApiKey))
            {
             
            // The stub lookup gets the extended MAPI properties already copied onto the message,
            // plus the configured timeout, retry and type.
            var stub = ItemExporterBase.RehyrateA2AStub(userId,
                configuration.ExchangeWsArchive2AnywhereUri,
                configuration.ExchangeWsArchive2AnywhereApiKey,
                configuration.ExchangeWsArchive2AnywhereTimeout,
                configuration.ExchangeWsArchive2AnywhereRetry,
                message.ExtendedMapiProperties,
                messageClass,
                configuration.ExchangeWsArchive2AnywhereType);

            if (stub != null)
                return message.SetFromMimeBytes(stub);

            }


        return false;
        }



    /// <summary>
    /// Copies an item's extended properties onto the message. A property is copied only when the
    /// configuration lists the same set GUID (case-insensitive), name (case-sensitive) and type
    /// string, and the message does not already hold that GUID and name. Any exception is logged as
    /// a warning and stops the loop, and properties added up to that point are kept.
    /// </summary>
    private static void ParseCustomProps(Configuration configuration, Independentsoft.Exchange.Message item, string userId, 
       InternalMailMessage message)
        {



        try
            {


            if (item.ExtendedProperties != null && item.ExtendedProperties.Count > 0)
                {

                foreach (var ext in item.ExtendedProperties)
                    {
                    //clone if selected and not preexistent
                    var propertyName = ext.PropertyPath as CustomPropertyName;
                    // A property path is either a custom name with an explicit set GUID or a
                    // standard named set. It is tested as the second only when it is not the
                    // first, so at most one branch runs per property.
                    var propertyNameMapped = propertyName == null ? ext.PropertyPath as PropertyName : null;


                    if (propertyName != null)
                        {
                        // The duplicate check compares GUID and name but not type. If two item
                        // properties share GUID and name, the first one is kept and the rest are
                        // skipped.
                        if (configuration.ExtendedMapiProperties.Exists(r => ((r.Guid.Equals(propertyName.Set, StringComparison.OrdinalIgnoreCase))
                                                                           && (r.Name.Equals(propertyName.Name))
                                                                           && (r.Type.Equals(propertyName.Type.ToString()))))
                            && !message.ExtendedMapiProperties.Exists(r => r.PropertyName.Guid.Equals(propertyName.Set, StringComparison.OrdinalIgnoreCase) &&
                                r.PropertyName.Name.Equals(propertyName.Name)))
                            {
                            logger.Debug("Adding property: " + propertyName.Name);

                            message.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                PropertyName = new ExtendedMapiPropertyName()
                                    {
                                    Guid = propertyName.Set,
                                    Name = propertyName.Name,
                                    Type = propertyName.Type.ToString()
                                    },
                                Value = ext.Value
                                });


                            }
                        }

                    if (propertyNameMapped != null)
                        {
                        // Maps the standard set enum to its GUID string so the property can be
                        // matched against configuration and stored like a custom one. Sets not
                        // listed below keep this initial value, which is the same as the Internet
                        // case.
                        var propertySetGuid = "00020386-0000-0000-C000-000000000046";
                        switch (propertyNameMapped.Set)
                            {
                            case StandardPropertySet.Address:
                                propertySetGuid = "00062004-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Appointment:
                                propertySetGuid = "00062002-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Common:
                                propertySetGuid = "00062008-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Internet:
                                propertySetGuid = "00020386-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Mapi:
                                propertySetGuid = "00020328-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.PublicStrings:
                                propertySetGuid = "00020329-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Task:
                                propertySetGuid = "00062003-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.UnifiedMessaging:
                                propertySetGuid = "4442008C-0000-0000-C000-000000000046";
                                break;
                            case StandardPropertySet.Meeting:
                                propertySetGuid = "6ED8DA90-450B-101B-98DA-00AA003F1305";
                                break;
                            }

                        // Uses the same match and duplicate rules as the custom-name branch, with
                        // the GUID taken from the switch above.
                        if (configuration.ExtendedMapiProperties.Exists(r => ((r.Guid.Equals(propertySetGuid, StringComparison.OrdinalIgnoreCase))
                                                                           && (r.Name.Equals(propertyNameMapped.Name))
                                                                           && (r.Type.Equals(propertyNameMapped.Type.ToString()))))
                            && !message.ExtendedMapiProperties.Exists(r => r.PropertyName.Guid.Equals(propertySetGuid, StringComparison.OrdinalIgnoreCase) &&
                                r.PropertyName.Name.Equals(propertyNameMapped.Name)))
                            {
                            logger.Debug("Adding property: " + propertyNameMapped.Name);

                            message.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                PropertyName = new ExtendedMapiPropertyName()
                                    {
                                    Guid = propertySetGuid,
                                    Name = propertyNameMapped.Name,
                                    Type = propertyNameMapped.Type.ToString()
                                    },
                                Value = ext.Value
                                });


                            }
                        }

                    }
                }
            }
        catch (Exception ex)
            {
            logger.Warn(ex, "An exception while parsing custom props. " + ex.Message);

            }

        }



    /// <summary>
    /// Builds an Independentsoft Message for import from the stored RFC 822 bytes, encoded as
    /// Base64 MIME content. Item class, importance, categories, message flags, completed task flag,
    /// extended properties and the Message-ID property are added on top.
    /// </summary>
    public static Independentsoft.Exchange.Message ToExchangeMessage(Configuration configuration,
        UserConfiguration userConfig,
        InternalMailMessage message
        )
        {

        var targetMessage = new Independentsoft.Exchange.Message(new MimeContent() {Text = Convert.ToBase64String(message.Rfc822Message)});

        // Falls back to a plain note class when no class was captured. An S/MIME class set on
        // export is kept here.
        targetMessage.ItemClass = !string.IsNullOrEmpty(message.ExchangeMessageClass) ? message.ExchangeMessageClass : "IPM.Note";
        targetMessage.Importance = message.IsFlagged ? Importance.High : Importance.Normal;


        // Categories are written only for import platforms newer than Exchange 2007. On older
        // targets labels are not sent.
        if (ParseExchnageVersion(configuration))
            {


            // Labels are filtered through GetValidExchangeCategories first. The configured
            // replacement labels are then appended.
            targetMessage.Categories.AddAll(
                new List<string>(StringUtil.GetValidExchangeCategories(message.Labels.ToArray()))
                );

            targetMessage.Categories.AddAll(
                MessageLabelHelper.GetReplacedMessageLabels(configuration, userConfig)
                );


            }

        // The flag list always starts with Normal. Read and Unsent are appended when the message
        // is read or a draft.
        var flags = new List<MessageFlag>()
            {
                MessageFlag.Normal
            };


        if (message.IsRead)
            flags.Add(MessageFlag.Read);


        if (message.IsDraft)
            flags.Add(MessageFlag.Unsent);

        targetMessage.MessageFlags.AddAll(flags);

        // Flag status and completion time are copied only for tasks already marked Complete. Other
        // states leave the target's defaults.
        if (message.IsTask)
            {
            if (message.FlagStatus.Equals(FlagStatus.Complete))
                {
                targetMessage.FlagStatus = message.FlagStatus;
                targetMessage.FlagCompleteTime = message.FlagCompleteTime;

                }
            }



        if (message.ExtendedMapiProperties != null && message.ExtendedMapiProperties.Count > 0)
            {
            foreach (var emp in message.ExtendedMapiProperties)
                {
                // Every stored property is written back as a custom name with its GUID, including
                // ones read from a standard set. The type string is parsed back into
                // MapiPropertyType, and the value is written as its string form.
                targetMessage.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName()
                    {
                    Name = emp.PropertyName.Name,
                    Set = emp.PropertyName.Guid,
                     Type = Enum<MapiPropertyType>.Parse(emp.PropertyName.Type)
                    })
                    {
                    Value = emp.Value.ToString()
                    });
                }
            }

        // The Message-ID named property gets the tag or MD5 form of the message Id, derived by
        // GetTagOrMd5.
        targetMessage.ExtendedProperties.Add(new ExtendedProperty(
            new PropertyName("Message-ID"),
            message.Id.GetTagOrMd5()
            ));

        return targetMessage;
        }

    /// <summary>
    /// True when the import platform is newer than Exchange 2007. Both outbound converters use it
    /// to decide whether categories are written.
    /// </summary>
    private static bool ParseExchnageVersion(Configuration configuration)
        {
        return  PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(configuration.MigrationPlatformImport);
        }



    /// <summary>
    /// Builds the web-service MailMessage for upload into targetFolderId. It carries the raw RFC
    /// 822 bytes, server version, folder id and change key, size and impersonation settings,
    /// together with flags, categories and extended properties.
    /// </summary>
    public static MailMessage ToExchangeWsMailMessage(Service targetService, Configuration configuration,
        Independentsoft.Exchange.FolderId targetFolderId, UserConfiguration userConfig, InternalMailMessage message)
        {


        // Impersonation is used only when the configuration asks for it and the target is neither
        // a shared mailbox nor an archive. Otherwise SmtpAddress stays empty.
        var impersonate = configuration.ExchangeWsCredentialMethod == ExchangeCredentialMethod.Impersonation
                                && ((userConfig.ObjectType != UserType.SharedMailbox))
                                && ((userConfig.ObjectType != UserType.Archive));



        var targetMessage = new MailMessage(message.Id, message.Rfc822Message)
        {
            Importance = message.IsFlagged ? Importance.High : Importance.Normal,
            ItemClass = "IPM.Note",
            ServerVersion = targetService.RequestServerVersion,
            SmtpAddress = impersonate ? targetService.ExchangeImpersonation.PrimarySmtpAddress : string.Empty,
            FolderId = targetFolderId.Id,
            ChangeKey = targetFolderId.ChangeKey,
            MessageSize = message.MessageSize,
            UseImpersonation = impersonate
        };

        if (ParseExchnageVersion(configuration))
            {

            var categoriesList = new List<string>(
                StringUtil.GetValidExchangeCategories(message.Labels.ToArray()));

            categoriesList.AddRange(
                MessageLabelHelper.GetReplacedMessageLabels(configuration, userConfig)
                );

            // The Categories property is assigned only when at least one category exists. An empty
            // list leaves the property at its default.
            if (categoriesList.Count > 0)
            {
                targetMessage.Categories = categoriesList;
            }
        }

        // Flags are combined bitwise starting from Resend. For example, a read draft gets Resend |
        // Read | Unsent.
        MailMessageFlag flags = MailMessageFlag.Resend;

        if (message.IsRead)
            flags |= MailMessageFlag.Read;

        if (message.IsDraft)
            flags |= MailMessageFlag.Unsent;


        targetMessage.Flags = flags;

        // As in ToExchangeMessage, only completed tasks carry a flag status and completion time.
        if (message.IsTask)
            {
            if (message.FlagStatus.Equals(FlagStatus.Complete))
                {
                targetMessage.FlagStatus = MailMessageFlagStatus.Complete;
                targetMessage.FlagCompleteTime = message.FlagCompleteTime;
                }
             }


        if (message.ExtendedMapiProperties != null && message.ExtendedMapiProperties.Count > 0)
            {
            foreach (var emp in message.ExtendedMapiProperties)

                {
                // Extended properties are rebuilt the same way as in ToExchangeMessage, as custom
                // names with parsed types and string values.
                targetMessage.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName()
                    {
                    Name = emp.PropertyName.Name,
                    Set = emp.PropertyName.Guid,
                    Type =  Enum<MapiPropertyType>.Parse(emp.PropertyName.Type)
                    })
                    {
                    Value = emp.Value.ToString()
                    });
                }
            }


        // Adds the same Message-ID property as ToExchangeMessage, so messages can be matched by
        // the tag or MD5 form of Id on either path.
        targetMessage.ExtendedProperties.Add(new ExtendedProperty(
            new PropertyName("Message-ID"),
            message.Id.GetTagOrMd5()
            ));

        return targetMessage;
        }

}
