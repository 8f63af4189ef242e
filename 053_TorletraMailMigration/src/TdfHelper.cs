/*
 * Builds encrypted Trusted Data Format containers for a mail migration: single attachments,
 * standalone files and whole email bodies. Each public builder first sets the process-wide GCM
 * flag, then generates a payload key, encrypts the bytes with AES, registers a policy through the
 * injected HTTP client, and either uploads the ciphertext to the policy's storage link or packs it
 * into a zip. Email bodies take a longer path. CreateEmailTdf registers a policy for a TDF with no
 * payload. GenerateMicroTdfLinkVersion2 then encrypts the body and a metadata record with separate
 * keys, uploads both and returns a link that carries the metadata key. Finally the body is
 * encrypted into the embedded TDF and serialized into the final HTML.
 */
using log4net;
using Newtonsoft.Json;
using Torletra.Apis;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using TorletraAcm.v2.Data;
using System.Threading.Tasks;
using System.Threading;
using HtmlAgilityPack;
using Torletra.Json.Services;
using Torletra.MailMigration.MicroTDF_V2;
using System.Net.Http;
using Microsoft.Practices.TransientFaultHandling;
using Torletra.MailMigration.Models.TextExtractors;
using Torletra.MailMigration.Models;
using Torletra.Pipelines;
using Torletra.Pipelines.Filters.Encrypt;
using Torletra.Pipelines.Messages;
using Torletra.Util;
using Torletra.Crypto;
using Torletra.Models;
using Torletra.MailMigration.Log;
using TorletraAcm.TDF;

namespace Torletra.MailMigration
{
    public class TdfHelper : ITdfHelper
    {
        /// <summary>
        /// Falls back to a NullLogger when log4net returns no logger, so the logging calls below
        /// never need a null check.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(TdfHelper)) ?? new NullLogger();
        private readonly ITorletraHttpClient _httpClient = null;
        /// <summary>
        /// Placeholders in order: campaign, template, sender, policy UUID, then after '#' the
        /// metadata download link, metadata key and metadata IV; the part after '#' is the URL
        /// fragment, which browsers keep out of the HTTP request.
        /// </summary>
        private const string MicroTdfV2Endpoint = "start/?c={0}&t={1}&s={2}&p={3}#v=2.0.0&d={4}&dk={5}&di={6}";
        /// <summary>
        /// Computed on every access, so it always uses the current value of
        /// TorletraServiceUris.WwwUri.
        /// </summary>
        private string microTdfV2EndpointFormat => TorletraServiceUris.WwwUri + MicroTdfV2Endpoint;

        /// <summary>
        /// Every method depends on the client for policy registration and uploads, so a null client
        /// is rejected here rather than failing later.
        /// </summary>
        public TdfHelper(ITorletraHttpClient httpClient)
        {
            if (httpClient == null)
                throw new ArgumentNullException(nameof(httpClient));

            _httpClient = httpClient;
        }

