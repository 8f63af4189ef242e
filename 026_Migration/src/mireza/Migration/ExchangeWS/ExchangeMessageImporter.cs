/*
 * Converts between the Exchange library's item types and the internal mail message used by the
 * migration, in both directions. On the export side, ConvertToInternalMessage fills an internal
 * message from an Exchange Message in one of three ways: a header-only copy, a rehydrated stub or
 * the item's raw MIME. It then adds folder-based flags, labels from categories and the configured
 * extended MAPI properties. CreateFromAppointment does the same job for calendar items. On the
 * import side, ConvertToExchangeMessage and BuildMailMessage map an internal message back into
 * library objects, with the same category, flag and extended property rules. Only the small
 * instance part keeps state: the Exchange Message held through GetMessage and SetMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using Independentsoft.Exchange;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.ExchangeWS.ServiceResolver;
using Importance = Independentsoft.Exchange.Importance;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Each instance carries an Exchange Message next to the Id and Index handed to the base class.
    /// Every conversion method is static and shares no state with the instance.
    /// </summary>
    internal sealed class ExchangeMessageImporter : AttachmentImportMessage
    {
        /// <summary>
        /// This field is null until SetMessage is called, and it is read only through GetMessage.
        /// </summary>
        private Message ExchangeMessage;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MailMessage");

        public ExchangeMessageImporter(string Id, int Index) : base(Id, Index)
        {
            
        }

        public Message GetMessage()
        {
            return ExchangeMessage;
        }

        public void SetMessage(Message Value)
        {
            ExchangeMessage = Value;
        }

        /// <summary>
        /// Builds the message in a fixed order: identity fields, then extended MAPI properties,
        /// then content, then folder flags and labels. MessageId starts as Id and is replaced by
        /// InternetMessageId in the header-only branch and the plain MIME branch. This method does
        /// not overwrite it when stub rehydration succeeds.
        /// </summary>
        public static IInternalMailMessage ConvertToInternalMessage(Configuration Config, Message Item, ExchangeFolder Folder, CategoryManager CategoryManager, string Id, string UserId, bool dontDisposeStreams)
        {
            IInternalMailMessage Message = Core.MailMessageFactory.Create(Config, UserId);

            Message.Id = Id;
            Message.MessageId = Id;
            Message.UserId = UserId;

            // The JSON folders use the old 'RootFolderPath/FolderPath' combination format for source folder id so we need to set this here so the folder matching logic finds the JSON mapping file
            if ((Config.MigrationMarkup == Core.MigrationMarkup.Json) && (!string.IsNullOrEmpty(Folder.Name)))
            {
                // This is set only in JSON markup and only for a folder with a name. Otherwise
                // FolderId stays as the factory created it.
                Message.FolderId = Folder.Name;
            }

            //Handle extended properties
            TransferExtendedMapiProps(Config, Item, UserId, Message);

            // The message is Archive2Anywhere stub,
            if (Config.MessageHeadersOnly)
            {
                // Header-only mode copies just the envelope: id, In-Reply-To, sender, subject,
                // received time and all three recipient lists. No MIME body is loaded, and the
                // sender is skipped when From is null.
                Message.MessageId = Item.InternetMessageId;
                Message.AddHeaderField("In-Reply-To", Item.InReplyTo);
                if (Item.From != null)
                {
                    Message.FromAddress = Item.From.EmailAddress;
                    Message.FromName = Item.From.Name;
                }
                Message.Subject = Item.Subject;
                Message.EmailDate = Item.ReceivedTime;

                foreach(var ToRecip in Item.ToRecipients)
                {
                    Message.AddTo(ToRecip.Name, ToRecip.EmailAddress);
                }
                foreach(var CcRecip in Item.CcRecipients)
                {
                    Message.AddCC(CcRecip.Name, CcRecip.EmailAddress);
                }
                foreach(var BccRecip in Item.BccRecipients)
                {
                    Message.AddBcc(BccRecip.Name, BccRecip.EmailAddress);
                }
            }
            else if(!RehydrateArchive2Anywhere(Config, UserId, Message, Item.ItemClass))
            {
                //The message was not a stub so we assume it's a normal Message and can take it as is
                Message.MessageId = Item.InternetMessageId;

                // The raw MIME bytes are kept unparsed, together with the sent time and item
                // class, in two cases. The first is an IpmNote item when S/MIME pass-through is
                // configured. The second is whenever the caller asks that streams not be disposed.
                // In every other case SetFromMimeBytes parses the bytes.
                if(Config.ExchangeWsMigrateSmimeUnmodified && ExchangeMessageTypes.IpmNote.Equals(Item.ItemClass, StringComparison.OrdinalIgnoreCase))
                {
                    Message.Rfc822Message = Item.MimeContent.Bytes;
                    Message.InternalDate = Item.SentTime;
                    Message.ExchangeMessageClass = Item.ItemClass;
                }
                else if(dontDisposeStreams)
                {
                    Message.Rfc822Message = Item.MimeContent.Bytes;
                    Message.InternalDate = Item.SentTime;
                    Message.ExchangeMessageClass = Item.ItemClass;
                }
                else
                {
                    Message.SetFromMimeBytes(Item.MimeContent.Bytes);
                }
            }

            // The flags come from the source folder type. For example, an item in JunkEmail gets
            // IsTrash true and IsInbox false. IsRecoverableItem needs both the RecoveryPoints
            // folder and the Mailbox destination setting.
            Message.IsRead = Item.IsRead;
            Message.IsDraft = Folder.FolderType == BasicFolderType.Drafts;
            Message.IsSent = Folder.FolderType == BasicFolderType.SentItems;
            Message.IsTrash = Folder.FolderType == BasicFolderType.DeletedItems || Folder.FolderType == BasicFolderType.JunkEmail;
            Message.IsRecoverableItem = Config.ExchangeWsRecoverableItemsDestination == RecoverableItemsDestination.Mailbox && Folder.FolderType == BasicFolderType.RecoveryPoints;
            Message.IsInbox = Folder.FolderType == BasicFolderType.ParentInbox || Folder.FolderType == BasicFolderType.Inbox;
            // Only High importance counts as flagged; Normal and Low both leave IsFlagged false.
            Message.IsFlagged = Item.Importance == Importance.High;
            Message.FolderName = Folder.Name;

            // no export of categories needed if no mail is exported in other mode
            // Transfer categories as labels to preserve information location
            if (!Config.MessageHeadersOnly)
            {
                // Every category becomes a label. A category also found in the manager's map
                // additionally gets a ColoredCategory with the mapped colour cast to int. A null
                // manager or a null map skips only the colour step.
                foreach(string CategoryName in Item.Categories)
                {
                    Message.AddLabel(CategoryName);

                    //Check if we have a Category mapping for this message and enrich it for further processing
                    if((CategoryManager != null) && (CategoryManager.GetCategories() != null) && CategoryManager.GetCategories().ContainsKey(CategoryName))
                    {
                        Message.Categories.Add(new ColoredCategory { Name = CategoryName, ColorIndex = (int)CategoryManager.GetCategories()[CategoryName].Color });
                    }
                }

                if (!Config.MigrateAttachments)
                {
                    // Label messages without their attachments. Simply omit attachments when creating the message object.
                    if (Config.LabelModifiedMessages && !string.IsNullOrEmpty(Config.ModifiedMessagesLabel))
                    {
                        Message.AddLabel(Config.ModifiedMessagesLabel);
                    }
                    // Attachments are dropped after the optional label is added, so that label
                    // marks exactly the messages that lost their attachments.
                    Message.DropAttachments();
                }
            }

            return Message;
        }

        /// <summary>
        /// Turns a calendar item into an internal message. The body is the item's MIME content
        /// decoded as text, the date is the start time and the sender is the organizer. Required
        /// and optional attendees both become To recipients. IsRecoverableItem is always true for
        /// these messages.
        /// </summary>
        public static IInternalMailMessage CreateFromAppointment(Configuration Config, Appointment Item, ExchangeFolder Folder, ExchangeService Service, string Id, string UserId)
        {
            IInternalMailMessage Message = Core.MailMessageFactory.Create(Config, UserId);

            Message.Id = Id;
            Message.MessageId = Id;
            Message.UserId = UserId;
            
            // GetEncoding throws for an unknown character set name, and nothing here catches it,
            // so the exception reaches the caller.
            var encoding = System.Text.Encoding.GetEncoding(Item.MimeContent.CharacterSet);
            Message.Body = encoding.GetString(Item.MimeContent.Bytes);
            Message.InternalDate = Item.CreatedTime;
            Message.ExchangeMessageClass = Item.ItemClass;

            Message.FolderName = Folder.Name;

            Message.Subject = Item.Subject;
            Message.EmailDate = Item.StartTime;
            Message.IsRecoverableItem = true;

            if (Item.Organizer?.EmailAddress != null)
            {
                // Addresses are lower-cased. An organizer with an empty name falls back to the
                // lower-cased address. A missing organizer or address leaves both fields as empty
                // strings rather than null.
                Message.FromAddress = Item.Organizer.EmailAddress.ToLowerInvariant();
                Message.FromName = string.IsNullOrEmpty(Item.Organizer.Name) ? Message.FromAddress : Item.Organizer.Name;
            }
            else
            {
                Message.FromName = string.Empty;
                Message.FromAddress = string.Empty;
            }

            foreach(var To in Item.RequiredAttendees)
            {
                // Null attendees and attendees without an address are skipped. A null display name
                // falls back to the lower-cased address, but an empty name is kept as is.
                if(To == null) continue;

                if(To.Mailbox?.EmailAddress != null)
                {
                    Message.AddTo(To.Mailbox.Name ?? To.Mailbox.EmailAddress.ToLowerInvariant(), To.Mailbox.EmailAddress.ToLowerInvariant());
                }
            }

            foreach(var To in Item.OptionalAttendees)
            {
                if(To == null) continue;

                if(To.Mailbox?.EmailAddress != null)
                {
                    Message.AddTo(To.Mailbox.Name ?? To.Mailbox.EmailAddress.ToLowerInvariant(), To.Mailbox.EmailAddress.ToLowerInvariant());
                }
            }

            // no export of attachments if no mail is exported
            if(Config.MigrateAttachments)
            {
                // Add ICS File as attachment
                foreach (Core.ItemAttachment Attach in AttachmentImportMessage.GetAttachments(Config, Item, Service, null, UserId))
                {
                    // This runs only when MigrateAttachments is set, and each attachment returned
                    // by GetAttachments is added by its file name and content.
                    Message.AddDataAttachment(Attach.FileName, Attach.Content);
                }
            }

            return Message;
        }

        /// <summary>
        /// Returns true only when three things hold: both the URI and the API key are configured,
        /// the rehydration call returns bytes, and SetFromMimeBytes accepts them. In every other
        /// case the caller falls back to the item's own MIME content. The item class and the
        /// extended MAPI properties already collected are handed to the rehydration call.
        /// </summary>
        private static bool RehydrateArchive2Anywhere(Configuration Config, string UserId, IInternalMailMessage Message, string ItemClass)
        {
            if(!string.IsNullOrEmpty(Config.ExchangeWsArchive2AnywhereUri) && !string.IsNullOrEmpty(Config.ExchangeWsArchive2AnywhereApiKey))
            {
                var MessageBytes = StubRehydrationShared.RehyrateA2AStub(UserId, Config.ExchangeWsArchive2AnywhereUri
                    , Config.ExchangeWsArchive2AnywhereApiKey, Config.ExchangeWsArchive2AnywhereTimeout
                    , Config.ExchangeWsArchive2AnywhereRetry, Message.ExtendedMapiProperties, ItemClass, Config.ExchangeWsArchive2AnywhereType);

                if(MessageBytes != null)
                {
                    // A false result here also sends the caller down the normal MIME path, which
                    // sets the content again from the item's own bytes.
                    return Message.SetFromMimeBytes(MessageBytes);
                }
            }

            return false;
        }

        /// <summary>
        /// Copies an item's extended properties onto the internal message, but only those listed in
        /// Config.ExtendedMapiProperties and not already on the message, so for duplicates the
        /// first value wins. The property set is matched case-insensitively, while name and type
        /// must match exactly. Any exception ends the whole loop with a warning: later properties
        /// are not copied, but the message conversion goes on.
        /// </summary>
        private static void TransferExtendedMapiProps(Configuration Config, Message Item, string UserId, IInternalMailMessage Message)
        {
            try
            {
                //Check if we have any extended properties at all
                if((Item.ExtendedProperties != null) && (Item.ExtendedProperties.Count > 0))
                {
                    foreach(var Prop in Item.ExtendedProperties)
                    {
                        // A property path is handled either as a custom named property, whose set
                        // is a string, or as a property in a standard set. Paths of any other type
                        // are ignored.
                        var MyCPName = Prop.PropertyPath as CustomPropertyName;
                        PropertyName MyPName = null;
                        if(MyCPName == null)
                        {
                            MyPName = Prop.PropertyPath as PropertyName;
                        }

                        if(MyCPName != null)
                        {
                            // Two checks must both pass. The property must be configured, meaning
                            // the same set, name and type. It must also not be on the message yet,
                            // which is judged by set and name only, ignoring type.
                            if(Config.ExtendedMapiProperties.Exists(x => x.Guid.Equals(MyCPName.Set, StringComparison.OrdinalIgnoreCase)
                                                                         && x.Name.Equals(MyCPName.Name)
                                                                         && x.Type.Equals(MyCPName.Type.ToString()))
                                && !Message.ExtendedMapiProperties.Exists(x => x.PropertyName.Guid.Equals(MyCPName.Set, StringComparison.OrdinalIgnoreCase)
                                                                         && x.PropertyName.Name.Equals(MyCPName.Name)
                                                                         ))
                            {
                                //We have unknown data for a known tag . Gather the mutilated data for later use
                                Logger.Debug("Named Guid, Got Extended MAPI tag {0}.", MyCPName.Name);
                                Message.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                    PropertyName = new ExtendedMapiPropertyName { Guid = MyCPName.Set, Name = MyCPName.Name, Type = MyCPName.Type.ToString() },
                                    Value = Prop.Value,
                                });
                            }
                        }
                        if(MyPName != null)
                        {
                            // Standard sets are mapped to symbolic names so they can be compared
                            // with the configured Guid strings, and a set with no case keeps
                            // PS_PUBLIC_STRING. For example, StandardPropertySet.Task with the
                            // name X is looked up as Guid PS_TASK and name X.
                            var NamespaceName = "PS_PUBLIC_STRING";
                            switch(MyPName.Set)
                            {
                                case StandardPropertySet.Common:
                                    NamespaceName = "PS_COMMON";
                                    break;
                                case StandardPropertySet.Mapi:
                                    NamespaceName = "PS_MAPI";
                                    break;
                                case StandardPropertySet.Meeting:
                                    NamespaceName = "PS_MEETING";
                                    break;
                                case StandardPropertySet.Address:
                                    NamespaceName = "PS_ADDRESS";
                                    break;
                                case StandardPropertySet.Appointment:
                                    NamespaceName = "PS_APPOINTMENT";
                                    break;
                                case StandardPropertySet.Note:
                                    NamespaceName = "PS_CALL_LOG";
                                    break;
                                case StandardPropertySet.PublicStrings:
                                    NamespaceName = "PS_PUBLIC_STRING";
                                    break;
                                case StandardPropertySet.Task:
                                    NamespaceName = "PS_TASK";
                                    break;
                                case StandardPropertySet.InternetHeaders:
                                    NamespaceName = "PS_INTERNET_HEADERS";
                                    break;
                            }
                            if(Config.ExtendedMapiProperties.Exists(x => x.Guid.Equals(NamespaceName, StringComparison.OrdinalIgnoreCase)
                                                                         && x.Name.Equals(MyPName.Name)
                                                                         && x.Type.Equals(MyPName.Type.ToString()))
                               && !Message.ExtendedMapiProperties.Exists(x => x.PropertyName.Guid.Equals(NamespaceName, StringComparison.OrdinalIgnoreCase)
                                                                         && x.PropertyName.Name.Equals(MyPName.Name)))
                            {
                                //We have unknwon data for a known tag . Gather the mutilated data for later use
                                Logger.Debug("Named Guid, Got Extended MAPI tag {0}.", MyPName.Name);
                                Message.ExtendedMapiProperties.Add(new ExtendedMapiProperty()
                                {
                                    PropertyName = new ExtendedMapiPropertyName { Guid = NamespaceName, Name = MyPName.Name, Type = MyPName.Type.ToString() },
                                    Value = Prop.Value,
                                });
                            }
                        }
                    }
                }
            }
            catch(Exception Exc)
            {
                Logger.Warn(Exc, "Warning, failed to evaluate potential Extended MAPI tag for mutilation because {0}", Exc.Message);
            }
        }

        /// <summary>
        /// Builds a library Message from the internal message's raw RFC 822 bytes, with the item
        /// class defaulting to IpmNote when none was recorded. NonUpload is always set, and Read
        /// and Draft are added when they apply. Completed tasks get their flag status and
        /// completion time, while tasks in any other state get no flag status.
        /// </summary>
        public static Message ConvertToExchangeMessage(Configuration Config, Core.UserConfiguration User, IInternalMailMessage Message)
        {
            var ExchangeMessage = new Independentsoft.Exchange.Message(new MimeContent { Bytes = Message.Rfc822Message })
            {
                ItemClass = string.IsNullOrEmpty(Message.ExchangeMessageClass) ? ExchangeMessageTypes.IpmNote : Message.ExchangeMessageClass,
                Importance = Message.IsFlagged ? Importance.High : Importance.Normal
            };
            
            if (IsExchangeWSImportVersionNewerThan2007(Config))
            {
                // Creation of categories needs more recent Exchange version
                var Categories = new List<string>(StringUtil.GetValidExchangeCategories(Message.Labels.ToArray()));
                Categories.AddRange(MessageLabelHelper.GetReplacedMessageLabels(Config, User));
                ExchangeMessage.Categories.AddAll(Categories);
            }
            
            var Flags = new List<MessageFlag>
            {
                MessageFlag.NonUpload
            };

            if (Message.IsRead) Flags.Add(MessageFlag.Read);
            if (Message.IsDraft) Flags.Add(MessageFlag.Draft);
            ExchangeMessage.MessageFlags.AddAll(Flags);
            
            if (Message.IsTask)
            {
                //message property flags approach to create actual tasks
                if (Message.MailFlagStatus.Equals(Core.MailFlagStatus.Complete))
                {
                    // This is reached only for Complete, and ConvertEnum maps the internal status
                    // to the library's FlagStatus.
                    ExchangeMessage.FlagStatus = Message.MailFlagStatus.ConvertEnum<FlagStatus>();
                    ExchangeMessage.FlagCompleteTime = Message.FlagCompleteTime;
                }
            }

            //Write Extended MAPI tags if we have any
            if(Message.ExtendedMapiProperties != null && Message.ExtendedMapiProperties.Count > 0)
            {
                foreach(var ExtProp in Message.ExtendedMapiProperties)
                {
                    // Each stored property is written back as a custom named property. Its type
                    // string, saved with ToString in TransferExtendedMapiProps, is parsed back
                    // into MapiPropertyType, and its value is written as text.
                    ExchangeMessage.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName
                    {
                        Name = ExtProp.PropertyName.Name,
                        Set = ExtProp.PropertyName.Guid,
                        Type = Common.Enum<MapiPropertyType>.Parse(ExtProp.PropertyName.Type)
                    }, ExtProp.Value.ToString()));
                }
            }
            // PR_GW_MAPI_PROPS is always added, even when there are no other extended properties.
            // It carries the tag or MD5 that StringUtil derives from the message's metadata id.
            ExchangeMessage.ExtendedProperties.Add(new ExtendedProperty(new PropertyName("PR_GW_MAPI_PROPS"), StringUtil.GetTagOrMd5(Message.GetMetadataId())));
            return ExchangeMessage;
        }

        private static bool IsExchangeWSImportVersionNewerThan2007(Configuration Config)
        {
            return PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(Config.MigrationPlatformImport);
        }

        #region Exchange import
        #region Get a Request object to the target 

        /// <summary>
        /// Prepares the upload of one message into the target folder. It sets identity, size,
        /// folder id and change key, the service's server version, and the data stream from
        /// MailMessageUtils. Unlike ConvertToExchangeMessage, the item class here is always
        /// IpmNote. Sender and impersonation are set first, and then categories, flags and extended
        /// properties, following the same rules as ConvertToExchangeMessage.
        /// </summary>
        public static MailMessage BuildMailMessage(IAuthenticatedService AuthenticatedService, Configuration Config, FolderId Folder, Core.UserConfiguration Mailbox, IInternalMailMessage Message)
        {
            MailMessage MyMessage = new MailMessage(Message.Id)
            {
                Importance = Message.IsFlagged ? Importance.High : Importance.Normal,
                ItemClass = ExchangeMessageTypes.IpmNote,
                ServerVersion = AuthenticatedService.RequestServerVersion,
                FolderId = Folder.Id,
                ChangeKey = Folder.ChangeKey,
                MessageSize = Message.MessageSize
            };

            MyMessage.DataStream = Core.MailMessageUtils.GetDataStream(Config, Message);

            adjustEmailSender(ref MyMessage, Config, Mailbox, AuthenticatedService.ImpersonationEmail);

            if (IsExchangeWSImportVersionNewerThan2007(Config))
            {
                // Creation of categories needs more recent Exchange version
                var Categories = new List<string>(StringUtil.GetValidExchangeCategories(Message.Labels.ToArray()));
                Categories.AddRange(MessageLabelHelper.GetReplacedMessageLabels(Config, Mailbox));
                // Categories is assigned only when the list is non-empty, so an empty list leaves
                // the message's default value in place.
                if(Categories.Count > 0) MyMessage.Categories = Categories;
            }
            
            // Resend is always set, and Read and Unsent are combined in with bitwise OR. For
            // example, a read draft gets Resend | Read | Unsent.
            var Flags = MailMessageFlag.Resend;
            if (Message.IsRead) Flags |= MailMessageFlag.Read;
            if (Message.IsDraft) Flags |= MailMessageFlag.Unsent;
            MyMessage.Flags = Flags;
            
            if (Message.IsTask)
            {
                //message property flags approach to create actual tasks
                if (Message.MailFlagStatus.Equals(Core.MailFlagStatus.Complete))
                {
                    MyMessage.FlagStatus = MailMessageFlagStatus.Complete;
                    MyMessage.FlagCompleteTime = Message.FlagCompleteTime;
                }
            }

            //Writing Extended MAPI tags if we have any
            if (Message.ExtendedMapiProperties != null && Message.ExtendedMapiProperties.Count > 0)
            {
                foreach (var ExtProp in Message.ExtendedMapiProperties)
                {
                    MyMessage.ExtendedProperties.Add(new ExtendedProperty(new CustomPropertyName
                    {
                        Name = ExtProp.PropertyName.Name,
                        Set = ExtProp.PropertyName.Guid,
                        Type = Common.Enum<MapiPropertyType>.Parse(ExtProp.PropertyName.Type)
                    }, ExtProp.Value.ToString()));
                }
            }

            // This is the same metadata tag that ConvertToExchangeMessage writes.
            MyMessage.ExtendedProperties.Add(new ExtendedProperty(new PropertyName("PR_GW_MAPI_PROPS"), StringUtil.GetTagOrMd5(Message.GetMetadataId())));
            return MyMessage;
        }

        /// <summary>
        /// Decides impersonation from the authentication mode and the mailbox type. Google users
        /// without modern authentication return early and leave the message untouched. Google users
        /// with modern authentication get impersonation forced on with the admin address. Every
        /// other user gets the service's impersonation address, and impersonation is switched on
        /// only for the ImpersonationEwsApplicationRights credential method.
        /// </summary>
        private static void adjustEmailSender(ref MailMessage MyMessage, Configuration Config, Core.UserConfiguration Mailbox, string impersonationEmail)
        {
            // Passing isExport: false builds the configuration for the import side, which supplies
            // UseModernAuthentication and AdminEmail.
            var authConfiguration = new AuthenticatedServiceConfiguration(Config, isExport: false);

            var useModernAuthentication = authConfiguration.UseModernAuthentication;
            var isGoogleUser = Mailbox.ObjectType == Core.UserType.GoogleUser || Mailbox.ObjectType == Core.UserType.GoogleUserOnDisk;

            // GoogleApps to Office  365 doesnt need impersonation, as mails are created in the users box directly 
            if (!useModernAuthentication && isGoogleUser)
            {
                return;
            }

            var adminImpersonation = useModernAuthentication && isGoogleUser;

            var userEmail = adminImpersonation ? authConfiguration.AdminEmail : impersonationEmail;

            Logger.Trace("Using impersonation {0} with address {1}", Mailbox.Name, userEmail);

            // SmtpAddress is set on every path that reaches this point, even when UseImpersonation
            // ends up false.
            MyMessage.UseImpersonation = (Config.ExchangeWsCredentialMethod == ExchangeCredentialMethod.ImpersonationEwsApplicationRights) || adminImpersonation;

            //This is needed to impersonate
            MyMessage.SmtpAddress = userEmail;
        }

        #endregion

        #endregion
    }
}
