/*
 * Converts the attachments of an Exchange item into migration attachment records and adds them to
 * an import target. AddAttachments checks the configuration, then enumerates GetAttachments.
 * GetAttachments fetches the full attachments from the service and turns each file attachment into
 * a record that carries its content. Embedded items go through ConvertItemAttachment, which
 * converts and saves the item as a separate internal record and returns a record that refers to it
 * by id. A size limit applies to the whole set: exceeding it propagates to the caller, while any
 * other failure only drops the attachments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System.Runtime.CompilerServices;
using Independentsoft.Exchange;
using System.Linq;
using NLog;
using mireza.Migration.SharePoint.Common;
using ItemAttachment = mireza.Migration.Core.ItemAttachment;
using MessageType = mireza.Migration.Core.MessageType;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

internal class AttachmentImportMessage : ImportMessageBase
{
  /// <summary>
  /// Logger shared by every static method here.
  /// </summary>
  private static readonly Logger Log = LogManager.GetLogger(ResourceTextLookup.LookupString(-1681637793));

  public AttachmentImportMessage(string id, int size)
    : base(id, (long) size)
  {
  }

  /// <summary>
  /// Adds the attachments of item to target. An oversized set is logged and rethrown as
  /// AttachmentSizeExceededException. Any other exception is logged and swallowed, so the caller
  /// goes on without the missing attachments.
  /// </summary>
  protected static void AddAttachments(Configuration configuration, Item item, ExchangeService service, CategoryManager categoryManager, string importName, IHasAttachments target)
  {
    try
    {
      // The configuration is told whether the item is an appointment; when it answers false,
      // nothing is added.
      if (!configuration.MigrateAppointmentAttachments(item is Appointment))
      {
        AttachmentImportMessage.Log.Debug(ResourceTextLookup.LookupString(-1681637836));
      }
      else
      {
        AttachmentImportMessage.Log.Trace(ResourceTextLookup.LookupString(-1681637860));
        // GetAttachments is a lazy iterator, so its body, including the service call, runs only
        // when the sequence is enumerated below.
        IEnumerable<ItemAttachment> attachments = AttachmentImportMessage.GetAttachments(configuration, item, service, categoryManager, importName);
        if (attachments == null)
          return;
        // Each attachment counts its content length, or 0 when the content is null, plus a fixed
        // 600. For example, attachments of 1,000 bytes and of no content give 1,600 + 600 = 2,200.
        long totalSize = attachments.Sum<ItemAttachment>((Func<ItemAttachment, long>) (attachment => (long) (attachment.Content?.Length ?? 0) + 600L));
        // The 500,000,000 limit is checked before anything is added, so an oversized set leaves
        // target untouched.
        if (totalSize > 500000000L)
          throw new AttachmentSizeExceededException(string.Format(ResourceTextLookup.LookupString(-1681637381), attachments.Count<ItemAttachment>(), totalSize, 500000000L));
        AttachmentImportMessage.Log.Debug(ResourceTextLookup.LookupString(-1681637483));
        foreach (ItemAttachment attachment in attachments)
          target.Attachments.Add(attachment);
      }
    }
    catch (AttachmentSizeExceededException ex1)
    {
      AttachmentImportMessage.Log.Warn(ex1, ResourceTextLookup.LookupString(-1681637522) + ex1.Message);
      throw;
    }
    catch (Exception ex2)
    {
      // Swallowed: the item still imports, just without the attachments.
      AttachmentImportMessage.Log.Warn(ex2, ResourceTextLookup.LookupString(-1681637548), ex2.Message);
    }
  }

  /// <summary>
  /// Yields nothing unless the item both reports attachments and lists at least one. File
  /// attachments are copied with their content. Embedded item attachments are converted only for
  /// Exchange WS imports. Other kinds are skipped without logging.
  /// </summary>
  protected static IEnumerable<ItemAttachment> GetAttachments(Configuration configuration, Item item, ExchangeService service, CategoryManager categoryManager, string importName)
  {
    if (item.HasAttachments)
    {
      if (item.Attachments.Count > 0)
      {
        // The listed attachments are only references; this call loads their full data from the
        // service.
        IList<Attachment> attachments = service.GetAttachments(item.Attachments, 0);
        foreach (Attachment attachment in (IEnumerable<Attachment>) attachments)
        {
          FileAttachment fileAttachment = attachment as FileAttachment;
          if (fileAttachment != null)
          {
            AttachmentImportMessage.Log.Debug(ResourceTextLookup.LookupString(-1681637711), (object) attachment.Name);
            // File attachments carry their bytes directly, so no separate record is saved.
            ItemAttachment fileItem = new ItemAttachment();
            fileItem.Content = fileAttachment.Content;
            fileItem.FileName = attachment.Name;
            fileItem.IsInline = attachment.IsInline;
            yield return fileItem;
          }
          else if (attachment is Independentsoft.Exchange.ItemAttachment && configuration.IsExchangeWsImport())
          {
            AttachmentImportMessage.Log.Debug(ResourceTextLookup.LookupString(-1681637784), (object) attachment.Name);
            Independentsoft.Exchange.ItemAttachment itemAttachment = (Independentsoft.Exchange.ItemAttachment) attachment;
            Item embeddedItem = itemAttachment.Item;
            // The embedded item is saved as its own record; the returned attachment only points to
            // it by id.
            ItemAttachment converted = AttachmentImportMessage.ConvertItemAttachment(configuration, service, categoryManager, importName, itemAttachment.AttachmentId.Id, attachment.Name, embeddedItem);
            // A null result means the type was unsupported or the conversion failed, and the
            // attachment is dropped.
            if (converted != null)
              yield return converted;
          }
        }
      }
    }
  }

  /// <summary>
  /// Builds an id from the attachment id and importName and picks a converter by the embedded
  /// item's kind. The converted record is given that id, marked as an attachment and saved. Returns
  /// a content-less reference with the same id and a matching MessageType. Unmatched kinds, and any
  /// exception (logged with the file name), return null.
  /// </summary>
  private static ItemAttachment ConvertItemAttachment(Configuration configuration, ExchangeService service, CategoryManager categoryManager, string importName, string attachmentId, string fileName, Item item)
  {
    try
    {
      string itemId = string.Format(ResourceTextLookup.LookupString(-1681637627), attachmentId, importName);
      // Notes are recognised by their item class string rather than by a .NET type, and this test
      // runs before the type checks.
      if (item.ItemClass == ResourceTextLookup.LookupString(-1681637602))
      {
        InternalNote note = NoteItem.ToInternalNote(configuration, item, importName, categoryManager);
        note.Id = itemId;
        note.IsAttachment = true;
        note.Save();
        return new ItemAttachment()
        {
          FileName = fileName,
          Id = itemId,
          MessageType = MessageType.Note
        };
      }
      if (item is Appointment)
      {
        InternalAppointment appointment = ExchangeAppointment.ConvertToInternal(configuration, (Appointment) item, service, categoryManager, importName);
        appointment.Id = itemId;
        appointment.IsAttachment = true;
        appointment.Save();
        return new ItemAttachment()
        {
          FileName = fileName,
          Id = itemId,
          MessageType = MessageType.Appointment
        };
      }
      if (item is Message)
      {
        // Mail conversion needs an exporter context, so a minimal user configuration holding only
        // the import name, a synthetic inbox folder and the current time are supplied.
        MailItemExporter exporter = new MailItemExporter(configuration, new UserConfiguration()
        {
          ImportName = importName
        }, itemId, new ExchangeFolder()
        {
          FolderType = BasicFolderType.InboxFolder,
          Name = ResourceTextLookup.LookupString(-1681604365)
        }, System.DateTime.Now, categoryManager);
        exporter.ExportMessage((Independentsoft.Exchange.Message) item, null, 0, true, null);
        exporter.EmailMessage.IsAttachment = true;
        // EmailMessage is only available after ExportMessage has run, so the flag is set and the
        // record saved afterwards.
        exporter.EmailMessage.Save();
        return new ItemAttachment()
        {
          FileName = fileName,
          Id = itemId,
          MessageType = MessageType.Mail
        };
      }
      if (item is Independentsoft.Exchange.Task)
      {
        InternalTask task = TaskItemConverter.ToInternalTask(configuration, (Independentsoft.Exchange.Task) item, service, categoryManager, importName, string.Empty);
        task.Id = itemId;
        task.IsAttachment = true;
        task.Save();
        return new ItemAttachment()
        {
          FileName = fileName,
          Id = itemId,
          MessageType = MessageType.Task
        };
      }
      if (item is Contact)
      {
        InternalContact contact = ContactImportMessage.ConvertToInternal(configuration, service, (Contact) item, importName, false);
        contact.Id = itemId;
        contact.IsAttachment = true;
        contact.Save();
        return new ItemAttachment()
        {
          FileName = fileName,
          Id = itemId,
          MessageType = MessageType.Contact
        };
      }
    }
    catch (Exception ex1)
    {
      AttachmentImportMessage.Log.Warn<string, string>(ResourceTextLookup.LookupString(-1681604412), fileName, ex1.Message);
    }
    return null;
  }
}
