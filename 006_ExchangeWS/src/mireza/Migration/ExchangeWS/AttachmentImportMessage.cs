/*
 * Copies the attachments of an Exchange item into an internal migration object. AddAttachments
 * checks the configuration and then drains GetItemAttachments. GetItemAttachments lazily asks the
 * service for the attachments and yields file attachments with their content as they are. Embedded
 * items go through ImportEmbeddedItem, which converts each one to the matching internal type,
 * saves it as a separate item flagged as an attachment, and yields only a reference carrying its
 * id and message type. Failures are logged as warnings and not passed on to the caller.
 */
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using ItemAttachment = mireza.Migration.Core.ItemAttachment;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Basic email message handling
    /// </summary>
    internal class AttachmentImportMessage : ImportMessageBase
    {
        /// <summary>
        /// Base email message import class
        /// </summary>
        /// <param name="id">Item id</param>
        /// <param name="size">Item size</param>
        public AttachmentImportMessage(string id, int size) : base(id, size) { }

        /// <summary>
        /// our logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("GmailClient");

        /// <summary>
        /// Import attachments
        /// </summary>
        /// <param name="conf">Elevated configuration</param>
        /// <param name="exEmail">original email</param>
        /// <param name="service">exchange service</param>
        /// <param name="sourceUser">importuser</param>
        /// <param name="sourceMailSet">Source messageset</param>
        /// <param name="migrationObject">Elevated base destination</param>
        protected static void AddAttachments(Configuration conf, Independentsoft.Exchange.Item exEmail, ExchangeService service, CategoryManager sourceUser, string sourceMailSet, IHasAttachments migrationObject)
        {
            // The try also covers the lazy enumeration below. An exception thrown while fetching
            // or converting attachments stops the loop and is only logged, and any attachments
            // already added to migrationObject stay there.
            try
            {
                // Move attachments
                if (!conf.MigrateAppointmentAttachments(exEmail is Independentsoft.Exchange.Appointment))
                {
                    // Reached when the configuration, told whether exEmail is an appointment,
                    // declines its attachments; migrationObject is left unchanged.
                    logger.Debug("Skipping attachment due to config");
                    return;
                }
                logger.Debug("Start migrating attachments");
                // GetItemAttachments is an iterator, so the service request and each conversion
                // happen one at a time as this loop advances.
                foreach (var attach in GetItemAttachments(conf, exEmail, service, sourceUser, sourceMailSet))
                {
                    migrationObject.Attachments.Add(attach);
                }
            }
            catch(Exception ex)
            {
                logger.Warn(ex, $"Failed attachment import: {ex.Message}");
            }
        }

        /// <summary>
        /// Retrieve attachments
        /// </summary>
        /// <param name="conf">Elevated configuration</param>
        /// <param name="exEmail">original email</param>
        /// <param name="service">exchange service</param>
        /// <param name="sourceUser">importuser</param>
        /// <param name="sourceMailSet">Source messageset</param>
        protected static IEnumerable<ItemAttachment> GetItemAttachments(Configuration conf, Independentsoft.Exchange.Item exEmail, ExchangeService service, CategoryManager sourceUser, string sourceMailSet)
        {
            // Both the flag and a non-empty collection are required. If either check fails, the
            // iterator yields nothing and the service is never called.
            if (exEmail.HasAttachments && exEmail.Attachments.Count > 0)
            {
                // The attachment entries listed on the item are passed to the service, and the
                // loop works on what it returns.
                var attachments = service.GetAttachments(exEmail.Attachments);
                foreach (var exAttach in attachments)
                {
                    // File attachments are copied with their content, name and inline flag; no
                    // separate item is saved for them.
                    if (exAttach is Independentsoft.Exchange.FileAttachment attach)
                    {
                        // Add attachement
                        logger.Debug($"Add regular attachment {exAttach.Name}");
                        yield return new ItemAttachment
                        {
                            Content = attach.Content,
                            FileName = exAttach.Name,
                            IsInline = attach.IsInline
                        };
                    }
                    else if (exAttach is Independentsoft.Exchange.ItemAttachment && conf.IsExchangeWsImport())
                    {
                        // Embedded items are handled only when the configuration reports an
                        // Exchange WS import. Otherwise they are skipped without a log entry, like
                        // attachments of any other type.
                        logger.Debug($"item attachment {exAttach.Name}");
                        var exItem = (Independentsoft.Exchange.ItemAttachment)exAttach;
                        // The attachment's own id, not one from the embedded item, feeds the new
                        // item id.
                        var import = ImportEmbeddedItem(conf, service, sourceUser, sourceMailSet, exAttach.AttachmentId.Id, exAttach.Name, exItem.Item);
                        // Null means the item class was not handled or the conversion failed, so
                        // nothing is yielded for this attachment.
                        if (import != null)
                        {
                            yield return import;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Embedded item attachment to separate item
        /// </summary>
        /// <param name="conf">Elevated configuration</param>
        /// <param name="service">exchange service</param>
        /// <param name="sourceUser">importuser</param>
        /// <param name="sourceMailSet">Source messageset</param>
        /// <param name="id">Item id</param>
        /// <param name="subject">Subject</param>
        /// <param name="item">original item</param>
        /// <returns>Item Attachment</returns>
        private static ItemAttachment ImportEmbeddedItem(Configuration conf, ExchangeService service, CategoryManager sourceUser, string sourceMailSet, string id, string subject, Independentsoft.Exchange.Item item)
        {
            try
            {
                // The id joins the attachment id with sourceMailSet through the shared format
                // string. The same attachment imported for the same set therefore gets the same id
                // each time.
                string itemId = string.Format(Common.HelperFunctions.IdFormatString, id, sourceMailSet);
                // The sticky-note case matches the item class string and is tested first, so a
                // note is saved as a note whatever its runtime type. The remaining cases are then
                // tried in order against the runtime type.
                switch (item.ItemClass)
                {
                    case "IPM.StickyNote":
                        // Each branch follows the same steps: convert, overwrite the id, mark the
                        // item as an attachment, save it, then return a content-free reference
                        // that the parent keeps in its attachment list.
                        var note = ItemHelper.CreateFromItem(conf, item, sourceMailSet, sourceUser);
                        note.Id = itemId;
                        note.IsAttachment = true;
                        note.Save();
                        return new ItemAttachment
                        {
                            FileName = subject,
                            Id = itemId,
                            MessageType = Core.MessageType.Note
                        };
                    case var _ when item is Independentsoft.Exchange.Appointment apEx:
                        var app = AppointmentConverter.ToInternalAppointment(conf, apEx, service, sourceUser, sourceMailSet);
                        app.Id = itemId;
                        app.IsAttachment = true;
                        app.Save();
                        return new ItemAttachment
                        {
                            FileName = subject,
                            Id = itemId,
                            MessageType = Core.MessageType.Appointment
                        };
                    case var _ when item is Independentsoft.Exchange.Message mailEx:
                        // The exporter needs a folder, so a placeholder of folder type Unkonwn
                        // named Import folder is created; the current local time is passed along
                        // with it.
                        var folder = new FolderInfo();
                        folder.SetFolderType(BasicFolderType.Unkonwn);
                        folder.SetFolderName("Import folder");
                        // Only ImportName is set on this configuration, taken from sourceMailSet.
                        var email = new MessageItemExporter(conf, new UserConfiguration
                        {
                            ImportName = sourceMailSet
                        }, itemId, folder, DateTime.Now, sourceUser);
                        email.ExportMessage(mailEx, null, 0, true);
                        // The flag is set after ExportMessage fills EmailMessage and before Save,
                        // so the stored mail carries it.
                        email.EmailMessage.IsAttachment = true;
                        email.EmailMessage.Save();
                        return new ItemAttachment
                        {
                            FileName = subject,
                            Id = itemId,
                            MessageType = Core.MessageType.Email
                        };
                    case var _ when item is Independentsoft.Exchange.Task taskEx:
                        var task = ExchangeImportItem.ToInternalTask(conf, taskEx, service, sourceUser, sourceMailSet, string.Empty);
                        task.Id = itemId;
                        task.IsAttachment = true;
                        task.Save();
                        return new ItemAttachment
                        {
                            FileName = subject,
                            Id = itemId,
                            MessageType = Core.MessageType.Task
                        };
                    case var _ when item is Independentsoft.Exchange.Contact cntEx:
                        // Contacts go through ContactImportMessage with false as the last
                        // argument; unlike the other branches, sourceUser is not passed.
                        var contact = ContactImportMessage.CreateInternalContact(conf, service, cntEx, sourceMailSet, false);
                        contact.Id = itemId;
                        contact.IsAttachment = true;
                        contact.Save();
                        return new ItemAttachment
                        {
                            FileName = subject,
                            Id = itemId,
                            MessageType = Core.MessageType.Contact
                        };
                }
            }
            catch (Exception exp)
            {
                logger.Warn($"Error importing attachment with id: {subject} {exp.Message}");
            }
            // Reached when no case matched or an exception was caught; GetItemAttachments treats
            // null as nothing to attach.
            return null;
        }
    }
}
