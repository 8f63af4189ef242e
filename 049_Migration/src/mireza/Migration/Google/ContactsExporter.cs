/*
 * Exports one user's Google contacts and contact groups, read through the people service wrapper,
 * into the migration's internal store, recording an item result and statistics for each item.
 * ExportContactGroups saves either a single deprovisioning label or the optional My Contacts group
 * followed by every group from the wrapper; ExportContacts saves the regular contacts, then the
 * "other contacts" after moving each into My Contacts. Both save paths build an internal id from
 * the item and the encoded export email, stop on a missing id, and report items already in the
 * migration history as already migrated. They also drop repeats seen earlier in this run, and mark
 * items whose internal record already exists with code 201 "SKIPPED". The groups registered so far
 * are handed to contact creation, so which groups a contact can refer to depends on
 * ExportContactGroups having run first on the same instance.
 */
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using NLog;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.PeopleApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Implementation to Migrate Contacts/People using the PeopleAPI.
    /// </summary>
    internal sealed class ContactsExporter
    {
        private static Logger logger = LogManager.GetLogger("GMigratePeopleAPI");
        private readonly string importName;
        private readonly Configuration configuration;
        /// <summary>
        /// Incremented once per newly created and successfully saved contact; skipped,
        /// history-matched, duplicate and failed contacts leave it unchanged.
        /// </summary>
        private int totalContactsExported;
        private IGooglePeopleServiceWrapper peopleServiceWrapper;
        /// <summary>
        /// Internal contact ids already handled in this run; Add returns false for a repeat, which
        /// is how a second occurrence of the same contact is dropped.
        /// </summary>
        private readonly HybridSet<string> exportedContacts = new HybridSet<string>(true);
        /// <summary>
        /// Groups registered in this run. It serves as the duplicate check for groups and is passed
        /// to GoogleContact.CreateContact for every contact saved afterwards.
        /// </summary>
        private readonly List<GoogleGroupIdentifier> exportedGroups = new List<GoogleGroupIdentifier>();
        /// <summary>
        /// The export-side email with its at symbol encoded; it goes into every contact and group
        /// id built by this class.
        /// </summary>
        private readonly string encodedAtSymbolEmail;

        public ContactsExporter(Configuration config, UserConfiguration user, IGooglePeopleServiceWrapper peopleServiceWrapper)
        {
            this.configuration = config;
            this.importName = user.ImportName;
            // Direction.Export selects which configured email identifies the source account.
            var email = GoogleAddressUtil.GetEmail(user, config, Direction.Export);
            this.encodedAtSymbolEmail = GoogleAddressUtil.EncodeAtSymbol(email);

            this.peopleServiceWrapper = peopleServiceWrapper;
        }

        public void TestConnection()
        {
            this.peopleServiceWrapper.TestConnection();
        }

        public void ExportContacts(UserStatistics requestStatistics)
        {
            logger.Debug("Export user contacts");

            // The address book is saved with a start message before any contact is processed.
            ItemExporterBase.SaveAddressBook(this.configuration, this.importName, "Starting Export.");

            foreach (var contact in this.peopleServiceWrapper.GetContacts())
            {
                this.SaveContact(contact, requestStatistics);
            }

            // Other contacts get the same save path as regular contacts once their memberships are
            // replaced below.
            foreach (var otherContact in this.peopleServiceWrapper.GetOtherContacts(true))
            {
                // Any memberships the other contact had are discarded and replaced by exactly one
                // membership in My Contacts, so it is exported as a member of that group.
                otherContact.Memberships = new List<Membership>
                {
                    new Membership
                    {
                        ContactGroupMembership = new ContactGroupMembership
                        {
                            ContactGroupResourceName = PeopleApi.ContactsFields.MyContactsGroupResorceName,
                        },
                    },
                };
                SaveContact(otherContact, requestStatistics);
            }
        }

        public void ExportContactGroups(UserStatistics requestStatistics)
        {
            logger.Debug("Export contact groups");

            // If using deprovisioning mode, ignore settings
            if (this.configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(this.configuration.Deprovisioning.GoogleContactsLabel))
            {
                // The label becomes both the group name and the suffix of its resource name, e.g.
                // label "Old" gives resource name "contactGroups/Old".
                var sdtLabel = this.configuration.Deprovisioning.GoogleContactsLabel;
                logger.Debug("Use label name {0} for SDT migration", sdtLabel);
                var SDTGroup = new ContactGroup
                {
                    Name = sdtLabel,
                    ResourceName = "contactGroups/" + sdtLabel
                };
                this.SaveContactGroup(SDTGroup, requestStatistics);
                // Returning here means neither My Contacts nor any group from the wrapper is
                // exported in this mode.
                return;
            }
            // else if original contacts are written to myContact don't export them here
            else if (!this.configuration.UseMyContacts)
            {
                // A synthetic My Contacts group is registered before the wrapper's groups; if the
                // wrapper also yields a group with the same internal id, the duplicate check in
                // SaveContactGroup drops it.
                var myContactGroup = new ContactGroup
                {
                    ResourceName = PeopleApi.ContactsFields.MyContactsGroupResorceName,
                    Name = PeopleApi.ContactsFields.MyContactsGroupName,
                };
                this.SaveContactGroup(myContactGroup, requestStatistics);
            }

            foreach (var group in this.peopleServiceWrapper.GetContactGroups())
            {
                SaveContactGroup(group, requestStatistics);
            }
        }

        /// <summary>
        /// Returns null when the person or its metadata is missing; callers treat a null id as a
        /// contact that cannot be saved.
        /// </summary>
        private string CreateContactId(Person builder)
        {
            if (builder is null)
            {
                logger.Warn("Can not create contact id! contact is null");
                return null;
            }

            if (builder.Metadata is null)
            {
                logger.Warn($"Can not create contact id! metadata is null");
                return null;
            }
            return GoogleContact.CreateInternalContactId(builder, this.encodedAtSymbolEmail);
        }

        /// <summary>
        /// Returns null only for a null group; otherwise the id comes from GoogleContactGroup with
        /// the encoded email.
        /// </summary>
        private string CreateGroupId(ContactGroup group)
        {
            if (group is null)
            {
                logger.Warn("Can not create group id! group is null");
                return null;
            }

            return GoogleContactGroup.CreateInternalGroupId(group, this.encodedAtSymbolEmail);
        }

        private void SaveContact(Person contact, UserStatistics requestStatistics)
        {
            // The id is computed before logging so the trace or debug line shows it even when it
            // is null.
            var internalContactId = this.CreateContactId(contact);
            ItemResultExport itemResultExport;

            if (logger.IsTraceEnabled)
            {
                var emailAddresses = string.Empty;

                if (contact.EmailAddresses?.Any() == true)
                {
                    emailAddresses = string.Join(";", contact.EmailAddresses.Select(e => e.Value));
                }

                logger.Trace("Start migrating contact[{0}]:{1}.", internalContactId, emailAddresses);
            }
            else
            {
                logger.Debug("Start migrating contact[{0}].", internalContactId);
            }

            if (internalContactId is null)
            {
                logger.Warn("Dont Save contact without ID");
                return;
            }

            // The history check comes before the duplicate check, so a contact found in history is
            // reported as already migrated each time it appears.
            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this.configuration, this.importName, internalContactId))
            {
                logger.Debug("Contact[{0}] was already migrated", internalContactId);
                ItemResult.SaveAlreadyMigratedResult(this.configuration,
                    requestStatistics,
                    internalContactId,
                    this.importName,
                    MessageType.Contact);

                return;
            }

            itemResultExport = new ItemResultExport(this.configuration, this.importName)
            {
                Id = internalContactId,
                UserId = this.importName,
                DetailedType = MessageType.Contact.ToString(),
            };

            // check for duplicated contacts and drop
            if (!this.exportedContacts.Add(internalContactId))
            {
                return;
            }

            try
            {
                // The existence check rebuilds the same id and asks the internal store; an
                // existing record is not overwritten but recorded as skipped.
                if (!IsContactAlreadyMigrated(contact, this.importName))
                {
                    var internalContact = GoogleContact.CreateContact(
                        configuration, contact, this.importName, this.exportedGroups, this.encodedAtSymbolEmail);

                    itemResultExport.Details = $"Migrated user contact :{internalContact.DisplayName}";

                    if (!internalContact.Save())
                    {
                        // Throwing routes an unsuccessful save into the catch below, which records
                        // code 500 with this message.
                        throw new InvalidOperationException("Contact could not be saved");
                    }

                    // This counts only newly created and saved contacts.
                    this.totalContactsExported++;
                }
                else
                {
                    itemResultExport.Code = 201;
                    itemResultExport.Reason = "SKIPPED";
                }

                // When Save returns false, the catch below records the failure. A skipped contact
                // counts as a success with code 201.
                itemResultExport.Save(saveResult: true);
                // Reached for both newly created and skipped contacts, so both count as success.
                requestStatistics.ContactExportSuccess++;
            }
            catch (Exception exception) // NOSONAR
            {
                // Any exception, including from CreateContact, is counted and recorded as code 500
                // with the exception message, and the export continues with the next contact.
                requestStatistics.ContactExportFailure++;
                itemResultExport.Code = 500;
                itemResultExport.Reason = exception.Message;
                itemResultExport.Save(saveResult: true);

                logger.Warn(exception, "Exception when storing contact");
            }
        }

        /// <summary>
        /// Unlike SaveContact, the group is registered in exportedGroups before the history check,
        /// so groups already migrated in an earlier run are still available to contact creation.
        /// </summary>
        private void SaveContactGroup(ContactGroup group, UserStatistics requestStatistics)
        {
            var internalContactGroupId = this.CreateGroupId(group);
            logger.Debug("Start migrating contact group[{0}] {1}.", internalContactGroupId, group.Name);

            if (internalContactGroupId is null)
            {
                logger.Warn("Cannot save group without id!");
                return;
            }

            // A linear scan by id; the first group with a given internal id wins and later ones
            // are ignored without a result.
            if (this.exportedGroups.Any(g => g.Id == internalContactGroupId))
            {
                return;
            }

            this.exportedGroups.Add(new GoogleGroupIdentifier
            {
                Id = internalContactGroupId,
                Name = group.Name,
                ResourceName = group.ResourceName,
                IsSystemGroup = group.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString()
            });

            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this.configuration, this.importName, internalContactGroupId))
            {
                logger.Debug("Contact[{0}] was already migrated", internalContactGroupId);
                ItemResult.SaveAlreadyMigratedResult(this.configuration,
                    requestStatistics,
                    internalContactGroupId,
                    this.importName,
                    MessageType.Group);
                return;
            }

            var itemResultExport = new ItemResultExport(this.configuration, this.importName)
            {
                Id = internalContactGroupId,
            };
            if (group.Name != null)
            {
                itemResultExport.Details = $"Migrated user contact :{group.Name}";
            }

            itemResultExport.DetailedType = MessageType.Group.ToString();

            // Starts true so a skipped group, which performs no save, falls through to the success
            // branch.
            var saveResult = true;
            try
            {
                if (!this.IsGroupAlreadyMigrated(group, this.importName))
                {
                    var internalContactGroup = GoogleContactGroup.CreateGroup(configuration, group, this.importName, this.encodedAtSymbolEmail);

                    saveResult = internalContactGroup.Save();
                }
                else
                {
                    itemResultExport.Code = 201;
                    itemResultExport.Reason = "SKIPPED";
                }
                if (saveResult)
                {
                    itemResultExport.Save(saveResult: true);
                    requestStatistics.GroupExportSuccess++;
                }
                else
                {
                    // A false result from the group save is turned into an exception so the catch
                    // records it with code 500.
                    throw new InvalidOperationException("Group could not be saved");
                }
            }
            catch (Exception exception) // NOSONAR
            {
                requestStatistics.GroupExportFailure++;
                itemResultExport.Code = 500;
                itemResultExport.Reason = exception.Message;
                itemResultExport.Save(saveResult: true);

                logger.Warn(exception, "Exception when storing group {0}", new object[] { internalContactGroupId });
            }
        }

        /// <summary>
        /// Builds an InternalContact carrying only the id and asks whether that record already
        /// exists for the import name.
        /// </summary>
        private bool IsContactAlreadyMigrated(Person contact, string importName)
        {
            var contactId = this.CreateContactId(contact);

            return new InternalContact(this.configuration, importName)
            {
                Id = contactId
            }.Exists();
        }

        /// <summary>
        /// Same as the contact check, using the group id and an InternalGroup.
        /// </summary>
        private bool IsGroupAlreadyMigrated(ContactGroup group, string importName)
        {
            var groupId = this.CreateGroupId(group);

            return new InternalGroup(this.configuration, importName)
            {
                Id = groupId
            }.Exists();
        }
    }
}
