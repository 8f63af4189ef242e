using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using mireza.Migration.Core;
using mireza.Common;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Represents a Google Contact groups (or lists).
    /// </summary>
    internal class GMailContactGroup : IGMailItem
    {
        /// <summary>
        /// A unique of google-apis extension value.
        /// </summary>
        public static string EXTENSION_ID = "mireza.Migration";

        /// <summary>
        /// Google DataApi Entry Item as Atom Feed Entry.
        /// </summary>
        private GroupEntry _entry;

        /// <summary>
        /// Google DataApi Entry Item as Atom Feed Entry.
        /// </summary>
        public AbstractEntry Entry
        {
            get { return _entry; }
            // The cast throws InvalidCastException when a non-group entry is assigned, so this
            // wrapper only ever holds a GroupEntry.
            set { _entry = (GroupEntry)value; }
        }

        /// <summary>
        /// Internal migration type
        /// </summary>
        public InternalGroup Group { get; set; }

        /// <summary>
        /// Google Id
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        private GMailContactGroup()
        {
        }

        /// <summary>
        /// Factory constructor from a DataApi GroupEntry
        /// </summary>
        /// <param name="groupEntry">Google DataApi Group Entry</param>
        /// <param name="userId">User Id</param>
        public static InternalGroup CreateGroup(Configuration config, GroupEntry groupEntry, string userId)
        {
            GMailContactGroup contactGroup = new GMailContactGroup();

            InternalGroup group = new InternalGroup(config, userId);
            // The lower-cased feed id is hashed so the same group always maps to the same internal
            // id, matching GetObjectId in the exporter; ids differing only in case collide.
            group.Id = groupEntry.Id.AbsoluteUri.ToLowerInvariant().MD5();
            group.UserId = userId;
            group.Name = groupEntry.Title.Text;
            group.AddressBook = InternalAddressBookEntry.GoogleContacts;

            contactGroup.Group = group;
            // Only groups flagged by the feed as system groups carry a SystemGroup value;
            // user-made groups leave it unset.
            if (!string.IsNullOrEmpty(groupEntry.SystemGroup))
            {
                contactGroup.Group.SystemGroup = groupEntry.SystemGroup;
            }

            // The wrapper is discarded; callers receive only the internal group.
            return contactGroup.Group;
        }

        /// <summary>
        /// Converts the internal group to a DataApi Entry object.
        /// </summary>
        public static GMailContactGroup CreateGroup(InternalGroup internalGroup)
        {
            // An empty or null name falls back to "Contact Group", since the entry is always given
            // a title.
            GMailContactGroup gmailGroup = new GMailContactGroup
            {
                Entry = new GroupEntry
                {
                    Title =
                    {
                        Text = string.IsNullOrEmpty(internalGroup.Name)
                            ? "Contact Group"
                            : internalGroup.Name
                    }
                }
            };

            // The internal id is stored as an extended property under EXTENSION_ID so the entry
            // stays linked to the internal group.
            ExtendedProperty ep = new ExtendedProperty { Name = EXTENSION_ID, Value = internalGroup.Id };
            gmailGroup.Guid = internalGroup.Id;

            gmailGroup.Entry.ExtensionElements.Add(ep);
            // The batch id reuses the internal id so a batch response can be matched back to its
            // group.
            gmailGroup.Entry.BatchData = new GDataBatchEntryData
            {
                Id = internalGroup.Id,
                Type = GDataBatchOperationType.Default
            };

            return gmailGroup;
        }
    }
}
