/*
 * Exports every distribution group in the GroupWise system address book, together with its
 * members, as one flat list. It logs in as a trusted application and walks the address book
 * entries. Each group produces a Group row followed directly by one Member row per member, and
 * each member row carries the group's email address in its Group field. Every COM object it
 * obtains is released in finally blocks.
 */
using System;
using System.Collections.Generic;
using Interop.GroupwareTypeLibrary;
using mireza.Migration.Core;

namespace mireza.Migration.GroupWise
{
	/// <summary>
	/// Tells a group header row apart from a member row in the flattened export.
	/// </summary>
	public enum DLMemberType
	{
		Group,
		Member
	}

    /// <summary>
    /// One row of the export: either a group itself or one of its members, holding the address book
    /// fields read for it.
    /// </summary>
    public class GroupWiseDLMember
    {
		public DLMemberType Type { get; set; }
		public String DisplayName { get; set; }
		public String Address { get; set; }
		public String AddressType { get; set; }
        //Group = '<DN shown in ADDRESSBOOK UI>'
        public String Group { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }


        public String Po { get; set; }
        public String Domain { get; set; }

		public String NetworkId { get; set; }
        public String UserId { get; set; }
        public String InternetDomain { get; set; }

        public String ObjectType { get; set; }

        public String GUID { get; set; }
        public String ExternalGUID { get; set; }
	}

    public class GroupWiseSystemAddressBookExporter
    {
        public static List<GroupWiseDLMember> ExportDistributionLists(Configuration configuration)
        {
			List<GroupWiseDLMember> distributionLists = new List<GroupWiseDLMember>();
			Account8 acct = null;
			AddressBook addressBook = null;
			AddressBookEntries2 entries = null;
            try
            {
				//Connect as trusted application...
				GroupWiseTrustedConnection conn =
					new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName, configuration.GroupWiseTrustedAppKey);
				string connectionParameters =
					@"/ipa-" + configuration.GroupWiseServerAddress + " /ipp-" + configuration.GroupWiseServerPort;
				//GroupwiseUserName can be in the format Post_Office.Account_ID.User_ID
				acct = conn.LoginTrusted(configuration.GroupwiseUserName, connectionParameters);

                addressBook = acct.GetSystemAddressBook(true);
                entries = (AddressBookEntries2)addressBook.AddressBookEntries;

				// Address book entries and group members are both indexed from 1 through Count
				// inclusive.
				for (int i = 1; i < entries.Count + 1; i++)
				{
					AddressBookEntry entry = null;
					GroupMembers members = null;
					try
					{
						entry = entries.Item(i);
						// Only group entries are exported; users, resources and other entry types
						// are passed over.
						if (entry.ObjType == AddressTypeConstants.gwGroup)
						{
							// The group's email address is kept so that each of its member rows
							// can point back to it.
							String groupDN = entry.EmailAddress;
							GroupWiseDLMember groupWiseDLMember = new GroupWiseDLMember();
							// Group object has Group Name, but members does not belong to any specific group, so skipping this field here
							groupWiseDLMember.Type = DLMemberType.Group;
							groupWiseDLMember.DisplayName = entry.DisplayName;
							groupWiseDLMember.Address = entry.EmailAddress;
							groupWiseDLMember.AddressType = entry.EmailType;
							groupWiseDLMember.ObjectType = entry.ObjType.ToString();
							distributionLists.Add(groupWiseDLMember);
							// Members are read from the group entry and released with that entry
							// in the inner finally, even when reading a member fails.
							members = entry.Members;
							for (int j = 1; j < members.Count + 1; j++)
							{
								GroupMember member = null;
								try
								{
									member = members.Item(j);
									GroupWiseItemExporter.PrintFields(member.Fields);

									GroupWiseDLMember dlMember = new GroupWiseDLMember();
									dlMember.Type = DLMemberType.Member;
									dlMember.DisplayName = member.DisplayName;
									dlMember.Address = member.EmailAddress;
									dlMember.AddressType = member.EmailType;
									dlMember.Group = groupDN;
									dlMember.FirstName = GroupWiseItemExporter.GetFieldValue("First Name", member.Fields);
									dlMember.LastName = GroupWiseItemExporter.GetFieldValue("Last Name", member.Fields);

									dlMember.Po = GroupWiseItemExporter.GetFieldValue("Post Office", member.Fields);
									dlMember.Domain = GroupWiseItemExporter.GetFieldValue("Domain", member.Fields);
									// UserId receives the eDirectory Distinguished Name field, not
									// the User ID field.
									dlMember.UserId = GroupWiseItemExporter.GetFieldValue("eDirectory Distinguished Name", member.Fields);
									dlMember.InternetDomain = GroupWiseItemExporter.GetFieldValue("Internet Domain", member.Fields);

									dlMember.NetworkId = GroupWiseItemExporter.GetFieldValue("Network ID", member.Fields);

                                    //of relevance for external members
                                    dlMember.GUID = GroupWiseItemExporter.GetFieldValue("GUID", member.Fields);
                                    dlMember.ExternalGUID = GroupWiseItemExporter.GetFieldValue("External GUID", member.Fields);
                                    dlMember.ObjectType = member.ObjType.ToString();
									distributionLists.Add(dlMember);
								}
								finally
								{
									ComObjectReleaseUtil.Release(ref member);
								}
							}
						}
					}
					finally
					{
						ComObjectReleaseUtil.Release(ref members);
						ComObjectReleaseUtil.Release(ref entry);
					}
				}
			}
			finally
			{
				// Releases the trusted login account as well as the address book objects, since
				// this method created it.
				ComObjectReleaseUtil.Release(ref acct);
				ComObjectReleaseUtil.Release(ref addressBook);
				ComObjectReleaseUtil.Release(ref entries);
			}
			return distributionLists;
        }
    }
}
