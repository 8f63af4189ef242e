/*
 * Describes where importers place stored objects. Each reference holds an object name, URI,
 * content type and metadata, and the pair class groups a content file reference and a JSON
 * metadata reference with a HashedId string.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageContentReference
    {
        public String ObjectName { get; set; }
        public String Uri { get; set; }
        public String ContentType { get; set; }

        public IDictionary<String, String> MetaData { get; set; }
    }

    public class CloudStorageContentReferences
    {
        public String HashedId { get; set; }

        public CloudStorageContentReference File { get; set; }
        public CloudStorageContentReference Json { get; set; }
    }
}
