/*
 * Converts contacts in both directions between the People API Person type and the program's
 * InternalContact. Each field group has a pair of Add methods. The Person overloads read the
 * Person and fill this.Contact, while the InternalContact overloads read the contact and overwrite
 * lists on this.Entry. The static CreateContact factories make an instance and run the full set of
 * Add methods in a fixed order. They return either the filled InternalContact (import) or a
 * GoogleContact wrapping the filled Person, tagged with ClientData id and hash entries (export).
 * Import also saves group memberships through InternalGroupMember.Save, keyed by an MD5 id built
 * from the export email and the contact's source id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google.PeopleApi;
using Google.Apis.PeopleService.v1.Data;

namespace mireza.Migration.Google
{
	/// <summary>
	/// google conact syncronisation
	/// </summary>
	public class GoogleContact
	{
		/// <summary>
		/// The build in extension identifier for outlook user definitions
		/// </summary>
		public const string EXTENSION_ID = "ContactId";

		/// <summary>
		/// The build in extension key for the contact hash
		/// </summary>
		public const string EXTENSION_ID_HASH = "CtsContactHash";

		/// <summary>
		/// The unique string separator used to replace user email placeholders in
		/// contact constact data.
		/// </summary>
		public const string UNIQUE_STRING_SEPARATOR = "_3d2a7_";

		public const string CONTACT_TYPE = "CONTACT";
		public const string OTHER_CONTACT_TYPE = "OTHER_CONTACT";
		/// <summary>
		/// Handed on to every InternalContact, InternalGroupMember and DomainReplacer call this
		/// instance makes.
		/// </summary>
		private Configuration configuration;
		private string guid;
		private bool m_isProfile;

		/// <summary>
		/// Stays -1 until the export factory copies contact.Operation into it.
		/// </summary>
		private int operation = -1;
		/// <summary>
		/// The Person behind Entry. The InternalContact overloads write straight into its list
		/// properties, so it must be non-null before any of them runs.
		/// </summary>
		private Person applicationContact;
		private string updatePersonFieldsId;

		/// <summary>
		/// Target of every Person overload. The import factory sets it before calling any Add
		/// method.
		/// </summary>
		private InternalContact internalContact;



		/// <summary>
		/// Private, so instances come only from the static CreateContact factories, which set
		/// Contact or Entry before filling fields.
		/// </summary>
		private GoogleContact(Configuration configuration)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// On export this is set to the InternalContact's Id, the same value written into the
		/// EXTENSION_ID client data entry.
		/// </summary>
		public string Guid
		{
			get { return this.guid; }
			set { this.guid = value; }
		}

		public bool IsProfile
		{
			get { return this.m_isProfile; }
			set { this.m_isProfile = value; }
		}

		public int Operation
		{
			get { return this.operation; }
			set { this.operation = value; }
		}

		public Person Entry
		{
			get { return this.applicationContact; }
			set { this.applicationContact = value; }
		}

		public string UpdateFieldsMask
		{
			get { return updatePersonFieldsId; }
			set { updatePersonFieldsId = value; }
		}

		public InternalContact Contact
		{
			get { return this.internalContact; }
			set { this.internalContact = value; }
		}

		/// <summary>
		/// Builds a single Name whose metadata marks it primary and copies only the non-empty
		/// parts, so unset parts stay null instead of empty strings.
		/// </summary>
		private void AddName(InternalContact person)
		{
			var googleName = new Name()
			{
				Metadata = new FieldMetadata
				{
					Primary = true
				}
			};

			if (!string.IsNullOrEmpty(person.DisplayName))
			{
				googleName.UnstructuredName = person.DisplayName;
			}

			if (!string.IsNullOrEmpty(person.ForeName))
			{
				googleName.GivenName = person.ForeName;
			}

			if (!string.IsNullOrEmpty(person.MiddleName))
			{
				googleName.MiddleName = person.MiddleName;
			}

			if (!string.IsNullOrEmpty(person.SurName))
			{
				googleName.FamilyName = person.SurName;
			}

			if (!string.IsNullOrEmpty(person.PhoneticForename))
			{
				googleName.PhoneticGivenName = person.PhoneticForename;
			}

			if (!string.IsNullOrEmpty(person.PhoneticSurname))
			{
				googleName.PhoneticFamilyName = person.PhoneticSurname;
			}

			if (!string.IsNullOrEmpty(person.PhoneticMiddleName))
			{
				googleName.PhoneticMiddleName = person.PhoneticMiddleName;
			}

			if (!string.IsNullOrEmpty(person.Prefix))
			{
				googleName.HonorificPrefix = person.Prefix;
			}

			if (!string.IsNullOrEmpty(person.Postfix))
			{
				googleName.HonorificSuffix = person.Postfix;
			}

			// Names is replaced, not merged, so any further names already on an existing Person
			// are dropped.
			Entry.Names = new List<Name> { googleName };

			// Nicknames is always reset, even when the contact has no nickname or maiden name,
			// which clears nicknames on a reused entry.
			Entry.Nicknames = new List<Nickname>();

			if (!string.IsNullOrEmpty(person.Nickname))
			{
				// Regex.Split treats NICKNAME_SEPARATOR as a regular expression pattern. Every
				// piece becomes its own Nickname, including the empty pieces that come from
				// adjacent or trailing separators.
				if (person.Nickname.Contains(Constants.NICKNAME_SEPARATOR))
				{
					string[] nicknames = Regex.Split(person.Nickname, Constants.NICKNAME_SEPARATOR);

					foreach (string nickname in nicknames)
					{
						Entry.Nicknames.Add(
							new Nickname()
							{
								Value = nickname,
							});
					}
				}
				else
				{
					this.Entry.Nicknames.Add(
						new Nickname()
						{
							Value = person.Nickname
						});
				}
			}

			// The maiden name is added as one more Nickname. On import AddName(Person) joins all
			// nicknames, so it comes back merged into Nickname, not into MaidenName.
			if (!string.IsNullOrEmpty(person.MaidenName))
			{
				Entry.Nicknames.Add(new Nickname()
				{
					Value = person.MaidenName,
				});
			}
		}

		/// <summary>
		/// Picks the first name whose metadata has Primary set to true, and falls back to the first
		/// name when none is marked. Only non-empty parts are copied, so values already on Contact
		/// survive parts that Google leaves blank.
		/// </summary>
		private void AddName(Person entry)
		{
			if (entry.Names == null || !entry.Names.Any())
			{
				return;
			}

			var googleName = entry.Names.First();

			// Names without metadata, or with Primary unset, are passed over here but can still be
			// chosen through the First() fallback above.
			foreach (var name in entry.Names)
			{
				if (name.Metadata == null)
				{
					continue;
				}
				if (!name.Metadata.Primary.HasValue)
				{
					continue;
				}
				if (name.Metadata.Primary.Value)
				{
					googleName = name;
					break;
				}
			}

			// DisplayName takes priority over UnstructuredName. With both empty, DisplayName stays
			// unset, and AddEmailAddresses(Person) may later fill it with an address.
			if (!string.IsNullOrEmpty(googleName.DisplayName))
			{
				this.Contact.DisplayName = googleName.DisplayName;
			}
			else if (!string.IsNullOrEmpty(googleName.UnstructuredName))
			{
				this.Contact.DisplayName = googleName.UnstructuredName;
			}
			if (!string.IsNullOrEmpty(googleName.GivenName))
			{
				this.Contact.ForeName = googleName.GivenName;
			}

			if (!string.IsNullOrEmpty(googleName.FamilyName))
			{
				this.Contact.SurName = googleName.FamilyName;
			}

			if (!string.IsNullOrEmpty(googleName.MiddleName))
			{
				this.Contact.MiddleName = googleName.MiddleName;
			}

			if (!string.IsNullOrEmpty(googleName.PhoneticGivenName))
			{
				this.Contact.PhoneticForename = googleName.PhoneticGivenName;
			}

			if (!string.IsNullOrEmpty(googleName.PhoneticFamilyName))
			{
				this.Contact.PhoneticSurname = googleName.PhoneticFamilyName;
			}

			if (!string.IsNullOrEmpty(googleName.PhoneticMiddleName))
			{
				this.Contact.PhoneticMiddleName = googleName.PhoneticMiddleName;
			}

			if (!string.IsNullOrEmpty(googleName.HonorificPrefix))
			{
				this.Contact.Prefix = googleName.HonorificPrefix;
			}

			if (!string.IsNullOrEmpty(googleName.HonorificSuffix))
			{
				this.Contact.Postfix = googleName.HonorificSuffix;
			}

			// Joins the non-empty nickname values with NICKNAME_SEPARATOR, the reverse of the
			// split done on export. An empty result leaves Nickname untouched.
			if (entry.Nicknames != null)
			{
				var nickname = string.Join(
						Constants.NICKNAME_SEPARATOR,
						entry.Nicknames
							.Where(n => !string.IsNullOrEmpty(n.Value))
							.Select(n => n.Value));
				if (!string.IsNullOrEmpty(nickname))
				{
					this.Contact.Nickname = nickname;
				}
			}
		}

		/// <summary>
		/// Adds an email addresses to the google contact entry.
		/// </summary>
		/// <param name="contact">The contact.</param>
		public void AddEmailAddresses(InternalContact contact)
		{
			// Each stored address is split on COLON_CHAR into address, primary flag and an
			// optional type. Three parts (address, true, home) give a lowercased Value, Primary
			// true and Type home. Two parts give Type work. With an empty contact list the entry's
			// EmailAddresses are left as they are, not cleared.
			if (contact.EmailAddresses.Count > 0)
			{
				Entry.EmailAddresses = new List<EmailAddress>();
				foreach (string emailAddress in contact.EmailAddresses)
				{
					if (!string.IsNullOrEmpty(emailAddress))
					{
						// The split has no count limit, so a stored value with more than three
						// parts uses only the first three. Entries with fewer than two parts or an
						// empty address are skipped.
						string[] emailParsed = emailAddress.Split(Constants.COLON_CHAR);
						if ((emailParsed.Length >= 2)
						    && (!string.IsNullOrEmpty(emailParsed[0])))
						{
							string emailId = emailParsed[0].ToLowerInvariant();
							// A second part that is not a boolean leaves isPrimary false, since
							// TryParse's result is ignored.
							bool.TryParse(
								emailParsed[1], out var isPrimary);

							string type = PersonContactTypes.work.ToString();
							if ((emailParsed.Length > 2)
							    && (emailParsed[2] != null))
							{
								type = emailParsed[2];
							}

							// The address is passed by ref. Whatever value the replacer leaves in
							// it becomes the Value sent to Google.
							DomainReplacer.ReplaceDomainAddreses(
								ref emailId,
								DomainReplacementType.ReplaceIfEmpty,
								this.configuration);

							var mailEntry = new EmailAddress()
							{
								Value = emailId,
								Type = type,
								Metadata = new FieldMetadata
								{
									Primary = isPrimary,
								}
							};
							Entry.EmailAddresses.Add(mailEntry);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the email addresses.
		/// </summary>
		/// <param name="entry">The entry.</param>
		public void AddEmailAddresses(Person entry)
		{
			// Appends through Contact.AddEmailAddress instead of replacing a list, so it adds to
			// whatever the contact already holds.
			if (entry.EmailAddresses != null)
			{
				foreach (var email in entry.EmailAddresses)
				{
					if (!string.IsNullOrEmpty(email.Value))
					{
						// Only addresses that ExtractEmailAddress reduces to a non-empty string
						// are kept.
						string emailAddress = email.Value.ExtractEmailAddress();
						if (!string.IsNullOrEmpty(emailAddress))
						{
							// The label prefers FormattedType over Type and stays empty when both
							// are missing.
							string label = string.Empty;
							if (!string.IsNullOrEmpty(email.FormattedType))
							{
								label = email.FormattedType;
							}
							else if (!string.IsNullOrEmpty(email.Type))
							{
								label = email.Type;
							}

							// An unset Primary counts as false.
							bool isPrimary = email.Metadata.Primary ?? false;

							// The TrimEnd on COLON_CHAR drops trailing separators that an empty
							// label would leave behind, so an unlabeled address is stored in the
							// shorter form the export side reads as Type work.
							this.Contact.AddEmailAddress(
								string.Format(
									Constants.CONTACT_EMAILADDRESS_FORMAT,
									emailAddress,
									isPrimary,
									label).TrimEnd(Constants.COLON_CHAR),
								isPrimary);

							// The first usable address becomes DisplayName only when
							// AddName(Person), which runs earlier, found no display or
							// unstructured name.
							if (string.IsNullOrEmpty(this.Contact.DisplayName))
							{
								this.Contact.DisplayName = emailAddress;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces all memberships on Entry with one ContactGroupMembership per resource name, in
		/// order and keeping duplicates. An empty list clears every membership.
		/// </summary>
		public void AddGroupMembership(List<string> groupResourceNames)
		{
			Entry.Memberships = new List<Membership>();
			foreach (var resourceName in groupResourceNames)
			{
				var ms = new Membership()
				{
					ContactGroupMembership = new ContactGroupMembership()
					{
						ContactGroupResourceName = resourceName
					}
				};
				Entry.Memberships.Add(ms);
			}
		}

		/// <summary>
		/// Adds the group membership.
		/// </summary>
		/// <param name="entry">The entry.</param>
		/// <param name="userId">The user identifier.</param>
		public void AddGroupMembership(
			Person entry,
			string userId,
			List<GoogleGroupIdentifier> exportedGroups,
			string userExportEmail)
		{
			// For each membership, finds a matching exported group and saves an
			// InternalGroupMember that links the hashed contact id to it. Memberships without
			// ContactGroupMembership, or matching no exported group, are skipped.
			if (entry.Memberships != null)
			{
				// Computed once per contact. It equals the Id that the private CreateContact
				// assigns, so saved rows point at the same local contact.
				var hashedContactId = CreateInternalContactId(entry, userExportEmail);


				foreach (var groupEntry in entry.Memberships)
				{
					if (groupEntry.ContactGroupMembership is null)
					{
						continue;
					}

					var groupResourceName = groupEntry.ContactGroupMembership.ContactGroupResourceName;
					var groupId = groupEntry.ContactGroupMembership.ContactGroupId;

					var isSystemMembership = false;

					// Check whether the membership is an exported system group
					// or an exported user group
					var isUserGroupMembership =
						exportedGroups.FirstOrDefault(g => g.Name == groupId && g.IsSystemGroup);

					// The first lookup compares the membership's ContactGroupId with Name for
					// groups flagged IsSystemGroup. This one compares resource names for groups
					// that are not system groups.
					var memberGroup =
						exportedGroups.FirstOrDefault(
							g => g.ResourceName == groupResourceName && !g.IsSystemGroup);

					// A system-group match wins over a user-group match. In that case both GroupId
					// and GroupName become the raw ContactGroupId; otherwise the user group's Id
					// and Name are used.
					if (isUserGroupMembership != default(GoogleGroupIdentifier))
					{
						isSystemMembership = true;
					}
					else if (memberGroup is null)
					{
						// Google contact is not member in any exported/synced group
						continue;
					}

					var groupmember = new InternalGroupMember(
						this.configuration,
						userId)
					{
						UserId = userId,
						GroupId =
							isSystemMembership
								? groupId
								: memberGroup.Id,
						GroupName =
							isSystemMembership
								? groupId
								: memberGroup.Name,
						MemberId = hashedContactId,
					};

					// MemberId is null when CreateInternalContactId found no usable source, and
					// then nothing is saved.
					if (groupmember.MemberId != null)
					{
						groupmember.Save();
					}
				}
			}
		}

		/// <summary>
		/// Adds the IM addresses.
		/// </summary>
		/// <param name="contact">The contact.</param>
		public void AddIMAddresses(InternalContact contact)
		{
			// ImClients is replaced on every call, so a contact with no IM addresses clears them
			// on a reused entry.
			Entry.ImClients = new List<ImClient>();

			foreach (string imAddress in contact.ImAddresses)
			{
				if (!string.IsNullOrEmpty(imAddress))
				{
					// The split count of 2 keeps everything after the first separator as the
					// protocol. A value with no separator gives one part and is skipped.
					string[] googleImAddress = imAddress.Split(new[] { Constants.COLON_CHAR }, 2);
					if ((googleImAddress.Length == 2)
					    && (!string.IsNullOrEmpty(googleImAddress[0])))
					{
						var imItem = new ImClient();
						string name = googleImAddress[0].Trim();
						// The trimmed username goes through the domain replacer. If the result is
						// empty, the IM entry is dropped.
						DomainReplacer.ReplaceDomainAddreses(
							ref name,
							DomainReplacementType.ReplaceIfEmpty,
							this.configuration);

						if (!string.IsNullOrEmpty(name))
						{
							imItem.Username = name;
							// An empty protocol part, as in a username followed only by the
							// separator, falls back to IM_GTALK.
							imItem.Protocol = string.IsNullOrEmpty(googleImAddress[1])
								? Constants.IM_GTALK : googleImAddress[1];

							Entry.ImClients.Add(imItem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the IM addresses.
		/// </summary>
		/// <param name="entry">The entry.</param>
		public void AddIMAddresses(Person entry)
		{
			// Replaces the contact's ImAddresses whenever Google sends a list, even an empty one.
			// Entries without a username are skipped.
			if (entry.ImClients != null)
			{
				this.Contact.ImAddresses = new List<string>();
				foreach (ImClient im in entry.ImClients)
				{
					if (!string.IsNullOrEmpty(im.Username))
					{
						string protocol = string.Empty;
						if (!string.IsNullOrEmpty(im.FormattedProtocol))
						{
							protocol = im.FormattedProtocol;
						}
						else if (!string.IsNullOrEmpty(im.Protocol))
						{
							protocol = im.Protocol;
						}

						string imAddress = im.Username;
						// A separator always follows the username, so the export side always finds
						// two parts. When no protocol is present it substitutes IM_GTALK.
						if (!string.IsNullOrEmpty(protocol))
						{
							imAddress += $"{Constants.COLON}{im.Protocol}";
						}
						else
						{
							imAddress += Constants.COLON;
						}

						this.Contact.ImAddresses.Add(imAddress);
					}
				}
			}
		}

		/// <summary>
		///  Adds the phone numbers.
		/// </summary>
		/// <param name="contact">The contact.</param>
		public void AddPhoneNumbers(InternalContact contact)
		{
			// PhoneNumbers is always replaced, so numbers on a reused entry that the contact lacks
			// are removed.
			Entry.PhoneNumbers = new List<PhoneNumber>();

			// With custom numbers present, only they are sent and the fixed fields are ignored.
			// Otherwise each non-blank fixed field becomes one entry, in the order below.
			if (contact.HasCustomNumbers)
			{
				foreach (
					InternalContact.CustomPhone phone in
					contact.CustomNumbers)
				{
					if (!string.IsNullOrWhiteSpace(phone.Number))
					{
						var entryPhoneNumber =
							new PhoneNumber { Value = phone.Number };
						// A custom number without a label is typed custom.
						entryPhoneNumber.Type = string.IsNullOrEmpty(phone.Label)
							? PersonContactTypes.custom.ToString()
							: phone.Label;

						Entry.PhoneNumbers.Add(entryPhoneNumber);
					}
				}
			}
			else
			{
				// Both office numbers are typed work and both home numbers home, so Google cannot
				// tell the first from the second.
				if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.OfficePhoneNumber,
							Type = PersonContactTypes.work.ToString(),
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber2))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.OfficePhoneNumber2,
							Type = PersonContactTypes.work.ToString(),
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.HomePhoneNumber,
							Type = PersonContactTypes.home.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber2))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.HomePhoneNumber2,
							Type = PersonContactTypes.home.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.MobilePhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.MobilePhoneNumber,
							Type = PersonContactTypes.mobile.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.CompanyPhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.CompanyPhoneNumber,
							Type = PersonContactTypes.companyMain.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.FaxNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.FaxNumber,
							Type = PersonContactTypes.workFax.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.HomeFaxNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.HomeFaxNumber,
							Type = PersonContactTypes.homeFax.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.PagerNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.PagerNumber,
							Type = PersonContactTypes.pager.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.VoipNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.VoipNumber,
							Type = PersonContactTypes.voipNumber.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.OtherPhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.OtherPhoneNumber,
							Type = PersonContactTypes.other.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.CarPhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.CarPhoneNumber,
							Type = PersonContactTypes.car.ToString()
						});
				}

				if (!string.IsNullOrWhiteSpace(contact.CallbackPhoneNumber))
				{
					var phone = new PhoneNumber()
					{
						Value = contact.CallbackPhoneNumber,
						Type = PersonContactTypes.callback.ToString()
					};
					Entry.PhoneNumbers.Add(phone);
				}

				if (!string.IsNullOrWhiteSpace(contact.AssistantPhoneNumber))
				{
					Entry.PhoneNumbers.Add(
						new PhoneNumber()
						{
							Value = contact.AssistantPhoneNumber,
							Type = PersonContactTypes.assistant.ToString()
						});
				}
			}
		}

		public void AddPhoneNumbers(Person entry)
		{
			if (entry.PhoneNumbers != null)
			{
				// Every non-empty number is kept in CustomNumbers with its raw Type as label. The
				// fixed fields below are filled in addition.
				this.Contact.CustomNumbers = new List<InternalContact.CustomPhone>();
				foreach (PhoneNumber phone in entry.PhoneNumbers)
				{
					if (!string.IsNullOrEmpty(phone.Value))
					{
						this.Contact.CustomNumbers.Add(
							new InternalContact.CustomPhone()
							{
								Number = phone.Value,
								Label = phone.Type
							});

						if (!string.IsNullOrEmpty(phone.Type))
						{
							// Enum.TryParse matches names exactly, case included. On failure
							// phoneType holds the enum's zero value, and the switch acts on that
							// value. Types without a case, such as companyMain, reach only
							// CustomNumbers, and a later number of the same type overwrites an
							// earlier one.
							Enum.TryParse(phone.Type, out PersonContactTypes phoneType);
							switch (phoneType)
							{
								case PersonContactTypes.workFax:
									this.Contact.FaxNumber = phone.Value;
									break;
								case PersonContactTypes.homeFax:
									this.Contact.HomeFaxNumber = phone.Value;
									break;
								case PersonContactTypes.home:
									this.Contact.HomePhoneNumber = phone.Value;
									break;
								case PersonContactTypes.mobile:
									this.Contact.MobilePhoneNumber = phone.Value;
									break;
								case PersonContactTypes.work:
									this.Contact.OfficePhoneNumber = phone.Value;
									break;
								case PersonContactTypes.pager:
									this.Contact.PagerNumber = phone.Value;
									break;
								case PersonContactTypes.other:
									this.Contact.OtherPhoneNumber = phone.Value;
									break;
								case PersonContactTypes.callback:
									this.Contact.CallbackPhoneNumber = phone.Value;
									break;
								case PersonContactTypes.car:
									this.Contact.CarPhoneNumber = phone.Value;
									break;
								case PersonContactTypes.assistant:
									this.Contact.AssistantPhoneNumber = phone.Value;
									break;
								case PersonContactTypes.voipNumber:
									this.Contact.VoipNumber = phone.Value;
									break;
							}
						}
					}
				}
			}
		}

		public void AddAddresses(InternalContact contact)
		{
			// Both Addresses and Locations are replaced on every call, so a reused entry loses
			// values the contact does not have.
			Entry.Addresses = new List<Address>();
			Entry.Locations = new List<Location>();

			// As with phones, custom addresses take precedence and the fixed home, work and other
			// fields are used only when there are none.
			if (contact.HasCustomAddresses)
			{
				foreach (
					InternalContact.CustomAddress address
					in
						contact.CustomAddresses)
				{
					// When CountryCode is empty, the country name is sent as the code.
					var code = string.IsNullOrEmpty(address.CountryCode)
						? address.Country
						: address.CountryCode;
					var addressEntry = new Address
					{
						City = address.City,
						Country = address.Country,
						CountryCode = code,
						FormattedValue = address.FormattedAddress,
						PoBox = address.Pobox,
						PostalCode = address.PostCode,
						StreetAddress = address.Street,
						ExtendedAddress = address.ExtendedAddress,
						Region = address.Region
					};

					// An unlabeled custom address is typed custom.
					if (!string.IsNullOrEmpty(address.Label))
					{
						addressEntry.Type = address.Label;
					}
					else
					{
						addressEntry.Type = PersonContactTypes.custom.ToString();
					}

					Entry.Addresses.Add(addressEntry);
				}
			}
			else
			{
				// A fixed address is sent only when its formatted text is present. Street,
				// country, post code, city and state are added only when non-empty.
				if (!string.IsNullOrEmpty(contact.HomeAddress))
				{
					var addressEntry
						= new Address
						{
							FormattedValue = contact.HomeAddress,
							Type = PersonContactTypes.home.ToString()
						};

					if (!string.IsNullOrEmpty(contact.HomeAddressStreet))
					{
						addressEntry.StreetAddress = contact.HomeAddressStreet;
					}

					if (!string.IsNullOrEmpty(contact.HomeAddressCountry))
					{
						addressEntry.Country = contact.HomeAddressCountry;
					}

					if (!string.IsNullOrEmpty(contact.HomeAddressPostCode))
					{
						addressEntry.PostalCode = contact.HomeAddressPostCode;
					}

					if (!string.IsNullOrEmpty(contact.HomeAddressCity))
					{
						addressEntry.City = contact.HomeAddressCity;
					}

					if (!string.IsNullOrEmpty(contact.HomeAddressState))
					{
						addressEntry.Region = contact.HomeAddressState;
					}

					Entry.Addresses.Add(addressEntry);
				}

				if (!string.IsNullOrEmpty(contact.WorkAddress))
				{
					var addressEntry = new Address
					{
						FormattedValue = contact.WorkAddress,
						Type = PersonContactTypes.work.ToString()
					};
					if (!string.IsNullOrEmpty(contact.WorkAddressStreet))
					{
						addressEntry.StreetAddress = contact.WorkAddressStreet;
					}

					if (!string.IsNullOrEmpty(contact.WorkAddressCountry))
					{
						addressEntry.Country = contact.WorkAddressCountry;
					}

					if (!string.IsNullOrEmpty(contact.WorkAddressPostCode))
					{
						addressEntry.PostalCode = contact.WorkAddressPostCode;
					}

					if (!string.IsNullOrEmpty(contact.WorkAddressCity))
					{
						addressEntry.City = contact.WorkAddressCity;
					}

					if (!string.IsNullOrEmpty(contact.WorkAddressState))
					{
						addressEntry.Region = contact.WorkAddressState;
					}

					Entry.Addresses.Add(addressEntry);
				}

				if (!string.IsNullOrEmpty(contact.OtherAddress))
				{
					var addressEntry
						= new Address
						{
							FormattedValue = contact.OtherAddress,
							Type = PersonContactTypes.other.ToString()
						};
					if (!string.IsNullOrEmpty(contact.OtherAddressStreet))
					{
						addressEntry.StreetAddress = contact.OtherAddressStreet;
					}

					if (!string.IsNullOrEmpty(contact.OtherAddressCountry))
					{
						addressEntry.Country = contact.OtherAddressCountry;
					}

					if (!string.IsNullOrEmpty(contact.OtherAddressPostCode))
					{
						addressEntry.PostalCode = contact.OtherAddressPostCode;
					}

					if (!string.IsNullOrEmpty(contact.OtherAddressCity))
					{
						addressEntry.City = contact.OtherAddressCity;
					}

					if (!string.IsNullOrEmpty(contact.OtherAddressState))
					{
						addressEntry.Region = contact.OtherAddressState;
					}

					Entry.Addresses.Add(addressEntry);
				}
			}


			// Location is handled in both branches. It is split on TEXTSEPERATOR_SEPARATOR as a
			// regex pattern, one Location per piece, the reverse of the join in
			// AddAddresses(Person).
			if (!string.IsNullOrEmpty(contact.Location))
			{
				if (contact.Location.Contains(Constants.TEXTSEPERATOR_SEPARATOR))
				{
					string[] locations = Regex.Split(
							contact.Location,
							Constants.TEXTSEPERATOR_SEPARATOR);
					foreach (string location in locations)
					{
						Entry.Locations.Add(
							new Location()
							{
								Value = location,
							});
					}
				}
				else
				{
					Entry.Locations.Add(
						new Location()
						{
							Value = contact.Location,
						});
				}
			}
		}

		public void AddAddresses(Person entry)
		{
			if (entry.Addresses != null)
			{
				// Every address is appended to CustomAddresses, even one with all fields empty,
				// and the list is not reset first. The fixed fields are then filled according to
				// the parsed type.
				foreach (Address address in entry.Addresses)
				{
					this.Contact.CustomAddresses.Add(new InternalContact.CustomAddress()
					{
						Label = address.Type,
						City = address.City,
						Country = address.Country,
						CountryCode = address.CountryCode,
						FormattedAddress = address.FormattedValue,
						Pobox = address.PoBox,
						PostCode = address.PostalCode,
						Region = address.Region,
						Street = address.StreetAddress,
						ExtendedAddress = address.ExtendedAddress
					});

					// As with phones, a failed parse leaves the enum's zero value. A later address
					// of the same type overwrites only the parts it has non-empty.
					Enum.TryParse(address.Type, out PersonContactTypes addresstype);

					switch (addresstype)
					{
						case PersonContactTypes.home:
							if (!string.IsNullOrEmpty(address.FormattedValue))
							{
								this.Contact.HomeAddress =
									address.FormattedValue;
							}

							if (!string.IsNullOrEmpty(address.StreetAddress))
							{
								this.Contact.HomeAddressStreet =
									address.StreetAddress;
							}

							if (!string.IsNullOrEmpty(address.Country))
							{
								this.Contact.HomeAddressCountry =
									address.Country;
							}

							if (!string.IsNullOrEmpty(address.PostalCode))
							{
								this.Contact.HomeAddressPostCode =
									address.PostalCode;
							}

							if (!string.IsNullOrEmpty(address.Region))
							{
								this.Contact.HomeAddressState =
									address.Region;
							}

							if (!string.IsNullOrEmpty(address.City))
							{
								this.Contact.HomeAddressCity
									= address.City;
							}
							break;
						case PersonContactTypes.work:
							if (!string.IsNullOrEmpty(address.FormattedValue))
							{
								this.Contact.WorkAddress
									= address.FormattedValue;
							}

							if (!string.IsNullOrEmpty(address.StreetAddress))
							{
								this.Contact.WorkAddressStreet
									= address.StreetAddress;
							}

							if (!string.IsNullOrEmpty(address.Country))
							{
								this.Contact.WorkAddressCountry
									= address.Country;
							}

							if (!string.IsNullOrEmpty(address.PostalCode))
							{
								this.Contact.WorkAddressPostCode =
									address.PostalCode;
							}

							if (!string.IsNullOrEmpty(address.Region))
							{
								this.Contact.WorkAddressState = address.Region;
							}

							if (!string.IsNullOrEmpty(address.City))
							{
								this.Contact.WorkAddressCity = address.City;
							}
							break;
						case PersonContactTypes.other:
							if (!string.IsNullOrEmpty(address.FormattedValue))
							{
								this.Contact.OtherAddress =
									address.FormattedValue;
							}

							if (!string.IsNullOrEmpty(address.StreetAddress))
							{
								this.Contact.OtherAddressStreet =
									address.StreetAddress;
							}

							if (!string.IsNullOrEmpty(address.Country))
							{
								this.Contact.OtherAddressCountry =
									address.Country;
							}

							if (!string.IsNullOrEmpty(address.PostalCode))
							{
								this.Contact.OtherAddressPostCode =
									address.PostalCode;
							}

							if (!string.IsNullOrEmpty(address.Region))
							{
								this.Contact.OtherAddressState = address.Region;
							}

							if (!string.IsNullOrEmpty(address.City))
							{
								this.Contact.OtherAddressCity = address.City;
							}
							break;
					}
				}
			}

			if (entry.Locations != null
			    && entry.Locations.Any())
			{
				// Joins the non-empty location values with TEXTSEPERATOR_SEPARATOR. An empty join
				// leaves Location unchanged.
				string location = string.Join(
					Constants.TEXTSEPERATOR_SEPARATOR,
					entry.Locations.Where(l => !string.IsNullOrEmpty(l.Value))
						.Select(
							l =>
								l.Value));
				if (!string.IsNullOrEmpty(location))
				{
					this.Contact.Location = location;
				}
			}
		}

		public void AddRelations(Person person)
		{
			if (person.Relations != null
			    && person.Relations.Any())
			{
				// The import factory seeds this list, so it is normally non-null here and new
				// relations are appended after the seeded entry.
				if (this.Contact.CustomRelations == null)
				{
					this.Contact.CustomRelations = new List<InternalContact.CustomValue>();
				}
				foreach (Relation relation in person.Relations)
				{
					if (!string.IsNullOrEmpty(relation.Person))
					{
						// The switch matches the type exactly, case included. Manager, assistant
						// and spouse relations set the named fields and are also stored in
						// CustomRelations, so both places carry them.
						switch (relation.Type)
						{
							case Constants.OUTLOOK_RELATION_MANAGER:
								this.Contact.Manager = relation.Person;
								break;
							case Constants.OUTLOOK_RELATION_ASSISTANT:
								this.Contact.Assistant = relation.Person;
								break;
							case Constants.OUTLOOK_RELATION_SPOUSE:
								this.Contact.Spouse = relation.Person;
								break;
						}
						this.Contact.CustomRelations.Add(
							new InternalContact.CustomValue()
							{
								Key = relation.Type,
								Value = relation.Person
							});
					}
				}
			}
		}
		public void AddRelations(InternalContact contact)
		{
			// Relations is always replaced. Custom relations are copied first, then the named
			// fields are appended only where they are not already present.
			Entry.Relations = new List<Relation>();

			// A null list is replaced on the passed contact itself, so the caller's object
			// changes.
			if (contact.CustomRelations == null)
			{
				contact.CustomRelations = new List<InternalContact.CustomValue>();
			}
			foreach (
				InternalContact.CustomValue
					value in contact.CustomRelations)
			{
				Entry.Relations.Add(
					new Relation()
					{
						Type = value.Key,
						Person = value.Value
					});
			}

			// The named field is skipped when CustomRelations already holds the same type and
			// person, compared without regard to case. For example, an entry of the manager type
			// with person ann and Manager set to Ann produces no second relation.
			if (!string.IsNullOrEmpty(contact.Manager)
			    && !contact.CustomRelations.Any(r =>
				    string.Equals(r.Key, Constants.OUTLOOK_RELATION_MANAGER,
					    StringComparison.InvariantCultureIgnoreCase)
				    && string.Equals(r.Value, contact.Manager,
					    StringComparison.InvariantCultureIgnoreCase)))
			{
				Entry.Relations.Add(new Relation()
				{
					Type = Constants.OUTLOOK_RELATION_MANAGER,
					Person = contact.Manager
				});
			}

			if (!string.IsNullOrEmpty(contact.Assistant)
			    && !contact.CustomRelations.Any(r =>
				    string.Equals(r.Key, Constants.OUTLOOK_RELATION_ASSISTANT,
					    StringComparison.InvariantCultureIgnoreCase)
				    && string.Equals(r.Value, contact.Assistant,
					    StringComparison.InvariantCultureIgnoreCase)))
			{
				Entry.Relations.Add(new Relation()
				{
					Type = Constants.OUTLOOK_RELATION_ASSISTANT,
					Person = contact.Assistant
				});
			}

			if (!string.IsNullOrEmpty(contact.Spouse)
			    && !contact.CustomRelations.Any(r =>
				    string.Equals(r.Key, Constants.OUTLOOK_RELATION_SPOUSE,
					    StringComparison.InvariantCultureIgnoreCase)
				    && string.Equals(r.Value, contact.Spouse,
					    StringComparison.InvariantCultureIgnoreCase)))
			{
				Entry.Relations.Add(new Relation()
				{
					Type = Constants.OUTLOOK_RELATION_SPOUSE,
					Person = contact.Spouse
				});
			}
		}

		public void AddUrls(Person person)
		{
			if (person.Urls != null
			    && person.Urls.Any())
			{
				if (this.Contact.CustomUrls == null)
				{
					this.Contact.CustomUrls = new List<InternalContact.CustomValue>();
				}
				foreach (Url url in person.Urls)
				{
					if (!string.IsNullOrEmpty(url.Value))
					{
						// Only the exact types home and work feed PersonalWebSite and WorkWebSite.
						// Every URL with a value is also kept in CustomUrls.
						switch (url.Type)
						{
							case "home":
								this.Contact.PersonalWebSite = url.Value;
								break;
							case "work":
								this.Contact.WorkWebSite = url.Value;
								break;
						}
						this.Contact.CustomUrls.Add(
							new InternalContact.CustomValue()
							{
								Key = url.Type,
								Value = url.Value
							});
					}
				}
			}
		}
		/// <summary>
		/// Urls is always replaced. A null CustomUrls is set to an empty list on the passed
		/// contact.
		/// </summary>
		public void AddUrls(InternalContact contact)
		{
			Entry.Urls = new List<Url>();

			if (contact.CustomUrls == null)
			{
				contact.CustomUrls = new List<InternalContact.CustomValue>();
			}
			foreach (
				InternalContact.CustomValue
					value in contact.CustomUrls)
			{
				Entry.Urls.Add(
					new Url()
					{
						Type = value.Key,
						Value = value.Value
					});
			}

			// The duplicate check compares only the value, ordinally and case-sensitively,
			// whatever the key. A website already listed under any type is not added again.
			if (!string.IsNullOrEmpty(contact.PersonalWebSite)
			    && !contact.CustomUrls.Any(r =>
				    string.Equals(r.Value, contact.PersonalWebSite)))
			{
				Entry.Urls.Add(new Url()
				{
					Type = "home",
					Value = contact.PersonalWebSite
				});
			}

			if (!string.IsNullOrEmpty(contact.WorkWebSite)
			    && !contact.CustomUrls.Any(r =>
				    string.Equals(r.Value, contact.WorkWebSite)))
			{
				Entry.Urls.Add(new Url()
				{
					Type = "work",
					Value = contact.WorkWebSite
				});
			}
		}
		public void AddBiographies(Person person)
		{
			if (person.Biographies != null
			    && person.Biographies.Any())
			{
				// Only the first biography is read. Empty values leave Comments unchanged.
				var biography = person.Biographies.FirstOrDefault();
				if (biography != null && !string.IsNullOrEmpty(biography.Value))
				{
					this.Contact.Comments = biography.Value;
				}
			}
		}
		public void AddBiographies(InternalContact contact)
		{
			Entry.Biographies = new List<Biography>();
			if (!string.IsNullOrEmpty(contact.Comments))
			{
				// Carriage-return markers are rewritten into the form Google uses. The import side
				// copies the value back without reversing this.
				string comment = contact.Comments.Replace(
					Constants.COMMENT_CARRIAGE_RET,
					Constants.COMMENT_GOOGLE_CARRIAGERET);
				Entry.Biographies.Add(new Biography
				{
					Value = comment
				});
			}
		}
		public void AddBirthday(InternalContact contact)
		{
			// Unlike most export methods, this leaves Birthdays on a reused entry untouched when
			// the contact has no text birthday.
			if (!string.IsNullOrEmpty(contact.TextBirthDay))
			{
				var birthday = new Birthday()
				{
					Text = contact.TextBirthDay,
				};

				// The text is always sent. A structured Date is added only when
				// PersonDateConverter can parse the text.
				var date = PersonDateConverter.FromString(contact.TextBirthDay);
				if (date != null)
				{
					birthday.Date = date;
				}

				Entry.Birthdays = new List<Birthday> { birthday };
			}
		}
		/// <summary>
		/// Only the Text of the first birthday is read; its structured Date is ignored.
		/// </summary>
		public void AddBirthday(Person entry)
		{
			if (entry.Birthdays != null
			    && entry.Birthdays.Any())
			{
				var birthday = entry.Birthdays.FirstOrDefault();
				if (birthday != null && !string.IsNullOrEmpty(birthday.Text))
				{
					this.Contact.TextBirthDay = birthday.Text;
				}
			}
		}
		public void AddOrganisation(InternalContact contact)
		{
			// Organizations is always reset, but Title and Department are sent only inside an
			// organization, so they are lost when Organisation is empty.
			Entry.Organizations = new List<Organization>();
			if (!string.IsNullOrEmpty(contact.Organisation))
			{
				var organization = new Organization
				{
					Name = contact.Organisation,
					Title = contact.Title,
					Department = contact.Department,
					Type = PersonContactTypes.work.ToString(),
				};

				Entry.Organizations.Add(organization);
			}
			// Occupations is replaced only when Profession is set. Otherwise a reused entry keeps
			// its existing occupations.
			if (!string.IsNullOrEmpty(contact.Profession))
			{
				Entry.Occupations = new List<Occupation>()
				{
					new Occupation()
					{
						Value = contact.Profession,
					}
				};
			}
		}
		public void AddOrganisation(Person entry)
		{
			// The early return also skips occupations, so a Person with an occupation but no
			// organization leaves Profession unset.
			if (entry.Organizations == null
			    || !entry.Organizations.Any())
			{
				return;
			}

			var organization = entry.Organizations.First();
			if (!string.IsNullOrEmpty(organization.Name))
			{
				this.Contact.Organisation = organization.Name;
			}
			if (!string.IsNullOrEmpty(organization.Title))
			{
				this.Contact.Title = organization.Title;
			}
			if (!string.IsNullOrEmpty(organization.Department))
			{
				this.Contact.Department = organization.Department;
			}

			if (entry.Occupations != null
			    && entry.Occupations.Any())
			{
				var occupation = entry.Occupations.FirstOrDefault();
				if (occupation != null && !string.IsNullOrEmpty(occupation.Value))
				{
					this.Contact.Profession = occupation.Value;
				}
			}
		}

		/// <summary>
		/// Adds the user defined values.
		/// </summary>
		/// <param name="person">The person.</param>
		private void AddUserDefinedValues(Person person)
		{
			// Pairs with an empty key or value are dropped. The ASSISTANT_EMAIL key goes to
			// AssistantEmail and every other key is appended to CustomValues.
			if (person.UserDefined != null)
			{
				foreach (UserDefined data in person.UserDefined)
				{
					if (!string.IsNullOrEmpty(data.Key)
					    && !string.IsNullOrEmpty(data.Value))
					{
						if (data.Key == Constants.ASSISTANT_EMAIL)
						{
							this.Contact.AssistantEmail = data.Value;
						}
						else
						{
							this.Contact.CustomValues.Add(
								new InternalContact.CustomValue()
								{
									Key = data.Key,
									Value = data.Value
								});
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the user defined values.
		/// </summary>
		/// <param name="contact">The contact.</param>
		private void AddUserDefinedValues(InternalContact contact)
		{
			// UserDefined is always replaced. The assistant email comes first, then the custom
			// values, where an empty key is skipped but an empty value is kept.
			Entry.UserDefined = new List<UserDefined>();
			if (!string.IsNullOrEmpty(contact.AssistantEmail))
			{
				Entry.UserDefined.Add(new UserDefined()
				{
					Key = Constants.ASSISTANT_EMAIL,
					Value = contact.AssistantEmail
				});
			}
			if (contact.HasCustomValues)
			{
				foreach (
					InternalContact.CustomValue
						value in contact.CustomValues)
				{
					if (!string.IsNullOrEmpty(value.Key))
					{
						Entry.UserDefined.Add(
							new UserDefined()
							{
								Key = value.Key,
								Value = value.Value
							});
					}
				}
			}
		}
		public void AddEvents(Person person)
		{
			if (person.Events != null
			    && person.Events.Any())
			{
				if (this.Contact.CustomEvents == null)
				{
					this.Contact.CustomEvents = new List<InternalContact.CustomValue>();
				}

				foreach (var ev in person.Events)
				{
					// Only the exact type anniversary goes into Anniversary. Other typed events
					// are stored as custom values with the date's ToString text, and untyped
					// events are dropped.
					if (ev.Type != null && ev.Type == "anniversary")
					{
						this.Contact.Anniversary = PersonDateConverter.FromDate(ev.Date);
					}
					else if (!string.IsNullOrEmpty(ev.Type))
					{
						this.Contact.CustomEvents.Add(
							new InternalContact.CustomValue()
							{
								Key = ev.Type,
								Value = ev.Date?.ToString()
							});
					}
				}
			}
		}

		public void AddEvents(InternalContact contact)
		{
			Entry.Events = new List<Event>();

			// A null list is replaced on the passed contact itself.
			if (contact.CustomEvents == null)
			{
				contact.CustomEvents = new List<InternalContact.CustomValue>();
			}
			foreach (
				var value in contact.CustomEvents)
			{
				// Custom events whose value PersonDateConverter cannot parse are left out of
				// Entry.Events.
				var date = PersonDateConverter.FromString(value.Value);
				if (date != null)
				{
					// Any key other than OUTLOOK_ANNIVERSARY is overwritten with
					// OUTLOOK_CUSTOM_EVENT on the contact's own CustomValue item, so the original
					// type is gone from the contact after this call.
					if (value.Key != Constants.OUTLOOK_ANNIVERSARY)
					{
						value.Key = Constants.OUTLOOK_CUSTOM_EVENT;
					}
					Entry.Events.Add(new Event { Type = value.Key, Date = date });
				}
			}

			// EpochTime counts as unset. The anniversary is added only when no custom event
			// already carries the anniversary key, counting unparseable ones.
			if (contact.Anniversary != DateTimeUtility.EpochTime)
			{
				if (!contact.CustomEvents.Any(e =>
					    e.Key == Constants.OUTLOOK_ANNIVERSARY))
				{
					var date = PersonDateConverter.FromDateTime(contact.Anniversary);
					if (date != null)
					{
						Entry.Events.Add(new Event { Type = Constants.OUTLOOK_ANNIVERSARY, Date = date });
					}
				}
			}
		}

		public void AddFileAs(InternalContact contact)
		{
			// An empty FileAs leaves any FileAses on a reused entry as they are.
			if (!string.IsNullOrEmpty(contact.FileAs))
			{
				var fileAs = new FileAs
				{
					Value = contact.FileAs,
				};

				Entry.FileAses = new List<FileAs> { fileAs };
			}
		}

		public void AddFileAs(Person entry)
		{
			if (entry.FileAses != null
			    && entry.FileAses.Any())
			{
				// Only the first FileAs value is read.
				var fileAs = entry.FileAses.FirstOrDefault();
				if (fileAs != null && !string.IsNullOrEmpty(fileAs.Value))
				{
					this.Contact.FileAs = fileAs.Value;
				}
			}
		}

		/// <summary>
		/// Creates the contact.
		/// </summary>
		/// <param name="configuration">The configuration.</param>
		/// <param name="entry">The entry.</param>
		/// <param name="userId">The user identifier.</param>
		/// <returns></returns>
		public static InternalContact CreateContact(
			Configuration configuration,
			Person entry,
			string userId,
			string deprovisioningGroupId,
			string userExportEmail)
		{
			// Imports the contact and records it as a member of the deprovisioning group.
			var contact = CreateContact(configuration, entry, userId, userExportEmail);

			// MemberId here is the MD5 of the resource name. It differs from Contact.Id, which
			// hashes the export email and source id.
			var groupmember = new InternalGroupMember(
				configuration,
				userId)
			{
				GroupId = deprovisioningGroupId,
				MemberId = StringUtil.MD5(entry.ResourceName, false),
				GroupName = string.Empty,
				IsGroup = false,
			};

			// The membership is saved only when the hash is non-empty.
			if (!string.IsNullOrEmpty(groupmember.MemberId))
			{
				groupmember.Save();
			}

			return contact.Contact;
		}

		public static InternalContact CreateContact(
			Configuration configuration,
			Person googleContact,
			string userId,
			List<GoogleGroupIdentifier> exportedGroups,
			string userExportEmail)
		{
			// Same import, but memberships come from the Person's groups that match the exported
			// groups.
			var contact = CreateContact(configuration, googleContact, userId, userExportEmail);
			contact.AddGroupMembership(googleContact, userId, exportedGroups, userExportEmail);

			return contact.Contact;
		}
		private static GoogleContact CreateContact(
			Configuration configuration,
			Person entry,
			string userId,
			string userExportEmail
		)
		{
			// Id may be null when the Person has no contact-type source.
			var googleContact = new GoogleContact(configuration)
			{
				Contact = new InternalContact(configuration, userId)
				{
					UserId = userId,
					Id = CreateInternalContactId(entry, userExportEmail),
					AddressBook = Constants.GOOGLE_CONTACTS,
					CustomRelations = new List<InternalContact.CustomValue>() {
						new InternalContact.CustomValue()
						{
							// CustomRelations starts with one entry whose key and value are empty
							// strings, so AddRelations(Person) appends after it.
							Key = string.Empty,
							Value = string.Empty,
						}}
				}
			};

			// AddName must run before AddEmailAddresses, because the email step fills DisplayName
			// only when the name step left it empty.
			googleContact.AddName(entry);
			googleContact.AddEmailAddresses(entry);
			googleContact.AddIMAddresses(entry);
			googleContact.AddPhoneNumbers(entry);
			googleContact.AddAddresses(entry);
			googleContact.AddOrganisation(entry);
			googleContact.AddBiographies(entry);
			googleContact.AddUrls(entry);
			googleContact.AddRelations(entry);
			googleContact.AddBirthday(entry);
			googleContact.AddUserDefinedValues(entry);
			googleContact.AddEvents(entry);
			googleContact.AddFileAs(entry);

			return googleContact;
		}

		/// <summary>
		/// Get client data value with key "CtsContactHash".
		/// </summary>
		/// <param name="entry">The entry.</param>
		/// <returns>The contact hash.</returns>
		public static string GetContactHash(Person entry)
		{
			// Returns the value of the first client data entry whose key matches EXTENSION_ID_HASH
			// ordinally, the hash the export factory writes. Null when absent.
			if (entry.ClientData != null
			    && entry.ClientData.Any())
			{
				var ext = entry.ClientData.FirstOrDefault(
					e =>
						string.Equals(e.Key, EXTENSION_ID_HASH));
				if (ext != null)
				{
					return ext.Value;
				}
			}

			return null;
		}

		public static void RemoveExtension(
			Person entry,
			string extensionName)
		{
			// Removes only the first entry with a matching key, so any further duplicates remain.
			if (entry.ClientData != null
			    && entry.ClientData.Any())
			{
				var ext = entry.ClientData.FirstOrDefault(
					e =>
						string.Equals(e.Key, extensionName));
				if (ext != null)
				{
					entry.ClientData.Remove(ext);
				}
			}

		}

		/// <summary>
		/// Converts the contact to contact the entry
		/// </summary>
		/// <param name="contact">Contact which need to convert</param>
		/// <param name="configuration">The configuration.</param>
		/// <returns></returns>
		public static GoogleContact CreateContact(
			Configuration configuration,
			InternalContact contact,
			Person existingEntry)
		{
			// The given Person is changed in place and becomes Entry. Most lists are replaced
			// outright, but emails, birthday, file-as and occupations on it survive when the
			// contact has none.
			var googleContact = new GoogleContact(configuration)
			{
				Entry = existingEntry
			};
			googleContact.AddName(contact);
			googleContact.AddEmailAddresses(contact);
			googleContact.AddIMAddresses(contact);
			googleContact.AddPhoneNumbers(contact);
			googleContact.AddAddresses(contact);
			googleContact.AddOrganisation(contact);
			googleContact.AddBiographies(contact);
			googleContact.AddUrls(contact);
			googleContact.AddRelations(contact);
			googleContact.AddBirthday(contact);
			googleContact.AddUserDefinedValues(contact);
			googleContact.AddEvents(contact);
			googleContact.AddFileAs(contact);
			googleContact.Operation = contact.Operation;

			// Remove old extensions
			RemoveExtension(googleContact.Entry, EXTENSION_ID);
			// Old id and hash entries are removed before new ones are added, so a reused entry
			// carries the current id and hash.
			RemoveExtension(googleContact.Entry, EXTENSION_ID_HASH);

			// A brand-new Person has no ClientData list yet.
			googleContact.Entry.ClientData = googleContact.Entry.ClientData ?? new List<ClientData>();

			var migrationId = new ClientData()
			{
				Key = EXTENSION_ID,
				Value = contact.Id
			};
			googleContact.Entry.ClientData.Add(migrationId);

			var migrationHash = new ClientData()
			{
				Key = EXTENSION_ID_HASH,
				Value = contact.MD5Hash
			};
			googleContact.Entry.ClientData.Add(migrationHash);


			// Guid mirrors the id just written as client data.
			googleContact.Guid = contact.Id;

			return googleContact;
		}

		/// <summary>
		/// Creates the contact object from outlook contact object.
		/// </summary>
		/// <param name="configuration">The configuration.</param>
		/// <param name="contact">The contact.</param>
		/// <returns>The Google Contact from the local data contact object</returns>
		public static GoogleContact CreateContact(
			Configuration configuration,
			InternalContact contact)
		{
			// Export onto an empty Person, so fields the contact leaves unset are simply absent.
			return CreateContact(configuration, contact, new Person());
		}

		/// <summary>
		/// Creates the internal contact identifier.
		/// </summary>
		/// <param name="entry">The entry.</param>
		/// <returns>The local contact internal ID</returns>
		public static string CreateInternalContactId(
			Person entry,
			string userExportEmail)
		{
			if (entry is null)
			{
				return null;
			}

			// Uses the first metadata source typed as a contact or other contact. Without one, or
			// with an empty source id, the result is null.
			var source = entry.Metadata.Sources.FirstOrDefault(
				s => s.Type == Constants.CONTACT_TYPE ||
				     s.Type == Constants.OTHER_CONTACT_TYPE);

			if (source is null || string.IsNullOrEmpty(source.Id))
			{
				return null;
			}

			// Hashes the export email together with the source id. The same Google contact
			// exported for different users gets a different local id.
			return StringUtil.MD5(
				string.Format(
					Constants.CONTACT_UNIQUE_FORMAT,
					userExportEmail,
					source.Id), false);
		}
	}
}
