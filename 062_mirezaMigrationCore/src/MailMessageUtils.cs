/*
 * Moves a message's raw RFC 822 bytes between memory and an intermediate store, and fills a
 * message's internal fields from its headers. SaveRfc822BytesAndUpdateMessage either keeps the
 * bytes in memory (Sqlite), writes them encrypted to a temp file (EncryptedFile), or writes them
 * as an EML file (SystemFile), and in both file cases clears them from memory. GetDataStream and
 * EnsureRfc822Bytes read them back. Both sides find the file through GetTempFileName, which
 * derives the path from the message id, and use StoreRandomValue to tell encrypted files from
 * plain ones.
 */
using mireza.Common;
using Pri.LongPath;
using System.Collections.Generic;
using File = System.IO.File;

namespace mireza.Migration.Core
{
    public class MailMessageUtils
    {
        public const string HEADER_MESSAGEID = "Message-ID";
        public const string HEADER_DATE = "Date";
        public const string HEADER_SUBJECT = "Subject";
        public const string HEADER_TO = "To";
        public const string HEADER_CC = "Cc";
        public const string HEADER_BCC = "Bcc";
        public const string HEADER_FROM = "From";
        public const string HEADER_RECEIVED = "Received";

        /// <summary>
        /// In-memory bytes take priority. The temp file is read only when Rfc822Message is empty,
        /// as it is after a file-based save.
        /// </summary>
        public static System.IO.Stream GetDataStream(Configuration configuration, IInternalMailMessage message, BackingFileOperation fileOperation = BackingFileOperation.None)
        {
            if (!message.Rfc822Message.IsNullOrEmpty())
            {
                return new System.IO.MemoryStream(message.Rfc822Message);
            }

            var fileName = GetTempFileName(configuration, message);
            // A value of -1 marks an unencrypted file. Any other value means the file was written
            // with the stored key and IV, and the same random value must be passed when reading
            // it.
            if (message.StoreRandomValue != -1)
            {
                var aes = ResettableCryptoStream.GetAes(message.StoreKeyBytes, message.StoreIVBytes);
                return new ResettableCryptoStream(fileName, aes, message.StoreRandomValue, fileOperation);
            }
            else
            {
                return AutoDeleteFileStream.OpenRead(fileName, fileOperation);
            }
        }