        /// <summary>
        /// Attachments run with GCM off; the ciphertext is uploaded to cloud storage and the
        /// returned TDF only references its download link. Data is checked for null only, so a
        /// zero-length attachment is accepted.
        /// </summary>
        public async Task<TDFv2> CreateAttachmentTdf(EmailAttachment attachment, EmailContext context, Config config, PolicyData policyData)
        {
            SwitchGcm(newValue: false);

            attachment.ThrowIfNull(nameof(attachment));
            attachment.Data.ThrowIfNull("attachment.Data");
            attachment.Name.ThrowIfNullOrEmpty("attachment.Name");

            // Only a missing content type is replaced; a caller-supplied one is kept even if it
            // disagrees with the extension.
            if (string.IsNullOrEmpty(attachment.ContentType))
            {
                //Try to get mime type by attachment file name extension
                attachment.ContentType = GetMimeTypeByFileName(attachment.Name);
            }

            _log.DebugFormat("Creating TDF for attachment: {0} {1} {2}bytes", attachment.Name, attachment.ContentType, attachment.Data.Length);
            var msg = new CreateTdfReferencePayloadAndRegisterMsg<TDFv2>
            {
                FileName = attachment.Name,
                MediaType = attachment.ContentType,
                Payload = attachment.Data
            };

            _log.Debug("Generating encryption keys...");
            var generateKeys = new Torletra.Pipelines.Filters.CreateTdfVersion2AndRegister.GeneratePayloadKeyAndEncryptWithPolicyKey();
            // When an organization key is configured, its fingerprint is copied alongside it so
            // the key and fingerprint stay paired.
            if (!string.IsNullOrEmpty(config.OrganizationPublicKey))
            {
                generateKeys.PublicKeyOverride = config.OrganizationPublicKey;
                generateKeys.PublicKeyFingerprintOverride = config.OrganizationPublicKeyFingerPrint;
            }
            // Later steps read msg.Key, msg.WrappedKeyInfo and msg.Policy, so this call must come
            // before encryption and policy setup.
            generateKeys.Process(msg);

            _log.Debug("Encrypting...");
            var encrypt = new Encrypt();
            encrypt.Msg.Key = msg.Key;
            // The wrapped-key IV is also the IV later recorded in the TDF by
            // SetEncryptionInformation, so the reader decrypts with the same value.
            encrypt.Msg.IV = msg.WrappedKeyInfo.WrappedKeyIV;
            encrypt.Msg.plainBytes = msg.Payload;
            encrypt.Execute();

            _log.Debug("Registering policy with Torletra...");
            msg.Policy.Owner = context.SenderAddr;
            msg.Policy.DisplayName = attachment.Name;
            msg.Policy.SimplePolicy.State = StateOption.Active;
            msg.Policy.SimplePolicy.IsManaged = false;
            // All recipients, including any BCC addresses held in AllRecipientAddrs, become policy
            // users.
            msg.Policy.SimplePolicy.EmailUsers = context.AllRecipientAddrs;
            // With no policyData, the start date, end date and authorizations all stay null.
            msg.Policy.SimplePolicy.ActiveBegin = policyData?.StartDateTimeStr;
            msg.Policy.SimplePolicy.ActiveEnd = policyData?.EndDateTimeStr;
            msg.Policy.SimplePolicy.Authorizations = policyData?.Authorizations;
            // The registered policy supplies the UUID and the storage upload and download links
            // that the next lines depend on.
            var policy = await _httpClient.CreatePolicyAsync(msg.Policy, CancellationToken.None, config.DefaultPolicyOwnerSmtpAddress).ConfigureAwait(false);
            msg.TrustedDataFormat.SetReferenceValuePayload(msg.FileName, policy.StorageLinks.Payload.Download, msg.MediaType);
            msg.TrustedDataFormat.SetEncryptionInformation(msg.WrappedKeyInfo.WrappedKeyIV, msg.WrappedKeyInfo.WrappedKey, msg.WrappedKeyInfo.RemoteKeyIV, policy.Uuid);

            _log.Debug("Uploading encrypted data to cloud storage...");
            // Upload has to follow registration because the upload URL only exists on the returned
            // policy.
            await _httpClient.UploadDataAsync(policy.StorageLinks.Payload.Upload, encrypt.Msg.cipherBytes).ConfigureAwait(false);

            return msg.TrustedDataFormat;
        }

