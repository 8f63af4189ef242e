/*
 * Carries the general PST export options as a mutable bag of values: archive naming, an archive
 * label, an encoding name, two string lists and five boolean switches. Every property reads and
 * writes its own private field directly, with no checks, conversions or side effects. Any rule
 * about allowed values has to be enforced by whoever fills or reads the object. After the
 * parameterless constructor, all switches are false, both lists and both strings are null, and the
 * naming field holds default(PstArchiveNaming).
 */
using System.Collections.Generic;

using mireza.Migration.Core;


namespace PoweredBy.Domain.ConfigurationModels
{
    public class PstExportSettings
    {
        private PstArchiveNaming pst_Archive_Naming;
        private bool pst_IncludeFolderWithMissingContainerClass;
        private string archiveLabel;
        private List<string> pst_SpecialFolderNames;
        private bool pst_ReplaceAddresses;
        private bool pst_AutoGenMissingMessageIds;
        private bool pst_AllowDrafts;
        private List<string> pst_ExcludedItemTypes;
        private string pst_Encoding;
        private bool pst_AllowDuplicateMessages;

        public PstExportSettings()
        {}

        /// <summary>
        /// Returns whatever was last assigned. The naming is never derived from the label or from
        /// any other field in this class.
        /// </summary>
        public PstArchiveNaming PstArchiveNaming
        {
            get
            {
                return pst_Archive_Naming;
            }
            set
            {
                pst_Archive_Naming = value;
            }
        }

        public bool PstIncludeFolderWithMissingContainerClass
        {
            get
            {
                return pst_IncludeFolderWithMissingContainerClass;
            }
            set
            {
                pst_IncludeFolderWithMissingContainerClass = value;
            }
        }

        public string PstArchiveLabel
        {
            get
            {
                return archiveLabel;
            }
            set
            {
                archiveLabel = value;
            }
        }

        /// <summary>
        /// The list is kept by reference, so the getter returns the very instance that was
        /// assigned, and edits made through either reference change these settings. Until a list is
        /// assigned, the getter returns null, so callers that iterate it need a null check.
        /// </summary>
        public List<string> PstSpecialFolderNames
        {
            get
            {
                return pst_SpecialFolderNames;
            }
            set
            {
                pst_SpecialFolderNames = value;
            }
        }

        public bool PstReplaceAddresses
        {
            get
            {
                return pst_ReplaceAddresses;
            }
            set
            {
                pst_ReplaceAddresses = value;
            }
        }

        public bool PstAutoGenMissingMessageIds
        {
            get
            {
                return pst_AutoGenMissingMessageIds;
            }
            set
            {
                pst_AutoGenMissingMessageIds = value;
            }
        }

        public bool PstAllowDrafts
        {
            get
            {
                return pst_AllowDrafts;
            }
            set
            {
                pst_AllowDrafts = value;
            }
        }

        public List<string> PstExcludedItemTypes
        {
            get
            {
                return pst_ExcludedItemTypes;
            }
            set
            {
                pst_ExcludedItemTypes = value;
            }
        }

        /// <summary>
        /// The encoding is kept as a raw string. Nothing here parses it or checks that it names a
        /// known encoding.
        /// </summary>
        public string PstEncoding
        {
            get
            {
                return pst_Encoding;
            }
            set
            {
                pst_Encoding = value;
            }
        }
        public bool PstAllowDuplicateMessages
        {
            get
            {
                return pst_AllowDuplicateMessages;
            }
            set
            {
                pst_AllowDuplicateMessages = value;
            }
        }
    }
}
