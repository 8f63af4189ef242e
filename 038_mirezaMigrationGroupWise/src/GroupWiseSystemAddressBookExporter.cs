/*
 * Exports every distribution list in the system address book as flat rows: one group row, then one
 * row for each of its members. Each member row points back to its list through the list's email
 * address. The method logs in by itself through the trusted application as the admin user, passing
 * server address and port as /ipa- and /ipp- switches. The account, book, entry collection, each
 * entry, its members and each member are released in finally blocks, even when a read throws.
 */
using System;
using System.Collections.Generic;
using NLog;
using Interop.GroupwareTypeLibrary;

namespace mireza.Migration.GroupWise {
  public class GroupWiseSystemAddressBookExporter {

    /// <summary>
    /// Rows come out in address-book order. Entries that are not distribution lists add nothing, so
    /// a book without lists yields an empty list.
    /// </summary>
    public static List<GroupWiseDLMember> ExportDistributionLists(mireza.Migration.Core.Configuration configuration) {
      List<GroupWiseDLMember> distributionListMemberList = new List<GroupWiseDLMember>();

      Interop.GroupwareTypeLibrary.Account8 acct = null;
      Interop.GroupwareTypeLibrary.AddressBook systemBook = null;
      Interop.GroupwareTypeLibrary.AddressBookEntries2 addressBookEntries = null;
      try {

        GroupWiseTrustedConnection trustedAdminTester = new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName, configuration.GroupWiseTrustedAppKey);
        string requestActionsData = "/ipa-" + configuration.GroupWiseServerAddress + " /ipp-" + configuration.GroupWiseServerPort.ToString();
        acct = trustedAdminTester.LoginTrusted(configuration.GroupwiseUserName, requestActionsData);

        systemBook = acct.GetSystemAddressBook(true);

        addressBookEntries = (Interop.GroupwareTypeLibrary.AddressBookEntries2)systemBook.AddressBookEntries;

        // The collection is 1-based, so u runs from 1 through Count inclusive.
        for (int u = 1; u < addressBookEntries.Count + 1; u++) {
          Interop.GroupwareTypeLibrary.AddressBookEntry Entry = null;
          Interop.GroupwareTypeLibrary.GroupMembers members = null;
          try {
            Entry = addressBookEntries.Item(u);


            if (Entry.ObjType == Interop.GroupwareTypeLibrary.AddressTypeConstants.agiDistributionList) {

              // Captured once so that every member row below records the list it belongs to.
              var groupEmail = Entry.EmailAddress;

              distributionListMemberList.Add(new GroupWiseDLMember() {
                Type = DLMemberType.Group,
                DisplayName = Entry.DisplayName,
                Address = Entry.EmailAddress,
                AddressType = Entry.EmailType,
                ObjectType = Entry.ObjType.ToString()
              });

              members = Entry.Members;

              // Members are also 1-based, so e runs from 1 through Count inclusive.
              for (int e = 1; e < members.Count + 1; e++) {
                Interop.GroupwareTypeLibrary.GroupMember alias = null;
                try {
                  alias = members.Item(e);
                  GroupWiseItemExporter.PrintFields(alias.Fields);
                  // UserId is filled from the eDirectory Distinguished Name field, not from a user
                  // ID field.
                  distributionListMemberList.Add(new GroupWiseDLMember() {
                    Type = DLMemberType.Member,
                    DisplayName = alias.DisplayName,
                    Address = alias.EmailAddress,
                    AddressType = alias.EmailType,
                    Group = groupEmail,
                    FirstName = GroupWiseItemExporter.GetFieldValue("First Name", alias.Fields),
                    LastName = GroupWiseItemExporter.GetFieldValue("Last Name", alias.Fields),
                    Po = GroupWiseItemExporter.GetFieldValue("Post Office", alias.Fields),
                    Domain = GroupWiseItemExporter.GetFieldValue("Domain", alias.Fields),
                    UserId = GroupWiseItemExporter.GetFieldValue("eDirectory Distinguished Name", alias.Fields),
                    InternetDomain = GroupWiseItemExporter.GetFieldValue("Internet Domain", alias.Fields),
                    NetworkId = GroupWiseItemExporter.GetFieldValue("Network ID", alias.Fields),
                    GUID = GroupWiseItemExporter.GetFieldValue("GUID", alias.Fields),
                    ExternalGUID = GroupWiseItemExporter.GetFieldValue("External GUID", alias.Fields),
                    ObjectType = alias.ObjType.ToString()
                  });

                } finally {
                  ComObjectReleaseUtil.Release(ref alias);
                }
              }
            }
          } finally {
            // members stays null for entries that are not lists. Both objects are released on
            // every entry, members before the entry that produced them.
            ComObjectReleaseUtil.Release(ref members);
            ComObjectReleaseUtil.Release(ref Entry);
          }
        }
      } finally {
        ComObjectReleaseUtil.Release(ref acct);
        ComObjectReleaseUtil.Release(ref systemBook);
        ComObjectReleaseUtil.Release(ref addressBookEntries);
      }

      return distributionListMemberList;
    }

  }
}