        /// <summary>
        /// Files run with GCM on and are packaged locally as a zip holding manifest.xml and
        /// 0.payload, with no upload of the payload. Empty file bytes are rejected, unlike
        /// attachments.
        /// </summary>
        public async Task<GeneratedFileResult> CreateFileTdf(FileData fileData, string policyOwner, Config config, PolicyData policyData)
        {
            SwitchGcm(newValue: true);

            fileData.ThrowIfNull(nameof(fileData));
            fileData.FileBytes.ThrowIfNullOrEmpty("fileData.FileBytes");
            fileData.FileName.ThrowIfNullOrEmpty("fileData.FileName");

            var mimeType = GetMimeTypeByFileName(fileData.FileName);
            _log.DebugFormat("Creating TDF file: {0} {1} {2}bytes", fileData.FileName, mimeType, fileData.FileBytes.Length);

            var msg = new CreateTdfReferencePayloadAndRegisterMsg<TdfFileV2>
            {
                FileName = fileData.FileName,
                MediaType = mimeType,
                Payload = fileData.FileBytes
            };

            _log.Debug("Generating encryption keys...");
            var generateKeys = new GeneratePayloadKeyAndEncryptFileWithPolicyKey();
            if (!string.IsNullOrEmpty(config.OrganizationPublicKey))
            {
                generateKeys.PublicKeyOverride = config.OrganizationPublicKey;
                generateKeys.PublicKeyFingerprintOverride = config.OrganizationPublicKeyFingerPrint;
            }

            generateKeys.Process(msg);

            _log.Debug("Encrypting...");
            var encrypt = new Encrypt();
            encrypt.Msg.Key = msg.Key;
            encrypt.Msg.IV = msg.WrappedKeyInfo.WrappedKeyIV;
            encrypt.Msg.plainBytes = msg.Payload;
            encrypt.Execute();

            // The ciphertext was already produced above, so overwriting msg.Payload here does not
            // change the bytes stored in 0.payload. A fresh 2048-bit RSA pair is made, its public
            // key is posted for the file owner, and the AES key is RSA-encrypted into msg.Payload
            // and cleared from msg.Key.
            if (!string.IsNullOrEmpty(config.OrganizationPublicKey))
            {
                // Uses virtu application certificate to encrypt the TDF key and embedded fileKeyAccessObject to the TDF.
                using (var crypto = new RsaCryptoProvider(keyLength: 2048))
                {
                    var arbitraryPublicKey = crypto.GetPemEncodedPublicKey();
                    // Blocks synchronously on the post inside this async method; the key must be
                    // stored before the policy referencing its fingerprint is registered.
                    _httpClient.PostPublicKeyToAccounts(fileData.FileOwnerEmail, arbitraryPublicKey, CancellationToken.None).Wait();
                    msg.Payload = crypto.Encrypt(msg.Key);
                    msg.Key = null;
                    // There is currently one key in the policy which holds the organization public key.
                    msg.Policy.Keys.First().Details.PublicKeyFingerprint = crypto.GetPublicKeyFingerprint();
                }
            }

            _log.Debug("Registering policy with Torletra...");
            // The owner comes first, followed by any recipients, with no de-duplication; for
            // example, owner a@x and recipients [b@x, a@x] give [a@x, b@x, a@x].
            var policyOwners = new List<string> { policyOwner };
            if (fileData.FileRecipients?.Any() == true)
            {
                policyOwners.AddRange(fileData.FileRecipients);
            }

            msg.Policy.Owner = policyOwner;
            msg.Policy.DisplayName = fileData.FileName;
            msg.Policy.SimplePolicy.State = StateOption.Active;
            msg.Policy.SimplePolicy.IsManaged = false;
            msg.Policy.SimplePolicy.EmailUsers = policyOwners;
            msg.Policy.SimplePolicy.Authorizations = policyData?.Authorizations;
            msg.Policy.SimplePolicy.ActiveBegin = policyData?.StartDateTimeStr;
            msg.Policy.SimplePolicy.ActiveEnd = policyData?.EndDateTimeStr;
            
            var policy = await _httpClient.CreatePolicyAsync(msg.Policy, CancellationToken.None, config.DefaultPolicyOwnerSmtpAddress).ConfigureAwait(false);
            // The payload reference points at the zip entry name added below rather than a storage
            // URL, so the manifest and entry name must stay in sync.
            msg.TrustedDataFormat.SetReferenceValuePayload(msg.FileName, "file:///0.payload", msg.MediaType);
            msg.TrustedDataFormat.SetFileEncryptionInformation(msg.WrappedKeyInfo.WrappedKeyIV, msg.WrappedKeyInfo.WrappedKey, msg.WrappedKeyInfo.RemoteKeyIV, policy.Uuid);

            // Entries are stored without compression.
            var tdfZipFile = new ZipFile() { CompressionLevel = Ionic.Zlib.CompressionLevel.None };
            using (tdfZipFile)
            {
                string fileTags = null;
                tdfZipFile.AddEntry("manifest.xml", msg.TrustedDataFormat.SerializeToString(System.Xml.Formatting.None));
                tdfZipFile.AddEntry("0.payload", encrypt.Msg.cipherBytes);

                using (var outStream = new MemoryStream())
                {
                    // Save must finish before ToArray so the returned bytes hold the complete
                    // archive.
                    tdfZipFile.Save(outStream);
                    // Search tokens are built only when a search key is configured; if no
                    // extractor matches the file name, the null text is passed on to the token
                    // generator.
                    if (config.EncryptedSearchKeyBytes != null)
                    {
                        fileTags = IndexableTextTokensGenerator.GenerateSearchTokens(TextExtractorFactory.GetTextExtractor(fileData.FileName)?.ExtractText(fileData.FileBytes), config.EncryptedSearchKeyBytes);
                    }

                    // The tags stay null when there is no search key; the hex-encoded key is
                    // returned as configured either way.
                    return new GeneratedFileResult(outStream.ToArray(), fileTags, config.EncryptedSearchKeyHexEncoded);
                }
            }
        }

