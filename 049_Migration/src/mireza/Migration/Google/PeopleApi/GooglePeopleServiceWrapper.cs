/*
 * Wraps one user's Google People API service, built once in the constructor, and exposes reading,
 * creating, updating and deleting of contacts, other contacts, directory people and contact
 * groups. List methods share one paging loop: set the field mask, execute through the
 * ExecuteWithRetry extension with the shared configuration and a caller label, copy the next page
 * token onto the request, and stop when that token comes back empty. Batch create and update map
 * each returned person to a BatchResult keyed by its "source_id" client data value. The only
 * mutable state besides the service is the set of e-mails seen by GetOtherContacts, which lives as
 * long as the instance.
 */
using MelveVia.Grpc.Common;
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using EmailAddress = Google.Apis.PeopleService.v1.Data.EmailAddress;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.Google.PeopleApi
{
  /// <summary>
  /// Wrapper around the People service with custom retry/throttling behaviours.
  /// </summary>
  /// <seealso cref="mireza.Migration.Google.PeopleApi.IGooglePeopleServiceWrapper" />
  public class GooglePeopleServiceWrapper : IGooglePeopleServiceWrapper
  {
    /// <summary>
    /// Read mask for contact group get, list and update responses.
    /// </summary>
    private static string contactGroupFields = "name,groupType,memberCount";
    /// <summary>
    /// Update mask for contact groups: only the name is requested for change, even though
    /// ClientData and ETag are also sent.
    /// </summary>
    private static string contactGroupUpdateFields = "name";
    /// <summary>
    /// Default update mask for single and batch contact updates when the caller passes no mask of
    /// its own.
    /// </summary>
    private static string otherContactsUpdate = "emailAddresses,names,phoneNumbers";


    /// <summary>
    /// Person fields read back from connection listings, directory listings, contact creation and
    /// contact updates; batchCreateReadfields below holds the same list.
    /// </summary>
    private const string connectionsFields = "resourceName,emailAddresses,ageRanges,biographies,birthdays,calendarUrls,clientData," +
                                              "coverPhotos,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords," +
                                              "names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";

    /// <summary>
    /// Other contacts are read with only these three fields, so callers get no client data or other
    /// person fields from GetOtherContacts.
    /// </summary>
    private static string otherContactsReadMask = "emailAddresses,names,metadata";

    /// <summary>
    /// Resource name that the People API resolves to the authenticated user, whose connections are
    /// listed.
    /// </summary>
    private static string ME = "people/me";

    private static string batchCreateReadfields = "resourceName,emailAddresses,ageRanges,biographies,birthdays,calendarUrls,clientData," +
         "coverPhotos,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords," +
         "names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";

    /// <summary>
    /// Batch create and update reject inputs at or above this count, so 199 is the largest batch
    /// accepted.
    /// </summary>
    private static int maxBatchSize = 200;

    private readonly Configuration configuration;
    private readonly string userEmail;
    private PeopleServiceService connectionsService;
    /// <summary>
    /// E-mails already returned by GetOtherContacts with filtering on; it is never cleared, so a
    /// second call on the same instance also drops contacts seen in the first.
    /// </summary>
    private HashSet<string> otherConnectionsEmails = new HashSet<string>();
    private NLog.Logger logger = LogManager.GetLogger(nameof(GooglePeopleServiceWrapper));

    /// <summary>
    /// Initializes a new instance of the GooglePeopleServiceWrapper class.
    ///
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="userEmail">The user email.</param>
    /// <param name="isExport">if set to <c>true</c> [is export].</param>
    public GooglePeopleServiceWrapper(Configuration configuration, string userEmail, bool isExport)
    {
      // Arguments are checked before the factory runs, so no service is built for a missing
      // configuration or an empty user email.
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));
      ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

      this.configuration = configuration;
      this.userEmail = userEmail;

      GoogleServiceFactory factory = new GoogleServiceFactory(this.configuration);

      // The service is created once per wrapper and reused by every call; the isExport flag is
      // passed through to the factory unchanged.
      this.connectionsService = factory.PeopleService(userEmail, isExport);
    }

    /// <summary>
    /// Gets the other contacts.
    /// </summary>
    /// <returns></returns>
    public List<Person> GetOtherContacts(bool filterDuplicates)
    {
      ListOtherContactsResponse result;

      List<Person> otherContacts = new List<Person>();

      logger.Trace("Start reading the contacts from other contact list of user {userEmail}", userEmail);

      OtherContactsResource.ListRequest request =
          connectionsService.OtherContacts.List();
      // The read mask must be set before the first page; the same request object is reused for
      // every page.
      request.ReadMask = otherContactsReadMask;

      do
      {
        result = request.
                       ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetOtherContacts)}");

        // The token is stored before the page is processed, and the loop condition reads it from
        // the request, so an empty or missing token ends the loop after this page.
        request.PageToken = result.NextPageToken;

        if ((result.OtherContacts != null) && result.OtherContacts.Any())
        {
          // With filtering on, a person with exactly one e-mail is kept only the first time that
          // address appears; persons with several e-mails are always kept and their addresses are
          // not recorded.
          if (filterDuplicates)
          {
            var filteredContactsList = new List<Person>();
            foreach (Person person in result.OtherContacts)
            {
              // Persons with no e-mail addresses are dropped in both modes.
              if ((person.EmailAddresses != null) && person.EmailAddresses.Any())
              {
                if (person.EmailAddresses.Count() == 1)
                {
                  // Only the single address is compared; the comparison is exact and
                  // case-sensitive, so "A@x" and "a@x" count as different.
                  string email = person.EmailAddresses.First().Value;
                  // Example: a page with P1 (a@x), P2 (a@x) and P3 (a@x, b@x) keeps P1 and P3; P2
                  // is dropped because a@x is already in the set, and a single empty address drops
                  // the person too.
                  if (!string.IsNullOrEmpty(email) && !otherConnectionsEmails.Contains(email))
                  {
                    otherConnectionsEmails.Add(email);
                    filteredContactsList.Add(person);
                  }
                }
                else
                {
                  filteredContactsList.Add(person);
                }
              }
            }
            if (CollectionHelpers.HasListElements(filteredContactsList))
            {
              otherContacts.AddRange(filteredContactsList);
            }
          }
          else
          {
            // Without filtering, every person with at least one e-mail is kept, duplicates
            // included, and the seen-address set is left untouched.
            otherContacts.AddRange(result.OtherContacts.Where(person => (person.EmailAddresses != null) && person.EmailAddresses.Any()));
          }
        }
      }
      while (!string.IsNullOrEmpty(request.PageToken));

      logger.Trace("End reading the {contactCount} contacts from other contact list of user {userEmail}", otherContacts.Count, userEmail);

      return otherContacts;
    }

    /// <summary>
    /// Gets the connections.
    /// </summary>
    /// <returns>A list of Google People API person.</returns>
    public List<Person> GetContacts()
    {
      List<Person> connections = new List<Person>();

      logger.Trace("Start reading the contacts from connection list of user {userEmail}", userEmail);

      PeopleResource.ConnectionsResource.ListRequest listRequest =
 connectionsService.People.Connections.List(ME);

      // Connections are read with the full person field list so later updates and comparisons have
      // every field available.
      listRequest.PersonFields = connectionsFields;

      do
      {
        ListConnectionsResponse response = listRequest.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetContacts)}");

        listRequest.PageToken = response.NextPageToken;

        // A page can come back with no connections, for example an empty contact list, which
        // yields an empty result rather than null.
        if ((response.Connections != null) && response.Connections.Any())
        {
          connections.AddRange(response.Connections);
        }
      }
      while (!string.IsNullOrEmpty(listRequest.PageToken));

      logger.Trace("End reading the {contactCount} contacts from connection list of user {userEmail}", connections.Count, userEmail);

      return connections;
    }

    /// <summary>
    /// Creates a new contact fro the provided one.
    /// </summary>
    /// <param name="contact">The contact.</param>
    public Person CreateContact(Person contact)
    {
      ThrowIf.Argument.IsNull(contact, nameof(contact));

      string emailAddresses = string.Empty;

      // The joined address list is used only in the trace messages; a contact without addresses is
      // logged with an empty string.
      if ((contact.EmailAddresses != null) && contact.EmailAddresses.Any())
      {
        emailAddresses = string.Join(", ", contact.EmailAddresses.Select(e => e.Value));
      }

      logger.Trace("Create a new contact with the email address {emails} for {userEmail}", emailAddresses, userEmail);

      PeopleResource.CreateContactRequest request = this.connectionsService.People.CreateContact(contact);
      // PersonFields selects which fields the created person returned by the API carries, not what
      // is written.
      request.PersonFields = connectionsFields;
      // The returned person is the server's copy, carrying the new resource name, and is what the
      // caller should keep.
      var updatedContact = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(CreateContact)}");

      logger.Trace("Successfully create the new contact with the email addresses {emails} for {userEmail}", emailAddresses, userEmail);

      return updatedContact;
    }

    /// <summary>
    /// Batches the create contacts.
    /// </summary>
    /// <param name="contacts">The contacts.</param>
    /// <returns></returns>
    public List<BatchResult> BatchCreateContacts(IEnumerable<Person> contacts)
    {
      List<BatchResult> results = new List<BatchResult>();

      // A null or empty input returns an empty list without calling the API.
      if ((contacts == null) || !contacts.Any())
      {
        return results;
      }

      // Example: 150 contacts pass, while 200 or more throw before any request is built.
      if (contacts.Count() >= maxBatchSize)
      {
        throw new GoogleImporterException(string.Format("Contacts import via BatchCreateContacts is only allowed with up to {1} contacts, but {0} contacts provided!",
                       contacts.Count(), maxBatchSize));
      }

      logger.Trace("Starting batch creating the contacts");

      // Each Person is wrapped in a ContactToCreate in input order; the read mask decides which
      // fields the created people come back with.
      BatchCreateContactsRequest request = new BatchCreateContactsRequest()
      {
        Contacts = new List<ContactToCreate>(),
        ReadMask = batchCreateReadfields
      };

      string emailAddress;
      foreach (Person contact in contacts)
      {
        request.Contacts.Add(new ContactToCreate() { ContactPerson = contact });
      }

      // Send the request for this batch
      var batchResponse = connectionsService.People.BatchCreateContacts(request).
            ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(BatchCreateContacts)}");

      // Results are built from the response, not the input, and only for people whose client data
      // holds a "source_id" entry; the others are logged as warnings and left out, so the result
      // can be shorter than the input.
      foreach (PersonResponse personResponse in batchResponse.CreatedPeople)
      {
        emailAddress = this.GetPrimaryEmailAddress(personResponse.Person);
        if (emailAddress == null)
        {
          logger.Warn("Skip person {resource} due to missing identifier.", personResponse.Person?.ResourceName);
          continue;
        }

        // A missing status or a status without a code is reported as 200 "Success."; a coded
        // status becomes an error result.
        var tempResult = this.ConvertToBatchResult(emailAddress
            , personResponse.Status, "Success.");
        results.Add(tempResult);
      }
      logger.Trace("End of batch processing contacts");

      return results;
    }

    /// <summary>
    /// Batches the update contacts.
    /// </summary>
    /// <param name="contacts">The contacts.</param>
    /// <param name="updateMask">The update mask.</param>
    /// <returns></returns>
    public List<BatchResult> BatchUpdateContacts(IEnumerable<Person> contacts, string updateMask = null)
    {
      List<BatchResult> results = new List<BatchResult>();

      // A null or empty input returns an empty list without calling the API.
      if ((contacts == null) || !contacts.Any())
      {
        return results;
      }

      // Same size limit as batch create: 200 or more contacts throw before any request is built.
      if (contacts.Count() >= maxBatchSize)
      {
        throw new GoogleImporterException(string.Format("Contacts import via BatchUpdateContacts is only allowed with up to {1} contacts, but {0} contacts provided!",
           contacts.Count(), maxBatchSize));
      }

      logger.Trace("Starting batch updating the contacts");

      BatchUpdateContactsRequest request = new BatchUpdateContactsRequest()
      {
        Contacts = new Dictionary<string, Person>(),
        ReadMask = batchCreateReadfields,
        UpdateMask = string.IsNullOrEmpty(updateMask) ? otherContactsUpdate : updateMask
      };
      foreach (Person contact in contacts)
      {
        // Contacts are keyed by resource name; Dictionary.Add throws on a null name or on two
        // contacts sharing one, before anything is sent.
        request.Contacts.Add(contact.ResourceName, contact);
      }

      // Send the request for this batch
      var batchResponse = connectionsService.People.BatchUpdateContacts(request).
            ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(BatchUpdateContacts)}");

      string emailAddress;
      BatchResult result;
      // The response maps resource names to outcomes; each is reduced to a BatchResult keyed by
      // the person's "source_id" client data value, and people lacking it are skipped with a
      // warning.
      foreach (KeyValuePair<string, PersonResponse> personResponse in batchResponse.UpdateResult)
      {
        emailAddress = this.GetPrimaryEmailAddress(personResponse.Value?.Person);
        if (emailAddress == null)
        {
          logger.Warn("Skip person {resource} due to missing identifier.", personResponse.Value?.Person?.ResourceName);
          continue;
        }

        result = this.ConvertToBatchResult(emailAddress,
                                   personResponse.Value?.Status, "Success.");

        results.Add(result);
      }
      logger.Trace("End of batch processing others updating the contacts");

      return results;
    }

    /// <summary>
    /// Batches the delete contacts.
    /// </summary>
    /// <param name="resourceNames">The resource names.</param>
    public void BatchDeleteContacts(IEnumerable<string> resourceNames)
    {
      // A null or empty list returns without a request; no size limit is checked here.
      if ((resourceNames == null) || !resourceNames.Any())
      {
        return;
      }

      logger.Trace("Starting batch delete the contacts");

      // The names are copied into a list once so the request holds a fixed set.
      BatchDeleteContactsRequest request = new BatchDeleteContactsRequest()
      {
        ResourceNames = resourceNames.ToList()
      };

      // Send the request for this batch
      connectionsService.People.BatchDeleteContacts(request).
            ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(BatchDeleteContacts)}");

      logger.Trace("End of batch processing deleting the contacts");
    }


    /// <summary>
    /// Updates the contact.
    /// </summary>
    /// <param name="contact">The contact.</param>
    /// <param name="updateMask">The update mask.</param>
    public Person UpdateContact(Person contact, string updateMask = null)
    {
      ThrowIf.Argument.IsNull(contact, nameof(contact));

      // A contact without an email address list is logged with an empty address string.
      var existingEmails = contact.EmailAddresses == null ? string.Empty : String.Join(", ", contact.EmailAddresses.Select(e => e.Value).ToArray());

      logger.Trace("Update the contact with the email address {emails} for {userEmail}", existingEmails, userEmail);

      var request = this.connectionsService
             .People.UpdateContact(contact, contact.ResourceName);
      // UpdatePersonFields limits which fields are written; PersonFields on the next line picks
      // the fields of the returned person.
      request.UpdatePersonFields = string.IsNullOrEmpty(updateMask) ? otherContactsUpdate : updateMask;
      request.PersonFields = connectionsFields;

      var updatedContact = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(UpdateContact)}");

      logger.Trace("Successfully updated the contact with the email addresses {emails} for {userEmail}", existingEmails, userEmail);

      return updatedContact;
    }

    /// <summary>
    /// Deletes the contact.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    public void DeleteContact(string resourceName)
    {
      logger.Trace("Deleting an existing contact: {resourceName}", resourceName);

      // The resource name is passed through without a null or empty check before the request is
      // built.
      this.connectionsService.People.DeleteContact(resourceName)
            .ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(DeleteContact)}");

      logger.Trace("Succesfully deleted a contacts {resourceName}", resourceName);
    }


    /// <summary>
    /// Gets an assoc dictionary of all contacts for a given user email and external property id.
    /// The result dictionary is indexed by the primary mail address of the contact.
    /// </summary>
    /// <param name="extProperty">The external property.</param>
    /// <returns>Assoc dictionary o contacts where the key is the primary email address.</returns>
    public Dictionary<string, Person> GetUserContactsAsDictionary(string extProperty)
    {
      // The extProperty is the ClientData key used for indexing; when empty, contacts are indexed
      // by their primary e-mail address instead.
      logger.Trace("Reading all contacts for {userEmail} indexed by {mailAddress}", userEmail, extProperty);

      Dictionary<string, Person> result = new Dictionary<string, Person>();

      PeopleResource.ConnectionsResource.ListRequest request =
 connectionsService.People.Connections.List(ME);

      request.PersonFields = connectionsFields;

      do
      {
        ListConnectionsResponse response = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetUserContactsAsDictionary)}");

        request.PageToken = response.NextPageToken;

        if ((response.Connections != null) && response.Connections.Any())
        {
          // Each page is merged into the same dictionary, so a key repeated on a later page
          // replaces the earlier person.
          AddContactToDict(result, response.Connections, extProperty);
        }
      }
      while (!string.IsNullOrEmpty(request.PageToken));

      logger.Trace("End reading {contactCount} contacts for {userEmail} indexed by {mailAddress}",
        result.Count(), userEmail, extProperty);

      return result;
    }

    public Dictionary<string, Person> GetSharedContactsAsDictionary(string extProperty)
    {
      // Directory contacts of the domain, indexed like user contacts through the shared directory
      // listing.
      return this.GetDirectoryContactsAsDictionary(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINCONTACT, extProperty);
    }

    public Dictionary<string, Person> GetDomainProfilesAsDictionary(string extProperty)
    {
      // Domain user profiles, indexed the same way as shared contacts.
      return this.GetDirectoryContactsAsDictionary(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINPROFILE, extProperty);
    }

    /// <summary>
    /// Gets the contact group by resource name.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    /// <returns>A instance or null.</returns>
    public ContactGroup GetContactGroup(string resourceName)
    {
      logger.Trace("Reading the contact group {resourceName}", resourceName);

      ContactGroupsResource.GetRequest request =
          connectionsService.ContactGroups.Get(resourceName);
      // Only name, group type and member count are requested for the group.
      request.GroupFields = contactGroupFields;

      ContactGroup result = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetContactGroup)}");

      logger.Trace("Successfully retrieve the contact group {resourceName}", resourceName);

      return result;
    }

    public List<ContactGroup> GetContactGroups()
    {
      logger.Trace("Reading all contact groups");

      // Groups from all pages are collected in server order; an account with none yields an empty
      // list.
      List<ContactGroup> groups = new List<ContactGroup>();

      ContactGroupsResource.ListRequest request =
          connectionsService.ContactGroups.List();
      request.GroupFields = contactGroupFields;

      do
      {
        ListContactGroupsResponse response = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetContactGroups)}");

        request.PageToken = response.NextPageToken;

        if ((response.ContactGroups != null) && response.ContactGroups.Any())
        {
          groups.AddRange(response.ContactGroups);
        }
      }
      while (!string.IsNullOrEmpty(request.PageToken));

      logger.Trace("End reading {contactCount} contact groups", groups.Count);

      return groups;
    }

    /// <summary>
    /// Creates a new contact group from the provided contact group.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <returns></returns>
    public ContactGroup CreateContactGroup(ContactGroup group)
    {
      logger.Trace("Creating a new contact group with group name {groupName}", group.Name);

      // Only the name and client data of the given group are sent; any other field on it is
      // ignored.
      CreateContactGroupRequest request = new CreateContactGroupRequest()
      {
        ContactGroup = new ContactGroup()
        {
          Name = group.Name,
          ClientData = group.ClientData
        }
      };

      ContactGroup newGroup = connectionsService.ContactGroups.Create(request).
          ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(CreateContactGroup)}");

      // The caller should keep the returned group, which carries the server-assigned resource
      // name.
      logger.Trace("Succesfully created a new contact group with group name {groupName}", group.Name);

      return newGroup;
    }

    public ContactGroup UpdateContactGroup(ContactGroup group)
    {
      logger.Trace("Updating the contact group with group name {groupName}", group.Name);

      // A fresh group is built from name, client data and ETag; the ETag carried over lets the
      // People API match the stored version of the group.
      var request = new UpdateContactGroupRequest
      {
        ContactGroup = new ContactGroup()
        {
          Name = group.Name,
          ClientData = group.ClientData,
          ETag = group.ETag
        },
        UpdateGroupFields = contactGroupUpdateFields,
        ReadGroupFields = contactGroupFields
      };

      // The group's resource name selects which stored group is updated.
      var updatedGroup = connectionsService.ContactGroups.Update(request, group.ResourceName).
          ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(UpdateContactGroup)}");

      logger.Trace("Successfully updated a the contact group with group name {groupName}", group.Name);

      return updatedGroup;
    }

    /// <summary>
    /// Tests the connection.
    /// </summary>
    public void TestConnection()
    {
      // Each probe reads at most one item and calls Execute directly, without the retry wrapper,
      // so the first failure reaches the caller as an exception.
      PeopleResource.ConnectionsResource.ListRequest request =
          connectionsService.People.Connections.List(ME);
      request.PersonFields = connectionsFields;

      request.PageSize = 1;

      request.Execute();

      OtherContactsResource.ListRequest otherContactsRequest =
          connectionsService.OtherContacts.List();
      otherContactsRequest.ReadMask = otherContactsReadMask;
      otherContactsRequest.PageSize = 1;

      var contactGroupsRequest = connectionsService.ContactGroups.List();
      contactGroupsRequest.GroupFields = contactGroupFields;
      contactGroupsRequest.PageSize = 1;
      contactGroupsRequest.Execute();
    }

    private Dictionary<string, Person> GetDirectoryContactsAsDictionary(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum source,
     string extProperty
     )
    {
      // The unspecified source returns null instead of an empty dictionary, so callers must handle
      // null here.
      if (source == PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEUNSPECIFIED)
      {
        logger.Trace("{context} DIRECTORYSOURCETYPEUNSPECIFIED can not be used with this method. Calling method is ignored!", source);
        return null;
      }
      string sourceString = string.Empty;

      // The label is only used in the trace message; any source other than the two cases keeps it
      // empty.
      switch (source)
      {
        case PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINCONTACT:
          sourceString = "DomainContacts";
          break;

        case PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINPROFILE:
          sourceString = "DomainProfiles";
          break;
      }
      logger.Trace("Reading all shared {context} with extended user attribute {extAttrib}", sourceString, extProperty);

      Dictionary<string, Person> result = new Dictionary<string, Person>();

      PeopleResource.ListDirectoryPeopleRequest request = connectionsService.People.ListDirectoryPeople();
      // Directory people use ReadMask rather than PersonFields, with the same field list as
      // connections.
      request.ReadMask = connectionsFields;
      // Exactly one source is requested per listing, so shared contacts and domain profiles never
      // mix in one result.
      request.Sources = source;

      do
      {
        var response = request.ExecuteWithRetry(configuration, callerMethod: $"{nameof(GooglePeopleServiceWrapper)}.{nameof(GetDirectoryContactsAsDictionary)}");

        request.PageToken = response.NextPageToken;

        if ((response.People != null) && response.People.Any())
        {
          AddContactToDict(result, response.People, extProperty);
        }
      }
      while (!string.IsNullOrEmpty(request.PageToken));

      return result;
    }

    /// <summary>
    /// Adds the contact to dictionary by the ext property or the *primary* email
    /// address of the contact person.
    /// </summary>
    /// <param name="result">The result dictionary.</param>
    /// <param name="connections">The connections.</param>
    /// <param name="extKey">The key for the ClientData Key value to retrieve..</param>
    private void AddContactToDict(Dictionary<string, Person> result,
                                  IList<Person> connections,
                                  string extKey)
    {
      // Each person is indexed either by a ClientData value or by e-mail, never both, depending on
      // whether extKey is set.
      foreach (Person person in connections)
      {
        if (string.IsNullOrEmpty(extKey))
        {
          if (person.EmailAddresses != null)
          {
            // Only an address whose metadata marks it primary counts; a person with addresses but
            // none flagged primary is not added.
            var primaryEmailAdd = person.EmailAddresses
                  .FirstOrDefault(sm => (sm.Metadata != null) && ((sm.Metadata.Primary == true)));

            if (primaryEmailAdd != null)
            {
              // The indexer overwrites, so two persons sharing a primary address leave only the
              // later one in the dictionary.
              result[primaryEmailAdd.Value] = person;
            }
          }
        }
        else if ((person.ClientData != null)
          && person.ClientData.Any())
        {
          // The key match is exact and case-sensitive, and only the first matching entry is used.
          var migrationIdEntry =
              person.ClientData.FirstOrDefault(cd =>
                 string.Equals(cd.Key, extKey));

          // Example: with extKey "id", a person whose ClientData holds id=42 is stored under "42";
          // a person with an empty id or no id entry is skipped.
          if ((migrationIdEntry != null) && !string.IsNullOrEmpty(migrationIdEntry.Value))
          {
            result[migrationIdEntry.Value] = person;
          }
        }
      }
    }

    /// <summary>
    /// Builds one batch outcome: the id is the "source_id" value found on the person, and the code
    /// and reason come from the per-person status.
    /// </summary>
    private BatchResult ConvertToBatchResult(string id, Status status, string defaultResult = null)
    {
      BatchResult result = new BatchResult() { Id = id };
      // A missing status or one without a code is treated as success: code 200 with the default
      // reason, "Success." for both batch methods.
      if ((status == null) || !status.Code.HasValue)
      {
        result.Code = 200;
        result.Reason = defaultResult;
      }
      else if (status != null)
      {
        if (status.Code.HasValue)
        {
          // Any status carrying a code value, whatever that value is, is logged as an error and
          // its code and message are copied into the result.
          string error = string.Format("Failed to update {0} with Error: {1}", status.Code.Value, status.Message);

          // The error details are written out before the summary error line.
          this.FormatAndPrintErrorDetails(status.Details);
          logger.Error(error);

          result.Code = status.Code.Value;
          result.Reason = status.Message;
        }
        else
        {
          result.Code = 500;
          result.Reason = "Unknown error";
        }
      }
      return result;
    }

    /// <summary>
    /// Formats the Google API details of the backup error.
    /// </summary>
    /// <param name="details">The details.</param>
    /// <returns></returns>
    private string FormatAndPrintErrorDetails(IList<IDictionary<string, object>> details)
    {
      // Null or empty details produce an empty string without building anything.
      if ((details == null) || !details.Any())
      {
        return string.Empty;
      }

      try
      {
        StringBuilder sb = new StringBuilder();
        // Each key/value pair from every detail entry becomes one "key: value" line, in the order
        // the details arrive.
        foreach (IDictionary<string, object> errorDetail in details)
        {
          foreach (KeyValuePair<string, object> detail in errorDetail)
          {
            sb.AppendLine($"{detail.Key}: {detail.Value}");
          }
        }

        return sb.ToString();
      }
      catch (Exception exc)
      {
        // A failure while formatting is logged at trace level only and yields an empty string
        // instead of propagating.
        logger.Trace(exc, "Error when formatting the contact details.");
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns the value of the first ClientData entry with key "source_id", not an address from
    /// the e-mail list; null when the person, its ClientData or that entry is missing.
    /// </summary>
    private string GetPrimaryEmailAddress(Person person)
    {
      if (person == null)
      {
        return null;
      }

      var entries = person.ClientData;
      if (entries == null)
      {
        return null;
      }

      // The key comparison is exact and case-sensitive; an entry whose value is null also yields
      // null, which makes the batch methods skip that person.
      return entries.FirstOrDefault(cd => cd.Key == "source_id")
   ?.Value;
    }
  }
}
