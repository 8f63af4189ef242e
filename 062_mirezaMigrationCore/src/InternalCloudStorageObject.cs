/*
 * Stored-object record whose descriptive values sit mostly in a string-to-string Metadata
 * dictionary that is stored as JSON. Typed helpers read fixed keys from that dictionary: hash,
 * target hash, reference name, compression flag and original object name. OriginalId falls back
 * lazily to the metadata's object name and caches it in _originalId.
 */
using System.Collections.Generic;
using mireza.Common;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace mireza.Migration.Core
{
    public class InternalCloudStorageObject : InternalBase
    {
        public InternalCloudStorageObject()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public InternalCloudStorageObject([NotNull] Configuration configuration, [NotNull] string name) : base(configuration, name)
        {
        }

        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once NotAccessedField.Local
        // ReSharper disable once InconsistentNaming
        private string _originalId = string.Empty;

        [NotNull]
        public string Url { get; set; }

        [NotNull]
        public string ContentType { get; set; }

        [CreateIndex(true)]
        [NotNull]
        public string OriginalId
        {
            get
            {
                // Only an empty cached value triggers the lookup. If the ObjectName key is
                // missing, the field stays empty and the lookup repeats on later reads. Setting
                // the property to empty also makes it revert to the metadata value on the next
                // read.
                if (string.IsNullOrEmpty(_originalId))
                {
                    _originalId = GetOriginalObjectNameFromMetadata() ?? string.Empty;
                }

                return _originalId;
            }
            set { _originalId = value; }
        }

        [NotNull]
        // ReSharper disable once InconsistentNaming
        public long Length
        {
            get;
            set;
        }

        [NotNull]
        [SerializeAs(SerializeAsType.Json)]
        public Dictionary<string, string> Metadata { get; set; }

        [NotNull]
        public string GetHash()
        {
            // nameof yields the plain property names "Hash" and "TargetFileHash", and those are
            // the keys used here.
            return GetMetadata(nameof(InternalDocument.Hash)); // the keys the importers (CloudStorageImporter) write
        }

        [NotNull]
        public string GetTargetFileHash()
        {
            return GetMetadata(nameof(InternalDocument.TargetFileHash));
        }

        [NotNull]
        public string GetRefObjectName()
        {
            return GetMetadata("Content");
        }

        public bool IsCompressed()
        {
            // bool.Parse throws ArgumentNullException when the key is absent. It throws
            // FormatException for any text other than true or false; case is ignored.
            return bool.Parse(GetMetadata("IsCompressed"));
        }

        [CanBeNull]
        public string GetMetadata(string key)
        {
            // A null Metadata dictionary and a missing key both return null. The hash and
            // reference helpers above return that null unchanged.
            if (Metadata != null && Metadata.ContainsKey(key))
            {
                return Metadata[key];
            }

            return null;
        }

        [CanBeNull]
        private string GetOriginalObjectNameFromMetadata()
        {
            return GetMetadata("ObjectName");
        }
    }
}