        /// <summary>
        /// Copies sender, body, subject and recipients from the context into msg, runs
        /// CreateEmailTdf and returns msg.FinalHtmlBody as left by that run.
        /// </summary>
        public async Task<string> GenerateEncryptedHtmlBody(EmailContext context, ProcessSecureContainersOutlookSendMsg msg, Config config)
        {
            SwitchGcm(newValue: false);

            msg.SenderSmtpAddress = context.SenderAddr;
            msg.OriginalHtmlBody = context.HtmlBody;
            // An empty subject becomes "Empty Subject", which later also serves as the TDF file
            // name and policy display name.
            msg.Subject = !string.IsNullOrEmpty(context.Subject) ? context.Subject : "Empty Subject";
            msg.SmtpAddresses = context.AllRecipientAddrs.Distinct(StringComparer.OrdinalIgnoreCase).ToList(); // Must include BCC recipients because Torletra Policy is only evaluated by microtdfjs/link processing. If an email recipient is BCC'd and excluded here they wouldn't be allowed to open the link and read the email content in microtdfjs.
            // The link metadata that every reader of the link decrypts lists the recipients without
            // the BCC addresses, so hidden recipients stay hidden.
            msg.SmtpAddressesExcludingBcc = msg.SmtpAddresses.Except(context.BccAddrs, StringComparer.OrdinalIgnoreCase).ToList();
            // Counted before de-duplication, so three addresses with one repeat give
            // RecipientCount 3 but only two SmtpAddresses.
            msg.RecipientCount = context.AllRecipientAddrs.Count;
            msg.AttachmentCount = context.Attachments.Count;
            await CreateEmailTdf(msg, config).ConfigureAwait(false);

            return msg.FinalHtmlBody;
        }

        /// <summary>
        /// Thin pass-through to the HTTP client with no cancellation.
        /// </summary>
        public async Task<OrginizationKeys> GetOrganizationKeys(string email) =>
            await _httpClient.GetOrganizationKeys(email, CancellationToken.None);

        public async Task<string> GetSearchKey() =>
            await _httpClient.GetSearchKey(CancellationToken.None);

        /// <summary>
        /// Replaces the whole ClientConfig only when the flag differs. The new config sets just
        /// this feature, so other features take whatever a fresh ClientConfigResponse holds.
        /// </summary>
        private void SwitchGcm(bool newValue)
        {
            if (ApplicationContext.ClientConfig.MessageIntegrityAes256Gcm != newValue)
            {
                ApplicationContext.ClientConfig = new ClientConfig(new TorletraAccounts.v2.Data.ClientConfigResponse()
                {
                    Features = new TorletraAccounts.v2.Data.ClientConfigFeatures()
                    {
                        MessageIntegrityAes256Gcm = newValue
                    }
                });
            }
        }

