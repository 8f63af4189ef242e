/*
 * Turns one exported mail message into a Google Apps migration entry by choosing its labels and
 * mail-item properties from configuration and message flags, then attaching the raw RFC 822
 * content. CreateFromMessage does all the work in a fixed order: folder placement, folder-name
 * labels, the message's own labels, configured labels, star and unread flags, and finally a Vault
 * override. The entry sits in a private field reached only through GetMailItemEntry and
 * SetMailItemEntry, and Dispose drops it.
 */
using System;
using mireza.Migration.Core;
using Google.GData.Apps.Migration;
using Google.GData.Extensions.Apps;
using System.Linq;

internal sealed class MailItemImportMessage : ImportMessageBase, IDisposable
{
    /// <summary>
    /// Holds the entry under construction; it is null after Dispose, so GetMailItemEntry returns
    /// null from then on.
    /// </summary>
    private MailItemEntry element;

    /// <summary>
    /// Only CreateFromMessage uses this; it sets Guid through an object initializer, and
    /// MessageSize is assigned at the end of that method.
    /// </summary>
    private MailItemImportMessage()
    {
    }

    public MailItemImportMessage(string guid, int size) : base(guid, size)
    {
    }

    /// <summary>
    /// Dispose only releases the reference to the entry, so a second call finds null and does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (GetMailItemEntry() != null)
        {
            SetMailItemEntry(null);
        }
    }

    public MailItemEntry GetMailItemEntry()
    {
        return element;
    }

    public void SetMailItemEntry(MailItemEntry e)
    {
        element = e;
    }

    public static MailItemImportMessage CreateFromMessage(Configuration config, UserConfiguration user, InternalMailMessage mailMessage, bool enabled)
    {
        var message = new MailItemImportMessage
        {
            Guid = mailMessage.Id
        };

        // The entry must exist before the steps below, which all add to its collections through
        // GetMailItemEntry.
        message.SetMailItemEntry(new MailItemEntry());

        var item = message;


        // Only the first matching branch runs. With archive folder structure, FolderName is
        // replaced by the full folder name and no system-folder property is set.
        if (config.ArchiveFolderStructure)
        {
            mailMessage.FolderName = ItemExporterBase.GetFullFolderName(config, user, mailMessage);
        }
        else if (mailMessage.IsRecoverableItem)
        {
            // When the recoverable label is not configured, FolderName stays as it was.
            if (!string.IsNullOrEmpty(config.ExchangeWsRecoverableMailItemsLabel))
            {
                if (string.IsNullOrEmpty(mailMessage.FolderName))
                {
                    mailMessage.FolderName = config.ExchangeWsRecoverableMailItemsLabel;
                }
                else
                {
                    mailMessage.FolderName = config.ExchangeWsRecoverableMailItemsLabel + StringResolver.GetString(1460006401) + mailMessage.FolderName;
                }
            }
        }
        else if (mailMessage.IsInbox)
        {
            // INBOX is set unless ArchiveInboxEmail is on, or InboxSubFolderLabels is off and a
            // folder name exists. For example, both settings off with FolderName "Inbox/Work"
            // gives no INBOX, only folder labels; an empty FolderName gives INBOX.
            if (!(config.ArchiveInboxEmail || (!config.InboxSubFolderLabels && !string.IsNullOrEmpty(mailMessage.FolderName))))
            {
                item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.INBOX);
            }
        }
        else if (mailMessage.IsSent)
        {
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.SENT);
        }
        else if (mailMessage.IsDraft)
        {
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.DRAFT);
        }
        else if (mailMessage.IsTrash)
        {
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.TRASH);
        }
        else if (!mailMessage.IsChat)
        {
            if ((config.MigrationPlatform == MigrationPlatformExport.Exchange) || (config.MigrationPlatform == MigrationPlatformExport.Exchange))
            {
                if (item.GetMailItemEntry().Labels.Count == 0)
                {
                    item.GetMailItemEntry().Labels.Add(new LabelElement(StringResolver.GetString(1459994728)));
                }
            }
        }

        if (!string.IsNullOrEmpty(mailMessage.FolderName))
        {
            // A '^' separates several folder names; empty pieces are dropped.
            foreach (var folder in mailMessage.FolderName.Split(new char[]
                {
                    '^'
                }, System.StringSplitOptions.RemoveEmptyEntries).Where(i => !string.IsNullOrEmpty(i)))
            {
                // Each '/' segment becomes its own label, with repeats inside one folder skipped.
                // For example, "A/B/A" yields "A" and "B". The check list is rebuilt per folder,
                // so repeats across '^' parts are still added.
                if (config.ExplodeLabels && !config.ArchiveFolderStructure)
                {
                    var folders = folder.Split(new char[]
                    {
                        '/'
                    }, System.StringSplitOptions.RemoveEmptyEntries);

                    var labels = new System.Collections.Generic.List<string>();

                    foreach (var l in folders)
                    {
                        if (!string.IsNullOrEmpty(l) && !labels.Contains(l))
                        {
                            item.GetMailItemEntry().Labels.Add(new LabelElement(l));
                            labels.Add(l);
                        }
                    }
                }
                else
                {
                    item.GetMailItemEntry().Labels.Add(new LabelElement(folder));
                }
            }
        }

        foreach (var label in mailMessage.Labels)
        {
            if (config.ArchiveFolderStructure)
            {
                // The archive prefix is resolved again for every label.
                var archiveFolderStructure = MessageLabelHelper.GetReplacedArchiveFolderStructureName(config, user);
                item.GetMailItemEntry().Labels.Add(new LabelElement(archiveFolderStructure + StringResolver.GetString(1460006401) + label));
            }
            else
            {
                item.GetMailItemEntry().Labels.Add(new LabelElement(label));
            }
        }

        // These configured labels apply to every message of the user, with the resolved marker
        // text removed from each.
        var labels2 = MessageLabelHelper.GetReplacedMessageLabels(config, user);

        foreach (string label in labels2)
        {
            item.GetMailItemEntry().Labels.Add(new LabelElement(label.Replace(StringResolver.GetString(1459994640), string.Empty)));
        }

        if (mailMessage.IsFlagged || mailMessage.IsTask)
        {
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.STARRED);
        }

        if (!mailMessage.IsRead)
        {
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.UNREAD);
        }

        // A Vault import discards every property and label added above and keeps only VAULT; the
        // body and size below are still set.
        if (config.MigrationPlatformImport == MigrationPlatformImport.VaultSmallScale)
        {
            item.GetMailItemEntry().MailItemProperties.Clear();
            item.GetMailItemEntry().MailItemProperties.Add(MailItemPropertyElement.VAULT);
            item.GetMailItemEntry().Labels.Clear();
        }

        item.GetMailItemEntry().Rfc822Msg = new Rfc822MsgElement(mailMessage.Rfc822Message, Rfc822MsgElement.EncodingMethod.BASE64);
        // The size comes from the source message, not from the encoded length.
        item.MessageSize = mailMessage.MessageSize;

        return item;
    }
}
