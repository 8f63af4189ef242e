/*
 * Wraps a People API ContactGroup for migration with three static factories. One turns an exported
 * group into an InternalGroup keyed by a hashed id. Another builds a new ContactGroup tagged with
 * a GroupId client-data entry, and the third reuses an existing ContactGroup for an update by
 * rewriting that entry. CreateInternalGroupId takes either a mapped system-group identifier or the
 * last segment of the resource name and hashes it together with the user's export email, so the
 * same group and user always give the same id. The instance properties only hold state.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.PeopleApi;
using Google.Apis.PeopleService.v1.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using static mireza.Migration.Core.InternalContact;

namespace mireza.Migration.Google
{
    public class GoogleContactGroup
    {
        public const string EXTENSION_ID = "GroupId";
        public const string OTHER_CONTACTS_GROUP_IDENTIFIER = "contactGroups/MigratedOtherContacts";
        public const string OTHER_CONTACTS_GROUP_NAME = "Migrated Other Contacts";

        public const string UNKNOWN_GROUP = "Unknown Group";

        /// <summary>
        /// Starts as -1 cast to ContactOperation, so a wrapper built without setting Operation
        /// keeps that raw value; the two ContactGroup-returning factories set New or Update.
        /// </summary>
        private ContactOperation insert_operation = (ContactOperation)(-1);
        private InternalGroup _group;
        private string guid;
        private ContactGroup _entry;

        public GoogleContactGroup()
        { }

        /// <summary>
        /// Used by CreateInternalGroupId, and only for groups of SYSTEM type whose Name is one of
        /// these keys, to replace the resource name with a fixed identifier.
        /// </summary>
        static Dictionary<string, string> SYSTEM_GROUP_RESOURCE_MAP = new Dictionary<string, string>
        {
            { PersonContactGroupNames.blocked , PersonContactGroupNames.BLOCKED_CONTACT_GROUP },
            { PersonContactGroupNames.family , PersonContactGroupNames.FAMILY_CONTACT_GROUP },
            { PersonContactGroupNames.friends , PersonContactGroupNames.FRIENDS_CONTACT_GROUP },
            { PersonContactGroupNames.starred , PersonContactGroupNames.STARRED_CONTACT_GROUP }
        };

        public ContactOperation Operation
        {
            get
            {
                return this.insert_operation;
            }
            set
            {
                this.insert_operation = value;
            }
        }

        public InternalGroup Group
        {
            get
            {
                return this._group;
            }
            set
            {
                this._group = value;
            }
        }

        public string Guid
        {
            get
            {
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }

        public ContactGroup Entry
        {
            get
            {
                return this._entry;
            }
            set
            {
                this._entry = value;
            }
        }

        /// <summary>
        /// Builds the wrapper, sets its Guid, then returns only the InternalGroup, so the wrapper
        /// is discarded. If CreateInternalGroupId returns empty, the group's Id is empty as well.
        /// </summary>
        public static InternalGroup CreateGroup(Configuration configuration, ContactGroup entry, string userId, string userExportEmail)
        {
            bool isSystemGroup = entry.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString();
            string entryGuid = CreateInternalGroupId(entry, userExportEmail);

            var google_contact_group = new GoogleContactGroup()
            {
                Group = new InternalGroup(configuration, userId)
                {
                    Id = entryGuid,
                    UserId = userId,
                    Name = entry.Name,
                    AddressBook = "CONTACT"
                }
            };
            // System groups also get SystemGroup, taken from FormattedName, or from Name when
            // FormattedName is null or empty.
            if (isSystemGroup)
            {
                google_contact_group.Group.SystemGroup =
                string.IsNullOrEmpty(entry.FormattedName) ? entry.Name
                : entry.FormattedName;
            }
            google_contact_group.Guid = entryGuid;

            return google_contact_group.Group;
        }

        /// <summary>
        /// Creates a wrapper for a group that does not exist yet. A null or empty name becomes
        /// UNKNOWN_GROUP, and groupId is stored both as Guid and as the GroupId client-data entry,
        /// so the id goes with the created group.
        /// </summary>
        public static GoogleContactGroup CreateGroup(string groupId, string groupName)
        {
            GoogleContactGroup google_contact_group = new GoogleContactGroup()
            {
                Entry = new ContactGroup
                {
                    Name = string.IsNullOrEmpty(groupName) ? GoogleContactGroup.UNKNOWN_GROUP : groupName,
                },
                Operation = ContactOperation.New
            };
            google_contact_group.Entry.ClientData = new List<GroupClientData>();
            GroupClientData clientData = new GroupClientData()
            {
                Key = GoogleContactGroup.EXTENSION_ID,
                Value = groupId
            };
            google_contact_group.Guid = groupId;
            google_contact_group.Entry.ClientData.Add(clientData);
            return google_contact_group;
        }

        /// <summary>
        /// Entry is the caller's object, so any list created here and the rewritten value change
        /// that same ContactGroup.
        /// </summary>
        public static GoogleContactGroup UpdateGroupMetadata(ContactGroup group, string groupId)
        {
            GoogleContactGroup google_contact_group = new GoogleContactGroup()
            {
                Entry = group,
                Operation = ContactOperation.Update
            };

            if (google_contact_group.Entry.ClientData == null)
            {
                google_contact_group.Entry.ClientData
                = new List<GroupClientData>();
            }

            google_contact_group.Guid = groupId;
            var ClientData
            = google_contact_group.Entry.ClientData.
            FirstOrDefault(c => c.Key == GoogleContactGroup.EXTENSION_ID);
            // Returns null when the group has no GroupId entry, even after attaching an empty
            // ClientData list to it. The caller gets no Update wrapper in that case.
            if (ClientData is null)
            {
                return null;
            }

            ClientData.Value = groupId;
            return google_contact_group;
        }

        public static string CreateInternalGroupId(ContactGroup group,
            string userExportEmail)
        {
            // Returns empty for a null group, and also when no id could be derived below.
            if (group is null) { return string.Empty; }

            string groupId = string.Empty;
            if (group.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString()
                && SYSTEM_GROUP_RESOURCE_MAP.ContainsKey(group.Name))
            {
                groupId = SYSTEM_GROUP_RESOURCE_MAP[group.Name];
            }
            else
            {
                // A resource name such as "contactGroups/abc123" splits into exactly two parts and
                // gives "abc123". A name with no slash or with more than one slash leaves groupId
                // empty.
                var resource = group.ResourceName.Split('/');
                if (resource.Length == 2)
                {
                    groupId = resource[1];
                }
            }

            if (string.IsNullOrEmpty(groupId))
            {
                return string.Empty;
            }

            // Hashes "<export email>#<groupId>", for example "<email>#abc123". The export email is
            // part of the hash, so the same group of two different users gives two different ids.
            return mireza.Common.StringUtil.MD5($"{userExportEmail}#{groupId}", false);
        }
    }
}