        /// <summary>
        /// Order matters: the policy must be registered and msg.CreateTdfMsg set before the link is
        /// built. The link step also appends attachment chips to the parsed body, and only after
        /// that is the body read and encrypted into the embedded payload.
        /// </summary>
        private async Task CreateEmailTdf(ProcessSecureContainersOutlookSendMsg msg, Config config)
        {
            var parseHtml = new ParseHtml();
            parseHtml.Msg.Html = msg.OriginalHtmlBody;
            parseHtml.Execute();

            msg.ParseHtmlMsg = parseHtml.Msg;
            msg.EmailTemplate = TorletraApisResources.GetMustacheTemplate();
            msg.EmailTemplateInfo = EmailTemplateManager.Instance.GetTemplateInfo(msg.EmailTemplate);
            var createTdfMsg = new CreateTdfWithBase64PayloadAndRegisterMsg();

            // Build TDF with no actual payload
            var generateKeyAndIVForAES256 = new GenerateRandomKeyAndIVForAES256();
            var encryptMsg = new EncryptMsg();
            // This one key and IV feed the TDF IV, the policy keys, createTdfMsg.Key and, later,
            // the embedded body encryption.
            generateKeyAndIVForAES256.Process(encryptMsg);

            createTdfMsg.Policy.Type = "email";
            createTdfMsg.TrustedDataFormat.SetIV(encryptMsg.IV);
            // Builds the policy key entries from this AES key together with the organization
            // public key and fingerprint.
            createTdfMsg.Policy.Keys = Utils.GeneratePolicyKeysProperty(encryptMsg.Key, config.OrganizationPublicKey, config.OrganizationPublicKeyFingerPrint);
            createTdfMsg.Key = encryptMsg.Key;
            createTdfMsg.Policy.Owner = msg.SenderSmtpAddress;
            createTdfMsg.FileName = msg.Subject;
            createTdfMsg.Policy.DisplayName = createTdfMsg.FileName;
            createTdfMsg.Policy.SimplePolicy.EmailUsers = msg.SmtpAddresses;
            createTdfMsg.Policy.SimplePolicy.ActiveBegin = msg.PolicyExpirations?.Item1;
            createTdfMsg.Policy.SimplePolicy.ActiveEnd = msg.PolicyExpirations?.Item2;
            createTdfMsg.Policy.SimplePolicy.Authorizations = msg.PolicyAuthorizations;
            // Child policies come from the configured policy rather than the context.
            createTdfMsg.Policy.Children = msg.ConfigPolicy.Children;
            createTdfMsg.Policy.SimplePolicy.State = StateOption.Active;
            createTdfMsg.Policy.ClientInfo = new ClientInfo()
            {
                Platform = "data_migration_library",
                PersonalIntro = new PersonalIntro()
                {
                    Type = "default",
                    IsModified = false
                }
            };
            // Campaign and template IDs are set only when the template lookup returned info;
            // otherwise they are left unset, and the link gets empty values for them.
            if (msg.EmailTemplateInfo != null)
            {
                createTdfMsg.Policy.ClientInfo.CampaignId = msg.EmailTemplateInfo.CampaignId;
                createTdfMsg.Policy.ClientInfo.TemplateId = msg.EmailTemplateInfo.TemplateId;
            }

            var policy = await _httpClient.CreatePolicyAsync(createTdfMsg.Policy, CancellationToken.None, config.DefaultPolicyOwnerSmtpAddress).ConfigureAwait(false);
            createTdfMsg.TrustedDataFormat.PolicyUUID = policy.Uuid;
            // Must be assigned before GenerateMicroTdfLinkVersion2, which reads the key, IV,
            // policy and storage links through msg.CreateTdfMsg.
            msg.CreateTdfMsg = createTdfMsg;

            // Create uTDF link
            msg.MicroTdfUrl = await GenerateMicroTdfLinkVersion2(msg);

            // Encrypt HTML email body
            createTdfMsg.Payload = msg.ParseHtmlMsg.ParsedHtmlDocument.DocumentNode.SelectSingleNode("//body").InnerHtml;

            // Reuses encryptMsg, so the embedded body is encrypted with the same key and IV that
            // the policy protects.
            var encrypyHtmlBody = new Encrypt()
            {
                Msg = encryptMsg
            };

            encrypyHtmlBody.Msg.plainBytes = Encoding.UTF8.GetBytes(msg.CreateTdfMsg.Payload);
            encrypyHtmlBody.Execute();
            // Unlike the uploaded copy, this copy of the body travels inside the TDF itself as
            // base64.
            createTdfMsg.TrustedDataFormat.SetBase64Payload(encrypyHtmlBody.Msg.cipherBytes, true, msg.CreateTdfMsg.FileName, msg.CreateTdfMsg.MediaType);


            new SerializeTdfToBase64AndCreateFinalHtml().Process(msg);
        }

