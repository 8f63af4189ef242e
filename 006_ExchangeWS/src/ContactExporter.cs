/*
 * Exports a mailbox's contacts and distribution lists in ordered passes over the contact folders.
 * First it creates an address book for each folder, plus an optional address-book group. Then it
 * exports contact items, then list items, and finally walks the list items again to write their
 * memberships. The sets contactIds, groupIds and exportedGroups carry state between these passes,
 * so the group pass must finish before the member pass starts. Each handled contact or group
 * writes a result record, with code 201 when it already exists in the store or 500 on failure, and
 * updates the success or failure counters in the statistics.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;

using NLog;
using HtmlAgilityPack;
using Independentsoft.Exchange;
using mireza.Common;
using mireza.Migration.Core;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;

/// <summary>
/// Exports the contacts and contact groups from a mailbox.
/// </summary>
internal sealed class ContactExporter : ExchangeItemExporter
{
	private static readonly Logger logger = LogManager.GetLogger("Contact");
	/// <summary>
	/// Ids that passed the null, history and in-run duplicate checks in Export, added before the
	/// save is attempted. The member pass reads it to judge whether a member contact was resolved,
	/// so an id stays here even if its save later throws.
	/// </summary>
	readonly HybridSet<string> contactIds = new HybridSet<string>(false);
	/// <summary>
	/// Ids of lists that got past the history check in ExportGroup during this run. The member pass
	/// uses it to decide whether a member is recorded as a nested group.
	/// </summary>
	readonly HybridSet<string> groupIds = new HybridSet<string>(false);
	/// <summary>
	/// Lists whose creation was attempted in this run. Lists that already existed in the store are
	/// not added, so ExportGroupMember writes no members for them.
	/// </summary>
	readonly HashSet<string> exportedGroups= new HashSet<string>();

	/// <summary>
	/// The user's import name is kept as _userId and is the user part of every contact and group id
	/// formatted here.
	/// </summary>
	public ContactExporter(Configuration configuration, ExchangeService service, UserConfiguration user, FolderMapper progress) : base(configuration)
	{
		exchangeService = service;
		_user = user;
		_userId = user.ImportName;
		context = progress;
	}

	/// <summary>
	/// Maps a folder id to the address-book group created for that folder in ExportUser. Export
	/// looks up the same key under the same condition, so folders must be processed here before
	/// their contacts are exported.
	/// </summary>
	private readonly Dictionary<string, InternalGroup> idGroupMap = new Dictionary<string, InternalGroup>();

	/// <summary>
	/// The passes must run in this order: folders and groups first, then contacts, then lists, then
	/// list members. Member resolution depends on contactIds, groupIds and exportedGroups having
	/// been filled by the earlier passes.
	/// </summary>
	public void ExportUser(UserStatistics results)
	{
		try
		{
			logger.Debug("Locating contact folders");
			List<FolderInfo> folders = context.GetContactFolderRecords();
			logger.Debug(string.Format("Located {0} contact folders",folders.Count));
			//Export the contacts from each folder
			foreach(FolderInfo folder in folders)
			{
				// Every folder gets its address book before any item is exported into it.
				CreateAddressBook(folder);

				// The root folder and folders without an id get no group. Export checks this same
				// condition before it reads idGroupMap.
				if (_configuration.CreateAddressBookGroups && folder.GetFolderType() != BasicFolderType.Root && folder.GetFolderId() != null && folder.GetFolderId().Id != null)
				{
					idGroupMap[folder.GetFolderId().Id] = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, results, folder.GetFolderName(), _userId);
				}
			}

			//Locate and export Contact items
			logger.Debug("Locating Contact items");
			ExportFolderItems(results, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.Contact"), new ItemProcessor(Export));

			//Locate and export DistributionList items
			logger.Debug("Locating DistributionList items");
			// The item filter is the message class, so this pass sees only distribution lists.
			ExportFolderItems(results, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), new ItemProcessor(ExportGroup));

			//Now we process the members
			logger.Debug("Processing distribution list members");
			// A second pass over the same lists. Running it after all lists are exported lets a
			// nested list already be in groupIds when its parent's members are written.
			ExportFolderItems(results, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), new ItemProcessor(ExportGroupMember));
		}
		catch (Exception ex)
		{
			logger.Warn(ex, "Error while processing contact items - " + ex.Message);
			// Rethrowing stops any passes that have not run yet.
			throw;
		}
	}

	private void CreateAddressBook(FolderInfo folder)
	{
		InternalAddressBook addressBook = new InternalAddressBook(_configuration, _userId);
		// The root folder always maps to the fixed name "Default_Address_Book", the same name used
		// when contacts and groups are assigned to it.
		addressBook.Name = (folder.GetFolderType() == BasicFolderType.Root ? "Default_Address_Book" : folder.GetFolderName());

		//only create the address book if it doesn't already exist
		if (!addressBook.Exists())
		{
			addressBook.Save();
		}
	}

	/// <summary>
	/// The id combines the item's own id with the user's import name.
	/// </summary>
	private void Export(Item item, UserStatistics results, FolderInfo folder)
	{
		logger.Debug("Exporting contact");
		string id = ContactImportMessage.FormatContactId(item.ItemId.Id, _userId);
		Export(item, null, null, results, folder, id, false);
	}
	/// <summary>
	/// Checks run in this order: null id, migration history, in-run duplicate, then existence in
	/// the store. Only after those is the contact loaded from one of three sources and saved.
	/// </summary>
	private void Export(Item item, Contact contactItem, Mailbox greMailbox, UserStatistics results, FolderInfo folder, string id, bool byPassDupCheck)
	{
		if (greMailbox != null)
		{
			logger.Debug("Exporting contact - ID: " +id+ " Mailbox: "+greMailbox.Name);
		}
		else
		{
			logger.Debug("Exporting contact - ID: " + id);
		}

		if (id == null)
		{
			logger.Warn("Skipping item - Id is null");
			return;
		}
		// A contact found in migration history gets an "Already migrated" result but is not added
		// to contactIds, so the member pass treats it as unresolved and falls back to other
		// lookups.
		if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
		{
			logger.Debug("Found existed result for ID = [{0}], will not re-export this item, move on to next item..", id);
			ItemResult.SaveAlreadyMigratedResult(_configuration, results, id, _userId, MessageType.Contact, true, true, "Already migrated");
			return;
		}

		ItemResultExport itemResult = new ItemResultExport(_configuration, _userId);
		itemResult.Id = id;
		itemResult.UserId = _userId;
		itemResult.DetailedType = MessageType.Contact.ToString();

		// Add returns false for an id already seen in this run, and then no second result record
		// is written.
		if (!contactIds.Add(id))
		{
			//skip item, already exported
			logger.Debug("Skipping contact[ID:{0}] already exported", id);
			return;
		}
		else
		{
			bool shouldSave = true;
			try
			{
				//don't export if item already exists
				//if not an existing item, we'll check data
				bool exists = ItemExists(id, _userId);
				// An existing contact is not rewritten. It still gets a result with code 201 and
				// counts as a success, because shouldSave stays true.
				if (!exists)
				{
					InternalContact contact = null;
					// With neither item nor contact given, as on the address fallback in the
					// member pass, the contact is built from the mailbox alone. With only an item,
					// the full contact is fetched first. With a contact given, its fields are
					// mapped together with the mailbox.
					if (contactItem == null && item == null)
					{
						logger.Debug("Loading item "+id);
						contact = ContactImportMessage.CreateInternalContactFromMailbox(_configuration, exchangeService, greMailbox, _userId, id, byPassDupCheck);
					}
					else if (contactItem == null)
					{
						logger.Debug("Loading contact "+id);
						contactItem = exchangeService.GetContact(item.ItemId, 0);
						logger.Debug("Copying contact " + id);
						contact = ContactImportMessage.CreateInternalContact(_configuration, exchangeService, contactItem, _userId, byPassDupCheck);
					}
					else
					{
						contact = ContactImportMessage.MapContactFields(_configuration, exchangeService, contactItem, greMailbox, _userId, id, byPassDupCheck);
					}
					contact.AddressBook = folder.GetFolderType() == BasicFolderType.Root ? "Default_Address_Book" : folder.GetFolderName();
					itemResult.Details = String.Format("Display Name:{0}", contact.DisplayName);


					//saves the contact data
					shouldSave = contact.Save();
					//adds the contact to the address book group of its folder
					if (_configuration.CreateAddressBookGroups && folder.GetFolderType() != BasicFolderType.Root && folder.GetFolderId() != null && folder.GetFolderId().Id != null)
					{
						// The folder's group was created in ExportUser under the identical
						// condition, so the key is expected to be present.
						AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, results, idGroupMap[folder.GetFolderId().Id], contact.Id, _userId);
					}

					logger.Debug("Contact [" + contact.EmailAddress + "]  was persited with ID = " + id);
					PageSize++;
				}
				else
				{
					itemResult.Code = 201;
					itemResult.Reason = "Item exists";
				}

				if (shouldSave)
				{
					itemResult.Save(true);
					results.ContactExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				// The failure is recorded with code 500 and the exception message and is not
				// rethrown, so the pass continues with the next item.
				results.ContactExportFailure++;
				itemResult.Code = 500;
				itemResult.Reason = ex.Message;
				itemResult.Save(true);
				logger.Warn(ex, "Exception occurred while exporting the contact item ID -"+ id +",");
			}
		}
	}

	/// <summary>
	/// Mirrors Export for lists: null id, history and in-run duplicate checks, then the full item
	/// is fetched and a group is created only if none exists.
	/// </summary>
	private void ExportGroup(Item item, UserStatistics results, FolderInfo folder)
	{
		logger.Debug("Exporting group");


		// Retrieve the ID of the Contact Group
		string id = GroupImportMessage.FormatGroupId(item.ItemId, _userId);
		logger.Debug("Group ID: " + id);
		if (id == null)
		{
			//log the error, do not throw or that will halt processing
			logger.Warn("Could not retrieve ID for group");
			return;
		}

		if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
		{
			logger.Debug("Found existed result for ID = [{0}], will not re-export this item, move on to next item..", id);
			ItemResult.SaveAlreadyMigratedResult(_configuration, results, id, _userId, MessageType.ContactGroup, true, true, "Already migrated");
			return;
		}


		ItemResultExport itemResult = new ItemResultExport(_configuration, _userId);
		itemResult.Id = id;

		// Details are set from the list item before the duplicate check, since no fetched item
		// exists yet.
		itemResult.Details=String.Format("Display Name:{0}", item.DisplayName);
		itemResult.UserId = _userId;
		itemResult.DetailedType = MessageType.ContactGroup.ToString();


		// A repeat in this run returns silently with no result record.
		if (!groupIds.Add(id))
		{
			return;
		}

		bool shouldSave = true;
		Independentsoft.Exchange.Item i;
		try
		{
			i = exchangeService.GetItem<Independentsoft.Exchange.Item>(item.ItemId, 0);

			//don't export if a contact group already exists
			//if not an existing item, we'll check data
			if (!GroupExists(id,_user.ImportName))
			{
				var contactGroup = GroupImportMessage.CreateInternalGroup(_configuration, i, _userId, folder.GetFolderName());
				contactGroup.AddressBook = folder.GetFolderType() == BasicFolderType.Root ? "Default_Address_Book" : folder.GetFolderName();
				shouldSave = contactGroup.Save();
				
				// Recorded even if Save returned false, which is enough for the member pass to
				// process this list.
				exportedGroups.Add(id);
			}
			else
			{
				itemResult.Code = 201;
				itemResult.Reason= "Item exists";
			}

			if (shouldSave)
			{
				itemResult.Save(true);
				results.GroupExportSuccess++;
			}
		}
		catch (Exception ex)
		{
			// Failures are counted and recorded with code 500 and do not stop the pass.
			results.GroupExportFailure++;
			itemResult.Code = 500;
			itemResult.Reason = ex.Message;
			itemResult.Save(true);
			logger.Warn(ex, "Exception occurred while exporting contact group id - " + id + ",");
		}

	}

	/// <summary>
	/// Resolves each expanded member to an exported contact or group id, trying the member's item
	/// id, then a directory lookup by address, then a contact built from the address itself. A
	/// member record is written only when one of those resolves.
	/// </summary>
	private void ExportGroupMember(Item item, UserStatistics results, FolderInfo folder)
	{
		// Open the group
		InternalGroupMember contactGroupMember;
		string contactGroupId;


		//Retrieve the Mail contact ID
		bool byPassDupCheck = true;
		contactGroupId = GroupImportMessage.FormatGroupId(item.ItemId, _userId);
		// Lists not created in this run are skipped entirely.
		if (!exportedGroups.Contains(contactGroupId))
		{
			return;
		}
		logger.Debug("Exporting group member from "+ contactGroupId);
		try
		{
			// Query members in the ContactGroup
			IList<Mailbox> mailboxes;
			Independentsoft.Exchange.Item  baseItem = exchangeService.GetItem<Independentsoft.Exchange.Item>(item.ItemId,0);
			logger.Debug("Expanding list");
			// The server expands the list into mailbox entries, which may be contacts, nested
			// lists or bare addresses.
			ExpandDistributionListResponse expand = exchangeService.ExpandDistributionList(baseItem.ItemId,0);
			if(expand == null)
			{
				logger.Warn("Could not expand distribution list members - no results");
				return;
			}
			
			mailboxes = expand.Mailboxes;
			if (mailboxes == null)
			{
				logger.Warn("Could not expand distribution list members - no results");
				return;
			}
			logger.Debug(string.Format("Expanded distribution list members into {0} mailboxes", mailboxes.Count));

			// Write the data for each member
			foreach (Mailbox mailbox in mailboxes)
			{
				// True means the member was resolved by item id. False sends the member to the
				// address-based fallback below.
				bool exportMailbox = false;
				//check if one of the contacts or groups imported - if not export it
				string memberId = null;
				//if it has a item id - we need to validate if this is a contact or not.
				if (mailbox.ItemId != null)
				{
					exportMailbox = true;
					logger.Debug(string.Format("Mailbox {0} has an item id [{1}] and is type [{2}] and will be treated as a contact", mailbox.EmailAddress, mailbox.ItemId.Id, mailbox.Type));
					// Nested lists get the group id format and everything else the contact id
					// format, so the id can be matched against groupIds or contactIds later.
					memberId = mailbox.Type == MailboxType.PublicGroup ? GroupImportMessage.FormatGroupId(mailbox.ItemId, _userId) : ContactImportMessage.FormatContactId(mailbox.ItemId.Id, _userId);
					logger.Debug("Determined memberId for "+mailbox.EmailAddress + " to be "+memberId);
					// A contact already exported in this run needs no new export and keeps
					// exportMailbox true.
					if (!contactIds.Contains(memberId))
					{
						logger.Debug("Will attempt to export " + mailbox.EmailAddress + " since it wasn't previously backed up - Id:" + mailbox.ItemId.Id);
						try
						{
							//we'll use the item Id to locate the contact
							logger.Debug("Locating "+mailbox.EmailAddress+ " from Id "+mailbox.ItemId.Id);
							Independentsoft.Exchange.Contact contact = exchangeService.GetContact(mailbox.ItemId, 0);
							if (contact != null)
							{
								logger.Debug("Exporting "+mailbox.EmailAddress+" from Id " + mailbox.ItemId.Id);
								// byPassDupCheck is true for member exports. Success is judged
								// afterwards by whether memberId made it into contactIds.
								Export(contact, contact, mailbox, results, folder, memberId, byPassDupCheck);
								if (!contactIds.Contains(memberId))
								{
									logger.Warn("Unable to resolve the contact using id, will move on to using email address " + mailbox.EmailAddress + " - " + mailbox.Name);

									// Clearing exportMailbox sends this member to the address
									// fallback below.
									exportMailbox = false;
								}
								logger.Debug("Credit for " + mailbox.EmailAddress + " referencing " + memberId);
							}
							
						}
						catch (Exception ex)
						{
							logger.Warn(ex, "Error resolving "+ mailbox.ItemId.Id+" to a contact using id. "+ mailbox.EmailAddress);
							// Any error on the item-id path falls back to the address lookup
							// rather than dropping the member.
							exportMailbox = false;
						}

					}
				}
				
				//pull contact using just the email address
				if (!exportMailbox)
				{
					logger.Debug("Could not locate {0} ({1}, type {2}, routing {3}) using item Id, searching using email address", mailbox.EmailAddress, mailbox.Name, mailbox.Type, mailbox.RoutingType);
					// Returns the id of a contact exported from a directory match, or null when no
					// resolution produced one.
					memberId = ResolveMailbox(results,folder, mailbox, byPassDupCheck);
					if (memberId == null)
					{
						// A member with an address that is not a valid email is skipped and no
						// member record is written for it.
						if (!StringUtil.IsValidEmail(mailbox.EmailAddress))
						{
							continue;
						}
						logger.Warn("Could not resolve by itemid or email address, creating " + mailbox.EmailAddress + " - " + mailbox.Name);
						//we couldn't resolve the contact from a GAL search, export it off of the mailbox
						memberId = ContactImportMessage.FormatContactId(mailbox.EmailAddress, _userId);
						Export(null, null, mailbox, results, folder, memberId, byPassDupCheck);
						if (!contactIds.Contains(memberId))
						{
							logger.Warn("Could not resolve by itemid or email address " + mailbox.EmailAddress + " - " + mailbox.Name);
							continue;
						}
					}
				}

				// Open the member
				//go ahead and write the contact group member - if we can't find the contact - don't write it

				contactGroupMember = new InternalGroupMember(_configuration, _userId);
				contactGroupMember.UserId = _userId;

				contactGroupMember.GroupName = baseItem.DisplayName;
				contactGroupMember.GroupId = contactGroupId;

				//Contact Groups can contain others contact groups and contacts
				if (mailbox.Type == MailboxType.PublicGroup && groupIds.Contains(memberId))
				{
					contactGroupMember.IsGroup = true;
					contactGroupMember.MemberId = memberId;
					logger.Debug("Relative " + memberId + " processed for group "+contactGroupMember.GroupName+" where groupid = "+ contactGroupId);

				}
				else if (contactIds.Contains(memberId))
				{
					contactGroupMember.IsGroup = false;
					contactGroupMember.MemberId = memberId;
					logger.Debug("Relative " + memberId + " processed for group " + contactGroupMember.GroupName + " where groupid = " + contactGroupId);
				}

				if(contactGroupMember.MemberId != null)
				{
					contactGroupMember.Save();
					logger.Debug("Relative " + memberId + " stored for group " + contactGroupMember.GroupName + " where groupid = " + contactGroupId);
				}
				else
				{
					logger.Debug("Relative " + memberId + " not persisted for group " + contactGroupMember.GroupName + " where groupid = " + contactGroupId+", will try later as a subsequent contact group.");
				}
			}

		}
		catch (Exception ex)
		{
			// An error here abandons the remaining members of this list and records one result for
			// the list with code 500.
			logger.Warn(ex, "Error processing distribution group member for group id +"+contactGroupId+" ,");
			ItemResult.SaveGroupExportResult(_configuration, results, contactGroupId, _user.ImportName, "Group member", ex, 500);
		}
	}

	/// <summary>
	/// Searches the directory by the member's address and tries each resolution in turn. It returns
	/// the first id that ends up in contactIds. All exceptions are logged and it returns null, so
	/// the caller can still build the contact from the address.
	/// </summary>
	private string ResolveMailbox(UserStatistics results, FolderInfo folder,  Mailbox mailbox, bool byPassDupCheck)
	{
		string id=null;
		logger.Debug("Resolving mailbox "+mailbox.EmailAddress + " - " + mailbox.Name);
		try
		{
			ResolveNamesResponse response = exchangeService.ResolveName(mailbox.EmailAddress, ResolveNamesSearchScope.ActiveDirectory, true, 0);
			foreach (Resolution resolution in response.Resolutions)
			{
				//in the case of deleted contacts, contact will be null, but the mailbox resolution is still returned
				if (resolution.Contact != null)
				{
					logger.Debug("Resolved Email " + resolution.Contact.Email1Address + " - " + resolution.Contact.DisplayName);
					logger.Debug(
					"MailboxAddress {0}" +
					" Resolved Email 1 {1}" + 
					" Resolved Email 2 {2}" + 
					" Resolved Email 3 {3}" + 
					" Display Name {4}" +
					" Email 1 DisplayName {5}" + 
					" Email 2 Display Name {6}" +
					" Email 3 DisplayName {7}" +
					" Given Name {8}" +
					" Surname {9}" +
					" Complete Name {10}" +
					" Email 1 DisplayAs {11}" +
					" Email 2 DisplayAs {12}" + 
					" Email 3 DisplayAs {13}",
					mailbox.EmailAddress,
					resolution.Contact.Email1Address,
					resolution.Contact.Email2Address,
					resolution.Contact.Email3Address,
					resolution.Contact.DisplayName,
					resolution.Contact.Email1DisplayName,
					resolution.Contact.Email2DisplayName,
					resolution.Contact.Email3DisplayName,
					resolution.Contact.GivenName,
					resolution.Contact.Surname,
					resolution.Contact.CompleteName,
					resolution.Contact.Email1DisplayAs,
					resolution.Contact.Email2DisplayAs,
					resolution.Contact.Email3DisplayAs
					);
					// The id uses the resolved mailbox's address, which can differ from the
					// address that was searched.
					id = ContactImportMessage.FormatContactId(resolution.Mailbox.EmailAddress, _userId);
					Export(resolution.Contact, resolution.Contact, mailbox, results, folder,  id, byPassDupCheck);
					if (!contactIds.Contains(id))
					{
						logger.Warn("Could not resolve mailbox from address [by ResolveName] " + resolution.Contact.Email1Address + " - " + resolution.Contact.DisplayName);
						continue;
					}
					else
					{
						return id;
					}
				} else
				{
					//sometimes we get a contact == null but mailbox item id isn't. try to use the item id from the mailbox 
					if (!string.IsNullOrEmpty(resolution?.Mailbox?.ItemId?.Id))
					{
						logger.Debug("Found Mailbox ItemId = "+resolution.Mailbox.ItemId.Id+" for Mailbox address "+mailbox.EmailAddress+" and will try to export using getcontact");
						id = ContactImportMessage.FormatContactId(resolution.Mailbox.ItemId.Id, _userId);
						try
						{
							logger.Debug("Export MailboxAddress " + mailbox.EmailAddress + " Resolved from Id " + resolution.Mailbox.ItemId.Id);
							Independentsoft.Exchange.Contact c = exchangeService.GetContact(resolution.Mailbox.ItemId, 0);
							if (c != null)
							{
								logger.Debug("Exported MailboxAddress " + mailbox.EmailAddress + " Resolved from Id " + resolution.Mailbox.ItemId.Id);
								Export(c, c, mailbox, results, folder, id, byPassDupCheck);
								if (!contactIds.Contains(id))
								{
									logger.Warn("Could not resolve mailbox from address [by resolveName (mailbox.ItemId)] " + resolution.Mailbox.EmailAddress + " - " + resolution.Mailbox.Name);
								}
								else
								{
									return id;
								}
							}
						}   catch (Exception ex)
						{
							logger.Warn(ex, "Exception occurred while resolving email for getContact using mailbox data - item id:" + resolution.Mailbox.ItemId.Id);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// A failed lookup ends the search, and the method returns null.
			logger.Warn("Exception occurred while exporting contact email [by ResolveName]" + ex.Message);
		}
		return null;
	}

	/// <summary>
	/// Asks the store whether a contact with this id exists for the user, using an object that has
	/// only its id set.
	/// </summary>
	private bool ItemExists(string id, string userid)
	{
		InternalContact contact = new InternalContact(_configuration, userid);
		contact.Id = id;
		return contact.Exists();
	}

	/// <summary>
	/// Same check for groups. It is called with _user.ImportName, which the constructor also stored
	/// as _userId.
	/// </summary>
	private bool GroupExists(string id, string userid)
	{
		InternalGroup group = new InternalGroup(_configuration, userid);
		group.Id = id;
		return group.Exists();
	}
}
