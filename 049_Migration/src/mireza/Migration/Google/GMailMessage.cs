/*
 * Builds a Google migration mail entry from an internal message by turning its folder, flags and
 * labels into Gmail labels and system properties, then attaching the raw RFC 822 content and a
 * data stream. CreateMessage is the entry point. It first chooses default labels or properties by
 * mode and folder kind. Outside deprovisioning it then adds folder-derived, message and category
 * labels, star and unread marks, and finally fills the payload. In deprovisioning mode
 * DeprovisioningLabels sets every label under one configured root label instead. The result holds
 * a stream, so callers dispose it when finished.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.GData.Apps.Migration;
using Google.GData.Extensions.Apps;
using System;
using System.IO;

using System.Linq;
using System.Collections.Generic;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Carries one message ready for import: the mail entry to send, its payload stream, the source
    /// message id and a log detail line.
    /// </summary>
    public class GMailMessage : ImportMessageBase, IDisposable
    {
        private string _detail;
        private string _rfc822MessageId;
        private MailItemEntry _mailItem;
        private Stream _dataStream;

        private GMailMessage() { }

        public GMailMessage(string guid, int size) : base(guid, size)
        {
        }

        /// <summary>
        /// Drops the mail entry reference and disposes the data stream if one was set.
        /// </summary>
        public void Dispose()
        {
            if (this._mailItem != null)
            {
                this._mailItem = null;
            }

            if (this._dataStream != null)
            {
                this._dataStream.Dispose();
            }
        }

        public string Detail
        {
            get { return this._detail; }
            set { this._detail = value; }
        }

        public string Rfc822MessageId
        {
            get { return this._rfc822MessageId; }
            set { this._rfc822MessageId = value; }
        }

        public MailItemEntry MailItem
        {
            get { return this._mailItem; }
            set { this._mailItem = value; }
        }

        public Stream DataStream
        {
            get { return this._dataStream; }
            set { this._dataStream = value; }
        }

        public static GMailMessage CreateMessage(
            Configuration configuration,
            UserConfiguration user,
            IInternalMailMessage message,
            bool groupMigration)
        {
            // The parameterless constructor is used here, so the size is set from MessageSize near
            // the end rather than through the base constructor.
            var result = new GMailMessage()
            {
                Guid = message.Id,
                MailItem = new MailItemEntry(),
                Detail = String.Format(
                                Resources.LogImportMailDetailMessage,
                                message.EmailDate,
                                message.InternalSubject)
            };

            // Exactly one branch runs, tested in this order. A message that is both recoverable
            // and in the inbox takes only the recoverable branch.
            if (configuration.IsDeprovisioningMode)
            {
                DeprovisioningLabels(configuration, message, result);
            }
            else if (configuration.ArchiveFolderStructure)
            {
                // With archive folder structure the folder name is replaced by the full path, and
                // no INBOX, SENT, DRAFT or TRASH property is set.
                message.FolderName = ItemExporterBase.GetFullFolderName(configuration, user, message);
            }
            else if (message.IsRecoverableItem)
            {
                if (!String.IsNullOrEmpty(configuration.ExchangeWsRecoverableMailItemsLabel))
                {
                    if (String.IsNullOrEmpty(message.FolderName))
                    {
                        message.FolderName = configuration.ExchangeWsRecoverableMailItemsLabel;
                    }
                    else
                    {
                        // Example: label "Recoverable" and folder "Deletions" give
                        // "Recoverable/Deletions".
                        message.FolderName = configuration.ExchangeWsRecoverableMailItemsLabel +
                            "/" + message.FolderName;
                    }
                }
            }
            else if (message.IsInbox)
            {
                // INBOX is set only when inbox archiving is off and either subfolder labels are
                // allowed or the message sits directly in the inbox. Example: with both options
                // false and folder "Projects", no INBOX is set and only the "Projects" label is
                // added below.
                if (!configuration.ArchiveInboxEmail &&
                    (configuration.InboxSubFolderLabels ||
                    String.IsNullOrEmpty(message.FolderName)))
                {
                    result.MailItem.MailItemProperties.Add(MailItemPropertyElement.INBOX);
                }
            }
            else if (message.IsSent)
            {
                result.MailItem.MailItemProperties.Add(MailItemPropertyElement.SENT);
            }
            else if (message.IsDraft)
            {
                result.MailItem.MailItemProperties.Add(MailItemPropertyElement.DRAFT);
            }
            else if (message.IsTrash)
            {
                result.MailItem.MailItemProperties.Add(MailItemPropertyElement.TRASH);
            }
            else if (message.IsChat)
            {
                // No default labels for Chat messages.
            }
            else
            {
                // A message with no folder and no labels still gets the archive label, but only on
                // these two platforms.
                if (configuration.MigrationPlatform == MigrationPlatformExport.Office365
                    || configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
                {
                    if (String.IsNullOrEmpty(message.FolderName) &&
                        !CollectionHelpers.HasListElements(message.Labels))
                    {
                        result.MailItem.Labels.Add(new LabelElement(Resources.MailMessageArchiveLabel));
                    }
                }
            }

            // In deprovisioning mode the labels were already set by DeprovisioningLabels, so all
            // of the following is skipped.
            if (!configuration.IsDeprovisioningMode)
            {
                if (!String.IsNullOrEmpty(message.FolderName))
                {
                    // FolderName can hold several folders joined by '^', and each becomes its own
                    // label. Example: "A/B^C" yields "A/B" and "C".
                    foreach (string folderName in message.FolderName.Split(['^'], StringSplitOptions.RemoveEmptyEntries).Where(u => !String.IsNullOrEmpty(u)))
                    {
                        string replacedFolderName = SafeFileUtils.SanitiseFolderNameSpaces(folderName);

                        if (configuration.ExplodeLabels && !configuration.ArchiveFolderStructure)
                        {
                            // Exploding splits a path into one label per segment. Example:
                            // "Work/2020/Work" gives "Work" and "2020", because createdLabelNames
                            // skips repeats within the same folder name.
                            string[] subLabels = replacedFolderName.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
                            List<string> createdLabelNames = [];
                            foreach (var currSubLabel in subLabels)
                            {
                                if (!String.IsNullOrEmpty(currSubLabel) && !createdLabelNames.Contains(currSubLabel))
                                {
                                    result.MailItem.Labels.Add(new LabelElement(currSubLabel));
                                    createdLabelNames.Add(currSubLabel);
                                }
                            }
                        }
                        else
                        {
                            // Without exploding, the whole path stays as one nested label.
                            result.MailItem.Labels.Add(new LabelElement(replacedFolderName));
                        }
                    }
                }

                foreach (string label in message.Labels)
                {
                    if (configuration.ArchiveFolderStructure)
                    {
                        // Each message label is nested under the user's archive root. Example:
                        // root "Archive" and label "Red" give "Archive/Red".
                        string replacedLabel = MessageLabelHelper.GetReplacedArchiveFolderStructureName(configuration, user);
                        result.MailItem.Labels.Add(
                            new LabelElement(
                                replacedLabel + "/" + label));
                    }
                    else
                    {
                        result.MailItem.Labels.Add(new LabelElement(label));
                    }
                }

                // Migrate category labels, removing the category label prefix.
                foreach (string replacedMessageLabel
                    in MessageLabelHelper.GetReplacedMessageLabels(configuration, user))
                {
                    // Replace strips the category prefix wherever it appears in the label text,
                    // not only at its start.
                    result.MailItem.Labels.Add(new LabelElement(replacedMessageLabel.Replace(Resources.MessageCategoryLabelPrefix, string.Empty)));
                }

                // If message was flagged for followup, mark it with the Google Mail Star feature.
                if (message.IsFlagged || message.IsTask)
                {
                    // Both flagged and task messages are starred.
                    result.MailItem.MailItemProperties.Add(MailItemPropertyElement.STARRED);
                }

                if (!message.IsRead)
                {
                    result.MailItem.MailItemProperties.Add(MailItemPropertyElement.UNREAD);
                }

                // For Migration mode: vault all email
                if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
                {
                    // A Vault import throws away every property and label built above and keeps
                    // only VAULT.
                    result.MailItem.MailItemProperties.Clear();
                    result.MailItem.MailItemProperties.Add(MailItemPropertyElement.VAULT);
                    result.MailItem.Labels.Clear();
                }
            }

            // The payload, size and message id are filled in every mode, including deprovisioning.
            result.DataStream = MailMessageUtils.GetDataStream(configuration, message);
            result.MailItem.Rfc822Msg = new Rfc822MsgElement(message.Rfc822Message);
            result.MessageSize = message.MessageSize;
            result.Rfc822MessageId = message.MessageId;

            return result;
        }

        /// <summary>
        /// Places every label under the configured root label. If the root is empty, the method
        /// returns without adding anything.
        /// </summary>
        private static void DeprovisioningLabels(
            Configuration configuration,
            IInternalMailMessage message,
            GMailMessage result)
        {
            string label = configuration.Deprovisioning.GoogleMailLabel;

            if (String.IsNullOrEmpty(label))
            {
                return;
            }

            // At most one folder-kind label is added. Important, Starred and Unread are added
            // independently on top of it.
            if (message.IsInbox)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Inbox", configuration, label));
            }
            else if (message.IsSent)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Sent", configuration, label));
            }
            else if (message.IsDraft)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Draft", configuration, label));
            }
            else if (message.IsTrash)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Trash", configuration, label));
            }
            else if (message.IsSpam)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Spam", configuration, label));
            }

            if (message.IsImportant)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Important", configuration, label));
            }
            if (message.IsFlagged)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Starred", configuration, label));
            }
            if (!message.IsRead)
            {
                result.MailItem.Labels.Add(ReturnLabelElement("Unread", configuration, label));
            }

            foreach (string currentMessageLabel in message.Labels)
            {
                if (!String.IsNullOrEmpty(currentMessageLabel))
                {
                    result.MailItem.Labels.Add(new LabelElement(label + "/" + currentMessageLabel));
                }
            }

            // If nothing was added yet, the bare root is used, so every message gets at least one
            // label. The chat label comes after this check, so a chat message with no other label
            // gets both the root and root/Chat.
            if (result.MailItem.Labels?.Count == 0)
            {
                result.MailItem.Labels.Add(new LabelElement(label));
            }

            if (message.IsChat && configuration.IsDeprovisioningRestore)
            {
                result.MailItem.Labels.Add(
                           new LabelElement(label + "/" + "Chat"));
            }
        }

        private static LabelElement ReturnLabelElement(
            string labelName,
            Configuration config,
            string label)
        {
            // Standard names go through the deprovisioning mapping before they are joined.
            // Example: if "Sent" maps to "Sent Items" and the root is "Old", the label is
            // "Old/Sent Items".
            labelName = config.Deprovisioning.MapStandardMailLabel(labelName);

            return new LabelElement(label + "/" + labelName);
        }
    }
}