        /// <summary>
        /// Makes two random key/IV pairs, one for the body and one for a metadata record. The body
        /// key is encrypted under the email TDF key and placed in a small TDFv2 XML stored in the
        /// metadata. The metadata key and IV go into the link, so a link holder can read the
        /// metadata but still needs the policy-protected key to reach the body.
        /// </summary>
        private async Task<string> GenerateMicroTdfLinkVersion2(ProcessSecureContainersOutlookSendMsg msg)
        {
            // The timestamp is UTC in an ISO-8601 form ending in Z, and BCC addresses are left out
            // of the recipients.
            var metadataEntry = new TDF_V2_Metadata
            {
                SenderEmail = msg.SenderSmtpAddress,
                SentDateTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                Subject = msg.Subject,
                Recipients = msg.SmtpAddressesExcludingBcc.ToList(),
            };

            // Encrypt and save HTML message body
            var encryptMessageBody = new Encrypt();
            var encryptMetadata = new Encrypt();
            var generateKeyAndIVForAES256 = new GenerateRandomKeyAndIVForAES256();
            // Each Process call fills its message with its own random pair, so the body and
            // metadata keys differ.
            generateKeyAndIVForAES256.Process(encryptMessageBody.Msg);
            generateKeyAndIVForAES256.Process(encryptMetadata.Msg);

            var encryptKeyForMicroTdfLink = new Encrypt();
            encryptKeyForMicroTdfLink.Msg.Key = msg.CreateTdfMsg.Key;
            // Uses the IV stored in the TDF by SetIV in CreateEmailTdf together with the TDF key
            // to wrap the body key.
            encryptKeyForMicroTdfLink.Msg.IV = msg.CreateTdfMsg.TrustedDataFormat.GetIV();
            encryptKeyForMicroTdfLink.Msg.plainBytes = encryptMessageBody.Msg.Key;
            encryptKeyForMicroTdfLink.Execute();

            var tdfEmailBody = new TDFv2();
            tdfEmailBody.SetEncryptionInformation(
                iv: encryptMessageBody.Msg.IV,
                encryptedPayload: encryptKeyForMicroTdfLink.Msg.cipherBytes,
                remoteKeyIV: encryptKeyForMicroTdfLink.Msg.IV,
                policyUuid: msg.CreateTdfMsg.Policy.Uuid);
            // The body is referenced by its storage download URL, with media type text/html.
            tdfEmailBody.SetReferenceValuePayload(msg.Subject, msg.CreateTdfMsg.Policy.StorageLinks.Payload.Download, "text/html");

            // The metadata records where the wrapped key can be resolved, plus the serialized XML
            // needed to unwrap the body key.
            var wrappedKeyInfo = tdfEmailBody.GetWrappedKeyInfo();
            metadataEntry.ContractUri = wrappedKeyInfo.RemoteKeyUri;
            metadataEntry.Email = tdfEmailBody.SerializeToString(System.Xml.Formatting.None);

            // Base64Key|IV
            var uTdfLink = string.Format(
                microTdfV2EndpointFormat,
                msg.EmailTemplateInfo != null ? WebUtility.UrlEncode(msg.EmailTemplateInfo.CampaignId) : string.Empty,
                msg.EmailTemplateInfo != null ? WebUtility.UrlEncode(msg.EmailTemplateInfo.TemplateId) : string.Empty,
                WebUtility.UrlEncode(msg.SenderSmtpAddress),
                WebUtility.UrlEncode(msg.CreateTdfMsg.Policy.Uuid),
                WebUtility.UrlEncode(msg.CreateTdfMsg.Policy.StorageLinks.Metadata.Download),
                WebUtility.UrlEncode(Convert.ToBase64String(encryptMetadata.Msg.Key)),
                WebUtility.UrlEncode(Convert.ToBase64String(encryptMetadata.Msg.IV)));

            // Chips are appended to the shared parsed document, so they also appear in the body
            // that CreateEmailTdf encrypts after this method returns.
            var templateBodyNode = msg.ParseHtmlMsg.ParsedHtmlDocument.DocumentNode.SelectSingleNode("//body");
            // With no chips, metadataEntry.Attachments stays unset rather than becoming an empty
            // list.
            if (msg.AttachmentChipInfos != null && msg.AttachmentChipInfos.Count > 0)
            {
                metadataEntry.Attachments = new List<string>(msg.AttachmentChipInfos.Count);
                foreach (var node in msg.AttachmentChipInfos)
                {
                    var imageName = AttachmentChipInfo.GetImageNameFromFileName(node.FileName, false);
                    // On a missing image the value stays null, and String.Replace with null
                    // removes the {{ATTACHMENTIMAGEBASE64}} placeholder.
                    Lookups.ImageToBase64Map.TryGetValue(imageName, out var imageBase64);
                    metadataEntry.Attachments.Add(node.TdfXml);
                    // The "&a=" suffix lands inside the link's fragment, since the link already
                    // contains "#v=2.0.0&..."; for example, the link becomes "...&di=IV&a=ID".
                    var attachmentChipHtml = TorletraApisResources.GetAttachmentChipHtml()
                        .Replace("{{FILENAME}}", WebUtility.HtmlEncode(node.FileName))
                        .Replace("{{FILESIZE}}", node.FileSizeFormatted)
                        .Replace("{{TDOID}}", WebUtility.HtmlEncode(node.TdoIdentifier))
                        .Replace("{{RCALINK}}", uTdfLink + "&a=" + node.TdoIdentifier)
                        .Replace("{{ATTACHMENTIMAGEBASE64}}", imageBase64);
                    templateBodyNode.AppendChild(HtmlNode.CreateNode(attachmentChipHtml));
                }
            }

            // Encrypted after the chips are appended, so the uploaded body includes them.
            var htmlBodyBytes = Encoding.UTF8.GetBytes(templateBodyNode.InnerHtml);
            encryptMessageBody.Msg.plainBytes = htmlBodyBytes;
            encryptMessageBody.Execute();
            var htmlBodyCipherBytes = encryptMessageBody.Msg.cipherBytes;

            // The metadata is serialized as compact JSON before its own AES encryption.
            var metadataEntryBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(metadataEntry, Newtonsoft.Json.Formatting.None));
            encryptMetadata.Msg.plainBytes = metadataEntryBytes;
            encryptMetadata.Execute();
            var metadataCipherBytes = encryptMetadata.Msg.cipherBytes;

