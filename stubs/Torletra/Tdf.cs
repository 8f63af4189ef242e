// Stand-in for the Torletra client SDK: the Trusted Data Format (TDF v2) manifest, kept as XML-serializable classes.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Torletra.GeneratedClasses.v1_1;
using Torletra.Pipelines.Messages;

namespace Torletra.GeneratedClasses.v1_1
{
    [XmlRoot("TrustedDataObject", Namespace = "urn:us:gov:ic:tdf")]
    public class TrustedDataObjectType
    {
        [XmlAttribute("policyUUID")] public string PolicyUUID { get; set; }

        [XmlArray("EncryptionInformation")]
        [XmlArrayItem("KeyAccess", typeof(KeyAccessType))]
        [XmlArrayItem("EncryptionMethod", typeof(EncryptionMethodType))]
        public object[] EncryptionInformation { get; set; }

        [XmlElement("Base64BinaryPayload", typeof(Base64BinaryPayloadType))]
        [XmlElement("ReferenceValuePayload", typeof(ReferenceValuePayloadType))]
        public object Payload { get; set; }
    }

    public class KeyAccessType
    {
        [XmlElement("RemoteKey", typeof(RemoteKeyType))]
        [XmlElement("WrappedKey", typeof(WrappedKeyType))]
        public object[] Items { get; set; }
    }

    public class RemoteKeyType
    {
        [XmlAttribute] public string protocol { get; set; }
        [XmlAttribute] public string uri { get; set; }
    }

    public class WrappedKeyType
    {
        [XmlElement(DataType = "base64Binary")] public byte[] IV { get; set; }
        [XmlElement(DataType = "base64Binary")] public byte[] Value { get; set; }
    }

    public class EncryptionMethodType
    {
        [XmlAttribute] public string algorithm { get; set; }
        [XmlElement(DataType = "base64Binary")] public byte[] IV { get; set; }
    }

    public class Base64BinaryPayloadType
    {
        [XmlAttribute] public string filename { get; set; }
        [XmlAttribute] public string mediaType { get; set; }
        [XmlAttribute] public bool isEncrypted { get; set; }
        [XmlText(DataType = "base64Binary")] public byte[] Value { get; set; }
    }

    public class ReferenceValuePayloadType
    {
        [XmlAttribute] public string filename { get; set; }
        [XmlAttribute] public string mediaType { get; set; }
        [XmlAttribute] public bool isEncrypted { get; set; } = true;
        [XmlAttribute] public string uri { get; set; }
    }
}

namespace TorletraAcm.TDF
{
    /// <summary>A TDF v2 object: how its payload key is reached (the policy contract on the key server,
    /// the wrapped key), how the payload is encrypted, and the payload itself or a link to it.</summary>
    public class TDFv2
    {
        private const string Cbc = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TrustedDataObjectType));

        protected TrustedDataObjectType _tdo2_0 = new TrustedDataObjectType();

        public string PolicyUUID
        {
            get => _tdo2_0.PolicyUUID;
            set => _tdo2_0.PolicyUUID = value;
        }

        public void SetIV(byte[] iv)
        {
            Method().IV = iv;
        }

        public byte[] GetIV() => Find<EncryptionMethodType>()?.IV;

        public void SetEncryptionInformation(byte[] iv, byte[] encryptedPayload, byte[] remoteKeyIV, string policyUuid)
        {
            PolicyUUID = policyUuid;
            _tdo2_0.EncryptionInformation = new object[]
            {
                new KeyAccessType
                {
                    Items = new object[]
                    {
                        new RemoteKeyType { protocol = "torletra-protocol", uri = Torletra.TorletraServiceUris.AcmUri + "api/policies/" + policyUuid + "/contract" },
                        new WrappedKeyType { IV = remoteKeyIV, Value = encryptedPayload }
                    }
                },
                new EncryptionMethodType { algorithm = Cbc, IV = iv }
            };
        }

        public void SetReferenceValuePayload(string fileName, string uri, string mediaType)
        {
            _tdo2_0.Payload = new ReferenceValuePayloadType { filename = fileName, uri = uri, mediaType = mediaType, isEncrypted = true };
        }

        public void SetBase64Payload(byte[] payload, bool isEncrypted, string fileName, string mediaType)
        {
            _tdo2_0.Payload = new Base64BinaryPayloadType { Value = payload, isEncrypted = isEncrypted, filename = fileName, mediaType = mediaType };
        }

        public WrappedKeyInfo GetWrappedKeyInfo()
        {
            var access = Find<KeyAccessType>();
            var remote = access?.Items?.OfType<RemoteKeyType>().FirstOrDefault();
            var wrapped = access?.Items?.OfType<WrappedKeyType>().FirstOrDefault();
            return new WrappedKeyInfo
            {
                RemoteKeyUri = remote?.uri,
                RemoteKeyIV = wrapped?.IV,
                WrappedKey = wrapped?.Value,
                WrappedKeyIV = GetIV()
            };
        }

        public string SerializeToString(Formatting formatting)
        {
            var sb = new StringBuilder();
            using (var writer = new XmlTextWriter(new StringWriter(sb)) { Formatting = formatting })
            {
                Serializer.Serialize(writer, _tdo2_0);
            }
            return sb.ToString();
        }

        public static TDFv2 Parse(string xml)
        {
            using (var reader = new StringReader(xml))
                return new TDFv2 { _tdo2_0 = (TrustedDataObjectType)Serializer.Deserialize(reader) };
        }

        public byte[] GetBase64Payload() => (_tdo2_0.Payload as Base64BinaryPayloadType)?.Value;

        private T Find<T>() where T : class => _tdo2_0.EncryptionInformation?.OfType<T>().FirstOrDefault();

        private EncryptionMethodType Method()
        {
            var method = Find<EncryptionMethodType>();
            if (method != null) return method;
            method = new EncryptionMethodType { algorithm = Cbc };
            _tdo2_0.EncryptionInformation = (_tdo2_0.EncryptionInformation ?? new object[0]).Concat(new object[] { method }).ToArray();
            return method;
        }
    }
}
