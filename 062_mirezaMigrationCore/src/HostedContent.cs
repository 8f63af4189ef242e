/*
 * Holds a block of content bytes, its content type and a dictionary of extra named values. Each
 * property reads or replaces its backing field directly, and all three start empty rather than
 * null.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core {

    public class HostedContent {
        Dictionary<string, object> additionalData = new Dictionary<string, object>();

        byte[] contentByteValue = System.Array.Empty<byte>();

        string contentTypeValue = string.Empty;

        public HostedContent() {
        }

        public Dictionary<string, object> AdditionalData {
            get { return additionalData; }
            set { additionalData = value; }
        }

        /// <summary>
        /// The setter stores the caller's array itself, so later changes to that array show through
        /// this property.
        /// </summary>
        public byte[] ContentBytes {
            get { return contentByteValue; }
            set { contentByteValue = value; }
        }

        public string ContentType {
            get { return contentTypeValue; }
            set { contentTypeValue = value; }
        }
    }
}