        public static void CleanupTempFile(Configuration configuration, IInternalMailMessage message)
        {
            var fileName = GetTempFileName(configuration, message);

            // Does nothing when the message has no id, because GetTempFileName then returns null,
            // or when the file is already gone.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public static string GetTempFileName(Configuration configuration, IInternalMailMessage message)
        {
            return GetTempFileName(configuration, message.Id);
        }

        /// <summary>
        /// The path is the temp folder with the SHA-1 of the id appended directly. The same id
        /// always maps to the same path, which lets save, read and cleanup find one file. Returns
        /// null for an empty id.
        /// </summary>
        public static string GetTempFileName(Configuration configuration, string id)
        {
            if (string.IsNullOrEmpty(id)) return null;

            return configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + id.SHA1();
        }

        /// <summary>
        /// Hashes a fresh GUID, so every call gives a new path that is not tied to any message.
        /// </summary>
        public static string GetTempFileName(Configuration configuration)
        {
            return configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + System.Guid.NewGuid().ToString().SHA1();
        }

        public static void EnsureRfc822Bytes(Configuration configuration, IInternalMailMessage message, BackingFileOperation fileOperation = BackingFileOperation.None)
        {
            if (!message.Rfc822Message.IsNullOrEmpty()) return;

            // The whole stream is read into one array sized by stream.Length, so the entire
            // message is held in memory and the stream must report its length.
            using (var stream = GetDataStream(configuration, message, fileOperation))
            {
                var bytes = new byte[stream.Length];
                stream.FillBufferFromStream(bytes, 0);
                message.Rfc822Message = bytes;
            }
        }

        public static void SaveRfc822BytesAndUpdateMessage(Configuration configuration, IInternalMailMessage message)
        {
            string fileName = GetTempFileName(configuration, message);
            // In deprovisioning mode, an existing file is kept as it is and the bytes are simply
            // cleared, so the message is not written again.
            if (configuration.IsDeprovisioningMode && File.Exists(fileName))
            {
                message.Rfc822Message = new byte[0];
                return;
            }

            switch (configuration.MailStorage)
            {
                // For Sqlite storage the bytes only need to be present in memory, and nothing is
                // written to a file here.
                case IntermediateMailStorage.Sqlite:
                    EnsureMimeBinary(message);
                    break;
                case IntermediateMailStorage.EncryptedFile:
                    EnsureMimeBinary(message);
                    var aes = ResettableCryptoStream.GetAes();
                    message.StoreKeyBytes = aes.Key;
                    message.StoreIVBytes = aes.IV;
                    // The key, IV and random value are stored on the message so that GetDataStream
                    // can decrypt the file later. The value comes from SafeRandom.Next(0, 4096),
                    // so it is never the -1 that marks a plain file.
                    message.StoreRandomValue = SafeRandom.Next(0, 4096);
                    using (var enc = new ResettableCryptoStream(fileName, aes, message.StoreRandomValue, BackingFileOperation.Save))
                    {
                        enc.Write(message.Rfc822Message, 0, message.Rfc822Message.Length);
                    }
                    // Once the bytes are on disk, they are cleared from memory. GetDataStream then
                    // falls through to the file.
                    message.Rfc822Message = new byte[0];
                    break;
                case IntermediateMailStorage.SystemFile:
                    EnsureMimeBinary(message);
                    message.SaveEml(fileName);
                    message.Rfc822Message = new byte[0];
                    break;
            }
        }

        private static void EnsureMimeBinary(IInternalMailMessage message)
        {
            // Builds the MIME bytes only when none are present, so bytes already loaded are not
            // rebuilt.
            if (message.Rfc822Message.IsNullOrEmpty())
            {
                message.Rfc822Message = message.GetMimeBinary();
            }
        }

        /// <summary>
        /// Fills the fields that the import monitors read from the message as it stands, with the
        /// given message id.
        /// </summary>
        public static void SetInternalFields(IInternalMailMessage message, string messageId)
        {
            message.InternalMessageId = messageId;
            message.InternalToAddresses = message.GetUniqueRecipients(RecipientType.To);
            message.InternalCcAddresses = message.GetUniqueRecipients(RecipientType.Cc);
            message.InternalBccAddresses = message.GetUniqueRecipients(RecipientType.Bcc);
            message.InternalFromAddress = message.FromAddress;
            // This flag can only be turned on here, never off, so an earlier true value survives a
            // message with zero attachments.
            message.InternalHasAttachment = message.InternalHasAttachment || message.NumAttachments > 0;
            // An epoch InternalDate counts as unset and is replaced by EmailDate. An empty Subject
            // leaves InternalSubject as it was.
            if (message.InternalDate == DateTimeUtility.EpochTime)
            {
                message.InternalDate = message.EmailDate;
            }
            if (!string.IsNullOrEmpty(message.Subject))
            {
                message.InternalSubject = message.Subject;
            }
        }

        /// <summary>
        /// Builds the message from parsed headers alone. Only the first value of each header is
        /// used, and a missing header becomes an empty string. Each Internal address list is read
        /// after its Add call, so it reflects the addresses just added.
        /// </summary>
        public static void SetDeprovisioningHeaders(Dictionary<string, List<string>> headers, string messageId, IInternalMailMessage email, long messageSize, bool hasAttachments)
        {
            email.InternalMessageId = messageId;
            email.Subject = GetHeaderValue(headers, MailMessageUtils.HEADER_SUBJECT);
            email.InternalSubject = email.Subject;
            email.AddHeaderField(HEADER_DATE, GetHeaderValue(headers, HEADER_DATE));

            email.AddMultipleTo(GetHeaderValue(headers, HEADER_TO));
            email.InternalToAddresses = email.GetUniqueRecipients(RecipientType.To);
            email.AddMultipleCC(GetHeaderValue(headers, HEADER_CC));
            email.InternalCcAddresses = email.GetUniqueRecipients(RecipientType.Cc);
            email.AddMultipleBcc(GetHeaderValue(headers, HEADER_BCC));
            email.InternalBccAddresses = email.GetUniqueRecipients(RecipientType.Bcc);
            email.From = GetHeaderValue(headers, HEADER_FROM);
            email.InternalFromAddress = email.FromAddress;
            // The long size is cast to int, so sizes above int.MaxValue do not fit.
            email.MessageSize = (int)messageSize;

            email.InternalHasAttachment = hasAttachments;
        }

        public static string GetHeaderValue(Dictionary<string, List<string>> headerCollection, string header)
        {
            // Lookup uses the dictionary's own key comparer, and a header present with an empty
            // list is treated the same as a missing one.
            if (headerCollection.ContainsKey(header) && headerCollection[header].Count > 0)
            {
                return headerCollection[header][0];
            }

            return string.Empty;
        }
    }
}
