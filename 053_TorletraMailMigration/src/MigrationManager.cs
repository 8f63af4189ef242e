using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using log4net;
using Torletra.Apis;
using Torletra.MailMigration.Exceptions;
using Torletra.MailMigration.Log;
using Torletra.MailMigration.Models;
using Torletra.Pipelines;
using TorletraAcm.v2.Data;

namespace Torletra.MailMigration
{
    /// <summary>
    /// Turns one migrated message into its Torletra-protected form: the attachments become TDFs
    /// stored under their own policies, the body is replaced by the secure-reader HTML of
    /// TdfHelper, and the message is returned as MIME bytes. Messages whose sender and destination
    /// are both outside the migration domains are returned unchanged.
    /// </summary>
    public class MigrationManager
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(MigrationManager)) ?? new NullLogger();
        private readonly object _lock = new object();
        private Config _config;
        private ITdfHelper _tdfHelper;
        private ChilkatLoader _chilkatLoader;
        private bool _organizationKeyChecked;

        public MigrationManager(Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            UpdateConfig(config);
        }

        /// <summary>
        /// Takes new settings; the HTTP client and the mail parser are built again from them on the
        /// next message.
        /// </summary>
        public void UpdateConfig(Config config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            if (string.IsNullOrEmpty(config.MigrationAcmHostName) || string.IsNullOrEmpty(config.MigrationAccountsHostName))
                throw new TorletraFatalException("The Torletra key server and accounts host names are required.");
            if (!string.IsNullOrEmpty(config.EncryptedSearchKeyHexEncoded))
                config.EncryptedSearchKeyBytes = HexToBytes(config.EncryptedSearchKeyHexEncoded);
            lock (_lock)
            {
                _config = config;
                _tdfHelper = new TdfHelper(new TorletraHttpClient(config));
                _chilkatLoader = new ChilkatLoader(config.ChilKatAssemblyFileNameOverride);
                _organizationKeyChecked = false;
            }
        }

        public async Task<GeneratedResult> GenerateTorletraEmail(byte[] content, string destinationEmailAddress)
        {
            if (content == null || content.Length == 0)
                throw new ArgumentException("The message content is empty.", nameof(content));

            Config config;
            ITdfHelper tdfHelper;
            ChilkatLoader loader;
            lock (_lock)
            {
                config = _config;
                tdfHelper = _tdfHelper;
                loader = _chilkatLoader;
            }

            var email = (Chilkat.Email)loader.CreateEmailType();
            if (!email.SetFromMimeBytes(content))
                throw new TorletraFatalException("The message could not be read as MIME.");

            var sender = !string.IsNullOrEmpty(config.DebugOverrideSenderSmtpAddr) ? config.DebugOverrideSenderSmtpAddr : email.FromAddress;
            if (!InMigrationDomains(config, sender) && !InMigrationDomains(config, destinationEmailAddress))
            {
                _log.DebugFormat("Message from {0} to {1} is outside the migration domains; left as is.", sender, destinationEmailAddress);
                return new GeneratedResult(content, null);
            }

            var searchKey = config.EncryptedSearchKeyHexEncoded;
            if (string.IsNullOrEmpty(searchKey))
                searchKey = await tdfHelper.GetSearchKey().ConfigureAwait(false);

            await CheckOrganizationKey(config, tdfHelper).ConfigureAwait(false);

            var context = new EmailContext
            {
                Subject = email.Subject,
                HtmlBody = email.HasHtmlBody() ? email.GetHtmlBody() : "<html><body><pre>" + WebUtility.HtmlEncode(email.GetPlainTextBody() ?? string.Empty) + "</pre></body></html>",
                SenderAddr = sender,
                AllRecipientAddrs = Recipients(email, config, destinationEmailAddress),
                BccAddrs = Enumerable.Range(0, email.NumBcc).Select(i => email.GetBccAddr(i)).ToList()
            };
            for (var i = 0; i < email.NumAttachments; i++)
                context.Attachments.Add(new EmailAttachment { Name = email.GetAttachmentFilename(i) ?? ("attachment" + i), Data = email.GetAttachmentData(i) });

            var chips = new List<AttachmentChipInfo>();
            foreach (var attachment in context.Attachments)
            {
                var tdf = await tdfHelper.CreateAttachmentTdf(attachment, context, config, new PolicyData()).ConfigureAwait(false);
                chips.Add(new AttachmentChipInfo
                {
                    FileName = attachment.Name,
                    FileSize = attachment.Data.Length,
                    TdoIdentifier = Guid.NewGuid().ToString("N"),
                    TdfXml = tdf.SerializeToString(System.Xml.Formatting.None)
                });
            }

            var msg = new ProcessSecureContainersOutlookSendMsg
            {
                ConfigPolicy = new Policy(),
                AttachmentChipInfos = chips
            };
            var html = await tdfHelper.GenerateEncryptedHtmlBody(context, msg, config).ConfigureAwait(false);

            email.DropAttachments();
            email.SetHtmlBody(html);
            return new GeneratedResult(email.GetMimeBinary(), searchKey);
        }

        /// <summary>
        /// The organization public key given in the settings must be the one the accounts service
        /// holds for the default policy owner; its fingerprint is taken from there.
        /// </summary>
        private async Task CheckOrganizationKey(Config config, ITdfHelper tdfHelper)
        {
            if (_organizationKeyChecked || string.IsNullOrEmpty(config.OrganizationPublicKey))
                return;
            var keys = await tdfHelper.GetOrganizationKeys(config.DefaultPolicyOwnerSmtpAddress).ConfigureAwait(false);
            if (keys == null || string.IsNullOrEmpty(keys.PublicKey) || Normalize(keys.PublicKey) != Normalize(config.OrganizationPublicKey))
                throw new TorletraFatalException("The organization public key does not match the key held by the Torletra accounts service.");
            config.OrganizationPublicKeyFingerPrint = keys.PublicKeyFingerPrint;
            _organizationKeyChecked = true;
        }

        private static List<string> Recipients(Chilkat.Email email, Config config, string destinationEmailAddress)
        {
            var recipients = new List<string>();
            for (var i = 0; i < email.NumTo; i++) recipients.Add(email.GetToAddr(i));
            for (var i = 0; i < email.NumCC; i++) recipients.Add(email.GetCcAddr(i));
            for (var i = 0; i < email.NumBcc; i++) recipients.Add(email.GetBccAddr(i));
            if (!string.IsNullOrEmpty(destinationEmailAddress)) recipients.Add(destinationEmailAddress);
            if (!string.IsNullOrEmpty(config.DebugIncludeRecipientSmtpAddr)) recipients.Add(config.DebugIncludeRecipientSmtpAddr);
            return recipients.Where(r => !string.IsNullOrEmpty(r)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static bool InMigrationDomains(Config config, string address)
        {
            if (string.IsNullOrEmpty(address) || config.MigrationDomains == null)
                return false;
            var at = address.LastIndexOf('@');
            var domain = at >= 0 ? address.Substring(at + 1) : address;
            return config.MigrationDomains.Any(d => string.Equals(d?.Trim().TrimStart('@'), domain, StringComparison.OrdinalIgnoreCase));
        }

        private static string Normalize(string pem) => new string((pem ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());

        private static byte[] HexToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
