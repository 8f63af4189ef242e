// Stand-in for the Torletra client SDK: the pipeline messages and filters that build and encrypt TDFs and the secure e-mail body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Torletra.Apis;
using Torletra.Models;
using Torletra.Pipelines.Messages;
using TorletraAcm.TDF;
using TorletraAcm.v2.Data;

namespace Torletra.Pipelines.Filters
{
    public interface IFilter<in T>
    {
        void Process(T message);
    }

    public interface IAsyncFilter<in T>
    {
        Task ProcessAsync(T message);
    }
}

namespace Torletra.Pipelines.Messages
{
    /// <summary>Key, IVs and text of one AES step.</summary>
    public class EncryptMsg
    {
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        public byte[] plainBytes { get; set; }
        public byte[] cipherBytes { get; set; }
    }

    /// <summary>The payload key wrapped under the policy key, with the IVs used.</summary>
    public class WrappedKeyInfo
    {
        public byte[] WrappedKey { get; set; }
        public byte[] WrappedKeyIV { get; set; }
        public byte[] RemoteKeyIV { get; set; }
        public string RemoteKeyUri { get; set; }
    }

    /// <summary>What a TDF is built from: the payload, its keys, the policy to register and the TDF itself.</summary>
    public class CreateTdfMsg<T> where T : TDFv2, new()
    {
        public string FileName { get; set; }
        public string MediaType { get; set; }
        public byte[] Payload { get; set; }
        public byte[] Key { get; set; }
        public WrappedKeyInfo WrappedKeyInfo { get; set; }
        public UserSetting SenderUserSetting { get; set; }
        public Policy Policy { get; set; } = new Policy();
        public T TrustedDataFormat { get; set; } = new T();
    }

    /// <summary>A TDF whose payload sits in storage and is only referenced by link.</summary>
    public class CreateTdfReferencePayloadAndRegisterMsg<T> : CreateTdfMsg<T> where T : TDFv2, new()
    {
    }

    /// <summary>A TDF that carries its (HTML) payload inline, base64-encoded.</summary>
    public class CreateTdfWithBase64PayloadAndRegisterMsg
    {
        public string FileName { get; set; }
        public string MediaType { get; set; } = "text/html";
        public string Payload { get; set; }
        public byte[] Key { get; set; }
        public Policy Policy { get; set; } = new Policy();
        public TDFv2 TrustedDataFormat { get; set; } = new TDFv2();
    }
}

namespace Torletra.Pipelines.Filters.Encrypt
{
    using Torletra.Pipelines.Filters;

    /// <summary>Fresh random AES-256 key (32 bytes) and IV (16 bytes).</summary>
    public class GenerateRandomKeyAndIVForAES256 : IFilter<EncryptMsg>
    {
        public void Process(EncryptMsg message)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                var key = new byte[32];
                var iv = new byte[16];
                rng.GetBytes(key);
                rng.GetBytes(iv);
                message.Key = key;
                message.IV = iv;
            }
        }
    }

    /// <summary>AES-256 of Msg.plainBytes under Msg.Key: CBC with PKCS7 and Msg.IV, or GCM (12-byte nonce
    /// from the IV, 128-bit tag appended) when the client config asks for message integrity.</summary>
    public class Encrypt
    {
        public EncryptMsg Msg { get; set; } = new EncryptMsg();

        public void Execute()
        {
            if (Msg.Key == null) throw new InvalidOperationException("No key to encrypt with.");
            if (Msg.IV == null)
            {
                Msg.IV = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(Msg.IV);
            }
            var plain = Msg.plainBytes ?? new byte[0];
            if (ApplicationContext.ClientConfig.MessageIntegrityAes256Gcm)
            {
                var nonce = new byte[12];
                Array.Copy(Msg.IV, nonce, Math.Min(12, Msg.IV.Length));
                var gcm = new GcmBlockCipher(new AesEngine());
                gcm.Init(true, new AeadParameters(new KeyParameter(Msg.Key), 128, nonce));
                var output = new byte[gcm.GetOutputSize(plain.Length)];
                var length = gcm.ProcessBytes(plain, 0, plain.Length, output, 0);
                gcm.DoFinal(output, length);
                Msg.cipherBytes = output;
                return;
            }
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Msg.Key;
                aes.IV = Msg.IV;
                using (var encryptor = aes.CreateEncryptor())
                    Msg.cipherBytes = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }
    }
}

namespace Torletra.Pipelines.Filters.CreateTdfVersion2AndRegister
{
    using Torletra.Pipelines.Filters;
    using Torletra.Pipelines.Filters.Encrypt;

