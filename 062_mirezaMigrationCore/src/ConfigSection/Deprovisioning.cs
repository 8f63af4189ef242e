/*
 * Holds deprovisioning settings for Google and Office targets: the enable switch, permission and
 * file-type choices, queries, folder and calendar names, and excluded drive folders. It also
 * resolves a standard mail folder name to a target label. Every public property carries
 * DeprovisioningAttribute. MapStandardMailLabel consults the configurable MailMappingLabels first
 * and only then a fixed private default list, so a configured pair overrides the default for the
 * same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using mireza.Common;

namespace mireza.Migration.Core.ConfigSection
{
    public class Deprovisioning
    {
        private bool _enabled;

        private bool _applyPermissions;

        /// <summary>
        /// Starts as an empty list rather than null, as does _mailMappingLabels, so callers can add
        /// to either without creating one first.
        /// </summary>
        private List<string> _excludedDriveFolders = new List<string>();

        private bool _restoreToOriginalFileType;

        private string _googleMappingLabel;

        private bool _googleGmailIncludeSpamTrash;

        private string _googleEmailApiQuery;

        private string _googleDriveApiQuery;

        private string _googleCalendarName;

        private string _googleContactsMappingLabel;

        private string _googleDocumentsFolderName;

        private string _officeMailFolderName;
        private string _officeMailQuery;
        private string _officeCalendarFolderName;
        private string _officeContactsFolderName;
        private string _officeDriveFolderName;

        private bool _officeDriveOnlyShared;

        private List<NameValueStringPair> _mailMappingLabels = new List<NameValueStringPair>();

        /// <summary>
        /// Built-in folder-to-label pairs; no property exposes this list, so a default can only be
        /// changed here or overridden through MailMappingLabels. Two source names can share a
        /// target, for example "deleteditems" and "Bin" both give "TRASH".
        /// </summary>
        private List<NameValueStringPair> _standardMailMappingLabels = new List<NameValueStringPair>()
        {
            new NameValueStringPair()
            {
                Name = "inbox", Value = "INBOX"
            },
            new NameValueStringPair()
            {
                Name = "sentitems", Value = "SENT"
            },
            new NameValueStringPair()
            {
                Name = "drafts", Value = "DRAFT"
            },
            new NameValueStringPair()
            {
                Name = "deleteditems", Value = "TRASH"
            },
            new NameValueStringPair()
            {
                Name = "junkemail", Value = "SPAM"
            },
            new NameValueStringPair()
            {
                Name = "Bin", Value = "TRASH"
            },
            new NameValueStringPair()
            {
                Name = "Sent", Value = "SENT"
            },
            new NameValueStringPair()
            {
                Name = "Junk", Value = "SPAM"
            }
        };

        public Deprovisioning()
        {

        }

        [DeprovisioningAttribute]
        public bool Enabled
        {
            get => this._enabled;
            set => this._enabled = value;
        }

        [DeprovisioningAttribute]
        public bool ApplyPermissions
        {
            get => this._applyPermissions;
            set => this._applyPermissions = value;
        }

        [DeprovisioningAttribute]
        public bool RestoreToOriginalFileType
        {
            get => this._restoreToOriginalFileType;
            set => this._restoreToOriginalFileType = value;
        }

        /// <summary>
        /// Backed by _googleMappingLabel, and GoogleContactsLabel by _googleContactsMappingLabel;
        /// the field and property names differ.
        /// </summary>
        [DeprovisioningAttribute]
        public string GoogleMailLabel
        {
            get => this._googleMappingLabel;
            set => this._googleMappingLabel = value;
        }

        [DeprovisioningAttribute]
        public bool GoogleMailIncludeSpamTrash
        {
            get => this._googleGmailIncludeSpamTrash;
            set => this._googleGmailIncludeSpamTrash = value;
        }

        [DeprovisioningAttribute]
        public string GoogleEmailApiQuery
        {
            get => this._googleEmailApiQuery;
            set => this._googleEmailApiQuery = value;
        }

        [DeprovisioningAttribute]
        public string GoogleDriveApiQuery
        {
            get => this._googleDriveApiQuery;
            set => this._googleDriveApiQuery = value;
        }

        [DeprovisioningAttribute]
        public List<string> ExcludedDriveFolders
        {
            get => this._excludedDriveFolders;
            set => this._excludedDriveFolders = value;
        }

        [DeprovisioningAttribute]
        public string GoogleCalendarName
        {
            get => this._googleCalendarName;
            set => this._googleCalendarName = value;
        }

        [DeprovisioningAttribute]
        public string GoogleContactsLabel
        {
            get => this._googleContactsMappingLabel;
            set => this._googleContactsMappingLabel = value;
        }

        [DeprovisioningAttribute]
        public string GoogleDocumentsFolderName
        {
            get => this._googleDocumentsFolderName;
            set => this._googleDocumentsFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeMailFolderName
        {
            get => this._officeMailFolderName;
            set => this._officeMailFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeMailQuery
        {
            get => this._officeMailQuery;
            set => this._officeMailQuery = value;
        }

        [DeprovisioningAttribute]
        public string OfficeCalendarFolderName
        {
            get => this._officeCalendarFolderName;
            set => this._officeCalendarFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeContactsFolderName
        {
            get => this._officeContactsFolderName;
            set => this._officeContactsFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeDriveFolderName
        {
            get => this._officeDriveFolderName;
            set => this._officeDriveFolderName = value;
        }

        [DeprovisioningAttribute]
        public bool OfficeDriveOnlyShared
        {
            get => this._officeDriveOnlyShared;
            set => this._officeDriveOnlyShared = value;
        }

        /// <summary>
        /// The setter replaces the whole list, and a null assigned here reaches
        /// MapStandardMailLabel unchanged.
        /// </summary>
        [DeprovisioningAttribute]
        public List<NameValueStringPair> MailMappingLabels
        {
            get => this._mailMappingLabels;
            set => this._mailMappingLabels = value;
        }

        /// <summary>
        /// Names match case-insensitively under the invariant culture, and the first matching pair
        /// wins. With no configured pairs, "SentItems" matches the default "sentitems" and returns
        /// "SENT", while "Archive" matches nothing and comes back unchanged.
        /// </summary>
        public string MapStandardMailLabel(string standardFolderName)
        {
            // MailMappingLabels must not be null here, since FirstOrDefault throws
            // ArgumentNullException on a null source.
            NameValueStringPair label = this.MailMappingLabels.FirstOrDefault(o => string.Compare(o.Name, standardFolderName, StringComparison.InvariantCultureIgnoreCase) == 0);

            // The defaults are tried only when no configured pair matched. A configured pair with
            // a blank Value still counts as a match, so the defaults are skipped and the input
            // name is returned.
            if (label == null)
            {
                label = this._standardMailMappingLabels.FirstOrDefault(o => string.Compare(o.Name, standardFolderName, StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            if (label != null
                && string.IsNullOrWhiteSpace(label?.Value) == false)
            {
                return label.Value;
            }

            // Reached when nothing matched, or when the matched Value is null, empty or
            // whitespace.
            return standardFolderName;
        }
    }
}
