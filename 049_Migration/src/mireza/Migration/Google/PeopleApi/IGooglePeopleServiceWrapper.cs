/*
 * Wraps the Google People API for reading, creating, updating and deleting contacts and contact
 * groups, singly or in batches, plus a connection test. Batch create and batch update return
 * per-item BatchResult lists, while batch delete returns nothing.
 */
using System.Collections.Generic;
using Google.Apis.PeopleService.v1.Data;

namespace mireza.Migration.Google.PeopleApi
{
  public interface IGooglePeopleServiceWrapper
  {
    List<Person> GetOtherContacts(bool filterDuplicates);

    List<Person> GetContacts();

    Person CreateContact(Person contact);

    List<mireza.Migration.Core.BatchResult> BatchCreateContacts(IEnumerable<Person> contacts);

    List<mireza.Migration.Core.BatchResult> BatchUpdateContacts(IEnumerable<Person> contacts, string updateMask = null);

    void BatchDeleteContacts(IEnumerable<string> resourceNames);

    Person UpdateContact(Person contact, string updateMask = null);

    void DeleteContact(string resourceName);

    /// <summary>
    /// The three dictionary getters each take an extProperty string and return Person objects keyed
    /// by string, one each for user contacts, shared contacts and domain profiles.
    /// </summary>
    Dictionary<string, Person> GetUserContactsAsDictionary(string extProperty);

    Dictionary<string, Person> GetSharedContactsAsDictionary(string extProperty);

    Dictionary<string, Person> GetDomainProfilesAsDictionary(string extProperty);

    ContactGroup GetContactGroup(string resourceName);

    List<ContactGroup> GetContactGroups();

    ContactGroup CreateContactGroup(ContactGroup group);

    ContactGroup UpdateContactGroup(ContactGroup group);

    void TestConnection();
  }
}