    /// <summary>Makes the payload key and IV, wraps the key under a second (policy) key, and writes the
    /// policy keys block for the organization key (override first, else the sender's settings).</summary>
    public class GeneratePayloadKeyAndEncryptWithPolicyKey : IFilter<CreateTdfMsg<TDFv2>>
    {
        public string PublicKeyOverride { get; set; }
        public string PublicKeyFingerprintOverride { get; set; }

        public void Process(CreateTdfMsg<TDFv2> message)
        {
            var payloadKey = new EncryptMsg();
            var wrap = new Encrypt();
            var generate = new GenerateRandomKeyAndIVForAES256();
            generate.Process(payloadKey);
            generate.Process(wrap.Msg);
            wrap.Msg.plainBytes = payloadKey.Key;
            wrap.Execute();
            message.WrappedKeyInfo = new WrappedKeyInfo
            {
                RemoteKeyIV = wrap.Msg.IV,
                WrappedKeyIV = payloadKey.IV,
                WrappedKey = wrap.Msg.cipherBytes
            };
            message.Policy.Type = "file";
            message.Key = wrap.Msg.Key;
            message.Policy.Keys = !string.IsNullOrEmpty(PublicKeyOverride)
                ? Util.Utils.GeneratePolicyKeysProperty(message.Key, PublicKeyOverride, PublicKeyFingerprintOverride)
                : Util.Utils.GeneratePolicyKeysProperty(message.Key, message.SenderUserSetting);
        }
    }
}

namespace Torletra.Pipelines
{
    public class ParseHtmlMsg
    {
        public string Html { get; set; }
        public HtmlDocument ParsedHtmlDocument { get; set; }
    }

    /// <summary>Parses the HTML body; a fragment without html/body is wrapped so that //body exists.</summary>
    public class ParseHtml
    {
        public ParseHtmlMsg Msg { get; set; } = new ParseHtmlMsg();

        public void Execute()
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(Msg.Html ?? string.Empty);
            if (doc.DocumentNode.SelectSingleNode("//body") == null)
                doc.LoadHtml("<html><head></head><body>" + (Msg.Html ?? string.Empty) + "</body></html>");
            Msg.ParsedHtmlDocument = doc;
        }
    }

    /// <summary>The state of one secure e-mail as it goes through the pipeline.</summary>
    public class ProcessSecureContainersOutlookSendMsg
    {
        public string SenderSmtpAddress { get; set; }
        public string OriginalHtmlBody { get; set; }
        public string Subject { get; set; }
        public List<string> SmtpAddresses { get; set; }
        public List<string> SmtpAddressesExcludingBcc { get; set; }
        public int RecipientCount { get; set; }
        public int AttachmentCount { get; set; }
        public Tuple<string, string> PolicyExpirations { get; set; }
        public IList<string> PolicyAuthorizations { get; set; }
        public Policy ConfigPolicy { get; set; }
        public List<AttachmentChipInfo> AttachmentChipInfos { get; set; }
        public ParseHtmlMsg ParseHtmlMsg { get; set; }
        public string EmailTemplate { get; set; }
        public EmailTemplateInfo EmailTemplateInfo { get; set; }
        public CreateTdfWithBase64PayloadAndRegisterMsg CreateTdfMsg { get; set; }
        public string MicroTdfUrl { get; set; }
        public string FinalHtmlBody { get; set; }
    }

    /// <summary>Fills the e-mail template: the reader link, sender and subject, and the base64 TDF of the
    /// encrypted body in a hidden block, giving the final HTML body.</summary>
    public class SerializeTdfToBase64AndCreateFinalHtml
    {
        public void Process(ProcessSecureContainersOutlookSendMsg msg)
        {
            var tdfXml = msg.CreateTdfMsg.TrustedDataFormat.SerializeToString(System.Xml.Formatting.None);
            var tdfBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(tdfXml));
            msg.FinalHtmlBody = (msg.EmailTemplate ?? TorletraApisResources.GetMustacheTemplate())
                .Replace("{{MICROTDFURL}}", WebUtility.HtmlEncode(msg.MicroTdfUrl ?? string.Empty))
                .Replace("{{SENDER}}", WebUtility.HtmlEncode(msg.SenderSmtpAddress ?? string.Empty))
                .Replace("{{SUBJECT}}", WebUtility.HtmlEncode(msg.Subject ?? string.Empty))
                .Replace("{{TDF}}", tdfBase64);
        }
    }
}