            // Upload TDF and Metadata
            await _httpClient.UploadDataAsync(msg.CreateTdfMsg.Policy.StorageLinks.Payload.Upload, htmlBodyCipherBytes);
            // The body goes to the payload link and the metadata to the metadata link; the
            // returned URL is useful only once both uploads have completed.
            await _httpClient.UploadDataAsync(msg.CreateTdfMsg.Policy.StorageLinks.Metadata.Upload, metadataCipherBytes);

            return uTdfLink;
        }

        /// <summary>
        /// Lower-cases the name, takes the extension, strips the dot and looks it up. For example,
        /// "Report.PDF" becomes "pdf" and resolves through Lookups.MimeTypes, while "README" or an
        /// unknown extension falls back to application/octet-stream.
        /// </summary>
        private string GetMimeTypeByFileName(string fileName)
        {
            var extension = Path.GetExtension(fileName.ToLower());
            var mimeType = "application/octet-stream";
            if (!string.IsNullOrEmpty(extension))
            {
                if (extension.StartsWith("."))
                {
                    extension = extension.Substring(1, extension.Length - 1);
                }

                if (Lookups.MimeTypes.TryGetValue(extension.ToLower(), out var mimeTypeByFileType))
                {
                    mimeType = mimeTypeByFileType;
                }
            }

            return mimeType;
        }
    }
}
