/*
 * Holds advanced PST export options as a plain mutable object: a list of extended MAPI property
 * names, a StubArchiveType value, a URI string, an API key string, and retry and timeout integers.
 * Each property reads and writes its backing field directly, with no validation or conversion. A
 * new instance therefore has a null list, null strings, zero integers and the enum default until a
 * caller assigns them.
 */
using System.Collections.Generic;

using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class PstExportAdvancedSettings
    {
        private List<ExtendedMapiPropertyName> pst_ExtendedMapiProperties;
        private StubArchiveType pst_Archive2AnywhereType;
        private string pst_Archive2AnywhereUri;
        private string pst_Archive2AnywhereApiKey;
        private int pst_Archive2AnywhereRetry;
        private int pst_Archive2AnywhereTimeout;

        public PstExportAdvancedSettings()
        {}

        /// <summary>
        /// The setter stores the caller's list reference rather than a copy. The getter returns
        /// that same instance, so adding to the returned list changes these settings directly.
        /// </summary>
        public List<ExtendedMapiPropertyName> PstExtendedMapiProperties
        {
            get
            {
                return pst_ExtendedMapiProperties;
            }
            set
            {
                pst_ExtendedMapiProperties = value;
            }
        }

        public StubArchiveType PstArchive2AnywhereType
        {
            get
            {
                return pst_Archive2AnywhereType;
            }
            set
            {
                pst_Archive2AnywhereType = value;
            }
        }

        public string PstArchive2AnywhereUri
        {
            get
            {
                return pst_Archive2AnywhereUri;
            }
            set
            {
                pst_Archive2AnywhereUri = value;
            }
        }

        public string PstArchive2AnywhereApiKey
        {
            get
            {
                return pst_Archive2AnywhereApiKey;
            }
            set
            {
                pst_Archive2AnywhereApiKey = value;
            }
        }

        public int PstArchive2AnywhereRetry
        {
            get
            {
                return pst_Archive2AnywhereRetry;
            }
            set
            {
                pst_Archive2AnywhereRetry = value;
            }
        }

        /// <summary>
        /// Stays zero until set. Neither this value nor the retry value has a lower or upper bound
        /// here.
        /// </summary>
        public int PstArchive2AnywhereTimeout
        {
            get
            {
                return pst_Archive2AnywhereTimeout;
            }
            set
            {
                pst_Archive2AnywhereTimeout = value;
            }
        }



    }
}
