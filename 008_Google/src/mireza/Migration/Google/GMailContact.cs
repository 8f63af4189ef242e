/*
 * Converts contacts in both directions between the migration's InternalContact model and the
 * Google Data API ContactEntry. Reading goes through the static CreateContact that takes an entry,
 * a user id and a group id table: it fills a new InternalContact section by section through the
 * ContactEntry overloads and saves one group-member record per group membership. Writing goes
 * through the CreateContact overloads that take an InternalContact: they run the InternalContact
 * overloads against a given or fresh ContactEntry, stamp the contact id and hash on it as extended
 * properties, and attach batch data keyed by the same id. One instance holds the entry, the
 * InternalContact and the configuration shared by all helpers, so a factory must set Contact or
 * Entry before any helper runs.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;

namespace mireza.Migration.Google {
  /// <summary>
  /// Represents a GMail contact including all extensions required for the
  /// migration
  /// </summary>
  class GMailContact : IGMailItem {
    /// <summary>
    /// Extension Id to store ReferenceId
    /// </summary>
    public static string EXTENSION_ID = "GI-ID";

    /// <summary>
    /// Extension Id to Store MD5Hash
    /// </summary>
    public static string EXTENSION_ID_HASH = "GI-ID-HASH";

    /// <summary>
    /// Relation of phone numbers that are read as VoIP numbers
    /// </summary>
    private const string RelVoip = "http://schemas.google.com/g/2005#voip";

    /// <summary>
    /// The <see cref="ContactEntry" /> provided by the GMail API
    /// </summary>
    ContactEntry entry;

    /// <summary>
    /// The current User Configuration
    /// </summary>
    Configuration profile;

    /// <summary>
    /// True if the Contact is the user's profile
    /// </summary>
    bool isProfile = false;

    #region Constructors

    /// <summary>
    /// Private, so instances come only from the static CreateContact factories. The helpers
    /// dereference Contact or entry without null checks, which holds only because each factory sets
    /// the one its path needs before calling them.
    /// </summary>
    private GMailContact(Configuration profile) {
      this.profile = profile;
    }

    #endregion

    public bool IsProfile {
      get { return isProfile; }
      set { isProfile = value; }
    }

    /// <summary>
    /// One of the values defined in <see cref="Constants" /> How to handle
    /// contact properties which don't exist in source but in destination.
    /// </summary>
    int operation = -1;

    /// <summary>
    /// gets/sets One of the <see cref="Constants" /> operation values. How to
    /// handle contact properties which don't exist in source but in destination.
    /// </summary>
    public int Operation {
      // Stays at -1 on the read path. On the write path CreateContact copies contact.Operation
      // into it after all sections are filled.
      get { return operation; }
      set { operation = value; }
    }

    /// <summary>
    /// Gets/Sets the <see cref="InternalContact" />
    /// </summary>
    public InternalContact Contact { get; set; }

    /// <summary>
    /// Gets/Sets the <see cref="ContactEntry" />
    /// </summary>
    public AbstractEntry Entry {
      // The setter casts to ContactEntry, so assigning any other AbstractEntry subtype throws
      // InvalidCastException. Every helper works on the typed entry field, not on this property.
      get { return entry; }
      set { entry = (ContactEntry) value; }
    }

    /// <summary>
    /// Set only on the write path, to contact.Id. That is the same value stored in the reference-id
    /// extended property and used as the batch id.
    /// </summary>
    string guid;

    /// <summary>
    /// Gets/Sets the Reference Id.
    /// </summary>
    public string Guid {
      get { return guid; }
      set { guid = value; }
    }

    #region Contact Properties

    #region Name

    /// <summary>
    /// FullName falls back to "Unnamed Contact" when DisplayName is null or empty. Each other part
    /// is copied only when non-empty, so a missing source part leaves that part of the new Name
    /// unset.
    /// </summary>
    private void AddName(InternalContact internalContact) {
      Name name = new Name();
      name.FullName = string.IsNullOrEmpty(internalContact.DisplayName) ?
          "Unnamed Contact" :
          internalContact.DisplayName;
      if (!string.IsNullOrEmpty(internalContact.ForeName)) {
        name.GivenName = internalContact.ForeName;
      }

      if (!string.IsNullOrEmpty(internalContact.MiddleName)) {
        name.AdditionalName = internalContact.MiddleName;
      }

      if (!string.IsNullOrEmpty(internalContact.SurName)) {
        name.FamilyName = internalContact.SurName;
      }

      if (!string.IsNullOrEmpty(internalContact.Prefix)) {
        name.NamePrefix = internalContact.Prefix;
      }

      if (!string.IsNullOrEmpty(internalContact.Postfix)) {
        name.NameSuffix = internalContact.Postfix;
      }

      // The entry's Name is replaced as a whole, so name parts the entry already had are dropped.
      // MaidenName and Nickname sit on the entry itself and are overwritten only when the source
      // has a value.
      this.entry.Name = name;

      if (!string.IsNullOrEmpty(internalContact.MaidenName)) {
        this.entry.MaidenName = internalContact.MaidenName;
      }

      if (!string.IsNullOrEmpty(internalContact.Nickname)) {
        this.entry.Nickname = internalContact.Nickname;
      }
    }

    /// <summary>
    /// Sets Fore-,MiddleName,Surname
    /// </summary>
    /// <param name="contactEntry"></param>
    private void AddName(ContactEntry contactEntry) {
      // Nothing is read when the entry has no Name, including Nickname and MaidenName, even though
      // those two live on the entry and not on Name.
      if (contactEntry.Name != null) {
        // DisplayName comes from the entry's Title, not from Name.FullName. This runs first in
        // CreateContact, so an empty title lets AddEmailAddresses fill DisplayName with an address
        // later.
        this.Contact.DisplayName = contactEntry.Title.Text;
        if (!string.IsNullOrEmpty(contactEntry.Name.GivenName)) {
          this.Contact.ForeName = contactEntry.Name.GivenName;
        }

        if (!string.IsNullOrEmpty(contactEntry.Name.FamilyName)) {
          this.Contact.SurName = contactEntry.Name.FamilyName;
        }

        if (!string.IsNullOrEmpty(contactEntry.Name.AdditionalName)) {
          this.Contact.MiddleName = contactEntry.Name.AdditionalName;
        }

        if (!string.IsNullOrEmpty(contactEntry.Name.NamePrefix)) {
          this.Contact.Prefix = contactEntry.Name.NamePrefix;
        }

        if (!string.IsNullOrEmpty(contactEntry.Name.NameSuffix)) {
          this.Contact.Postfix = contactEntry.Name.NameSuffix;
        }

        if (!string.IsNullOrEmpty(contactEntry.Nickname)) {
          this.Contact.Nickname = contactEntry.Nickname;
        }

        if (!string.IsNullOrEmpty(contactEntry.MaidenName)) {
          this.Contact.MaidenName = contactEntry.MaidenName;
        }
      }
    }
    #endregion

    #region EmailAdresses
    /// <summary>
    /// Updates the email addresses when creating a new contact
    /// </summary>
    /// <param name="internalContact"></param>
    public void AddEmailAddresses(InternalContact internalContact) {
      if (internalContact.EmailAddresses.Count > 0) {
        this.entry.Emails.Clear();
        string[] tempArry;
        EMail email;
        string emailAddress;
        foreach (string emailEntry in internalContact.EmailAddresses) {
          if (!string.IsNullOrEmpty(emailEntry)) {
            tempArry = emailEntry.Split(':');
            if (tempArry.Length == 2 && !string.IsNullOrEmpty(tempArry[0])) {
              bool isPrimary;
              bool.TryParse(tempArry[1], out isPrimary);
              emailAddress = tempArry[0].ToLowerInvariant();
              DomainReplacer.ReplaceDomainAddreses(
                ref emailAddress,
                DomainReplacementType.EmailAddress,
                this.profile,
                null);
              email = new EMail(emailAddress);
              // Every written address gets the work relation, whatever relation it had where it
              // came from.
              email.Rel = ContactsRelationships.IsWork;
              if (isPrimary) {
                email.Primary = true;
              }

              entry.Emails.Add(email);
            }
          }
        }
      }
    }

    /// <summary>
    /// Updates the email addresses in the <see cref="InternalContact" />
    /// </summary>
    /// <param name="contactEntry"></param>
    public void AddEmailAddresses(ContactEntry contactEntry) {
      // Produces the same "address:flag" form that the writer overload parses. bool.ToString gives
      // "True" or "False", which TryParse accepts back. Addresses for which ExtractEmailAddress
      // returns an empty string are skipped.
      if (contactEntry.Emails != null) {
        foreach (EMail email in contactEntry.Emails) {
          if (!string.IsNullOrEmpty(email.Address)) {
            var emailAddress = StringUtil.ExtractEmailAddress(email.Address);
            if (!string.IsNullOrEmpty(emailAddress)) {
              this.Contact.AddEmailAddress(
                  emailAddress + ":" + email.Primary.ToString(), email.Primary);
              // Only the first usable address can become DisplayName. Once it is set, later
              // addresses don't change it.
              if (string.IsNullOrEmpty(this.Contact.DisplayName)) {
                this.Contact.DisplayName = emailAddress;
              }
            }
          }
        }
      }
    }
    #endregion

    #region GroupMemberships

    /// <summary>
    /// Adds the memberships to the <see cref="ContactEntry" />
    /// </summary>
    /// <param name="memberships">List with group addresses</param>
    public void AddGroupMembership(List<string> memberships) {
      // Appends one membership per href without clearing existing memberships or checking for
      // duplicates. A null list throws. Neither CreateContact path in this class calls this
      // overload.
      foreach (string member in memberships) {
        GroupMembership membership = new GroupMembership();
        membership.HRef = member;
        this.entry.GroupMembership.Add(membership);
      }
    }

    /// <summary>
    /// Makes the current <see cref="ContactEntry" /> a member of the specified Groups
    /// by creating <see cref="InternalGroupMember" />
    /// </summary>
    /// <param name="contactEntry">The Contact Entry</param>
    /// <param name="userId">The User Id</param>
    /// <param name="idtable">The Group Id Table</param>
    public void AddGroupMembership(ContactEntry contactEntry, string userId, Dictionary<string, string> idtable) {
      // Each membership immediately builds and saves its own group-member record. This read step
      // therefore persists data as a side effect rather than only filling Contact.
      if (contactEntry.GroupMembership != null) {
        foreach (GroupMembership membership in contactEntry.GroupMembership) {
          InternalGroupMember groupMember = new InternalGroupMember(this.profile, userId);
          groupMember.UserId = userId;
          // The MD5 of the lowercased href is looked up in idtable. When present, the mapped id
          // becomes GroupId; otherwise the hash itself is used, so a group missing from the table
          // still gets an id that is the same on every run.
          var groupGuid = StringUtil.MD5(membership.HRef.ToLowerInvariant(), false);
          if (idtable.ContainsKey(groupGuid)) {
            groupMember.GroupId = idtable[groupGuid];
          } else {
            groupMember.GroupId = groupGuid;
          }

          // GroupName holds the raw href, not a readable group name.
          groupMember.GroupName = membership.HRef;
          // The member id hashes the contact's URI as given, the same way contact.Id does.
          groupMember.MemberId = StringUtil.MD5(contactEntry.Id.AbsoluteUri, false);
          // Save runs only when a member id was produced.
          if (groupMember.MemberId != null) {
            groupMember.Save();
          }
        }
      }
    }
    #endregion

    #region Instant Messaging
    /// <summary>
    /// Updates the Instant Messaging Addresses in the current ContactEntry
    /// </summary>
    /// <param name="internalContact"></param>
    public void AddIMAddresses(InternalContact internalContact) {
      // Cleared unconditionally, unlike emails. An empty ImAddresses list therefore removes every
      // IM the entry had.
      entry.IMs.Clear();
      string[] tempArry;
      IMAddress im1;
      string emailAddress;
      foreach (string imaddress1 in internalContact.ImAddresses) {
        if (!string.IsNullOrEmpty(imaddress1)) {
          tempArry = imaddress1.Split(new[] { ':' }, 2);
          if (tempArry.Length == 2 && !string.IsNullOrEmpty(tempArry[0])) {
            im1 = new IMAddress();
            // Lowercased and trimmed before the domain replacement. If the replacement leaves an
            // empty string, the IM is dropped.
            emailAddress = tempArry[0].ToLowerInvariant().Trim();
            DomainReplacer.ReplaceDomainAddreses(
              ref emailAddress,
              DomainReplacementType.EmailAddress,
              this.profile,
              null);
            if (!string.IsNullOrEmpty(emailAddress)) {
              im1.Address = emailAddress;
              im1.Protocol = string.IsNullOrEmpty(tempArry[1]) ? "aim" : tempArry[1];
              // Every written IM gets the other relation, whatever its source relation was.
              im1.Rel = ContactsRelationships.IsOther;
              entry.IMs.Add(im1);
            }
          }
        }
      }
    }

    /// <summary>
    /// Updates <see cref="InternalContact.ImAddresses" />
    /// </summary>
    /// <param name="contactEntry">The source <see cref="ContactEntry" /></param>
    public void AddIMAddresses(ContactEntry contactEntry) {
      if (contactEntry.IMs != null) {
        foreach (IMAddress address in contactEntry.IMs) {
          if (!string.IsNullOrEmpty(address.Address)) {
            string imAddress = address.Address;
            if (!string.IsNullOrEmpty(address.Protocol)) {
              imAddress += ":" + address.Protocol;
            } else {
              imAddress += ":GTALK";
            }

            Contact.ImAddresses.Add(imAddress);
          }
        }
      }
    }
    #endregion

    #region PhoneNumbers

    /// <summary>
    /// The entry's numbers are always cleared first. When the contact has custom numbers, only
    /// those are written and every fixed field below is ignored. Otherwise each non-blank fixed
    /// field becomes one number with a fixed relation, added in the order of the checks.
    /// </summary>
    public void AddPhoneNumbers(InternalContact internalContact) {
      entry.Phonenumbers.Clear();
      if (internalContact.HasCustomNumbers) {
        foreach (var customNumber in internalContact.CustomNumbers) {
          // Null, empty and whitespace-only numbers are skipped, so they never reach the entry.
          if (string.IsNullOrWhiteSpace(customNumber.Number)) {
            continue;
          }

          var number = new PhoneNumber();
          number.Value = customNumber.Number;
          // Label wins over Rel, so a number carrying both keeps only its label. A number with
          // neither is labelled "Custom".
          if (!string.IsNullOrEmpty(customNumber.Label)) {
            number.Label = customNumber.Label;
          } else if (!string.IsNullOrEmpty(customNumber.Rel)) {
            number.Rel = customNumber.Rel;
          } else {
            number.Label = "Custom";
          }

          entry.Phonenumbers.Add(number);
        }
      } else {
        // Fixed fields are tested with IsNullOrWhiteSpace, so a field holding only spaces writes
        // nothing.
        if (!string.IsNullOrWhiteSpace(internalContact.FaxNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.FaxNumber,
            Rel = ContactsRelationships.IsWorkFax,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.HomeFaxNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.HomeFaxNumber,
            Rel = ContactsRelationships.IsHomeFax,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.HomePhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.HomePhoneNumber,
            Rel = ContactsRelationships.IsHome,
          });
        }

        // The second home number uses the same home relation as the first. When read back, the
        // home relation fills only HomePhoneNumber, with the later number winning.
        if (!string.IsNullOrWhiteSpace(internalContact.HomePhoneNumber2)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.HomePhoneNumber2,
            Rel = ContactsRelationships.IsHome,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.MobilePhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.MobilePhoneNumber,
            Rel = ContactsRelationships.IsMobile,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.OfficePhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.OfficePhoneNumber,
            Rel = ContactsRelationships.IsWork,
          });
        }

        // Like the second home number, this shares the work relation with OfficePhoneNumber.
        if (!string.IsNullOrWhiteSpace(internalContact.OfficePhoneNumber2)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.OfficePhoneNumber2,
            Rel = ContactsRelationships.IsWork,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.PagerNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.PagerNumber,
            Rel = ContactsRelationships.IsPager,
          });
        }

        // VoipNumber is written with the other relation, not with RelVoip, so it shares a relation
        // with OtherPhoneNumber.
        if (!string.IsNullOrWhiteSpace(internalContact.VoipNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.VoipNumber,
            Rel = ContactsRelationships.IsOther,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.OtherPhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.OtherPhoneNumber,
            Rel = ContactsRelationships.IsOther,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.CompanyPhoneNumber)) {
          // The company number is written under the main relation. The reader keeps main-relation
          // numbers only as custom numbers.
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.CompanyPhoneNumber,
            Rel = ContactsRelationships.IsMain,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.CarPhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.CarPhoneNumber,
            Rel = ContactsRelationships.IsCar,
          });
        }

        if (!string.IsNullOrWhiteSpace(internalContact.CallbackPhoneNumber)) {
          PhoneNumber phoneNumber = new PhoneNumber();
          phoneNumber.Value = internalContact.CallbackPhoneNumber;
          phoneNumber.Rel = ContactsRelationships.IsCallback;
          this.entry.Phonenumbers.Add(phoneNumber);
        }

        // Only the assistant's phone goes here. The assistant's name is written as a user-defined
        // field in AddExtensions.
        if (!string.IsNullOrWhiteSpace(internalContact.AssistantPhoneNumber)) {
          entry.Phonenumbers.Add(new PhoneNumber() {
            Value = internalContact.AssistantPhoneNumber,
            Rel = ContactsRelationships.IsAssistant,
          });
        }
      }
    }

    /// <summary>
    /// Every non-empty number is kept in CustomNumbers with its rel and label, so writing the
    /// contact back takes the custom path. The number is also copied into the fixed field for its
    /// relation.
    /// </summary>
    public void AddPhoneNumbers(ContactEntry contactEntry) {
      if (contactEntry.Phonenumbers != null) {
        foreach (PhoneNumber phone in contactEntry.Phonenumbers) {
          if (!string.IsNullOrEmpty(phone.Value)) {
            Contact.CustomNumbers.Add(new InternalContact.CustomPhone() {
              Number = phone.Value,
              Rel = phone.Rel,
              Label = phone.Label,
            });

            // Numbers with only a label stay in CustomNumbers alone. When several numbers share a
            // relation, each overwrites the fixed field, so two mobile numbers leave the second in
            // MobilePhoneNumber. Relations with no case, such as main, are kept only as custom
            // numbers.
            if (!string.IsNullOrEmpty(phone.Rel)) {
              string relToken = phone.Rel;
              switch (relToken) {
                case ContactsRelationships.IsWorkFax: Contact.FaxNumber = phone.Value; break;
                case ContactsRelationships.IsHomeFax: Contact.HomeFaxNumber = phone.Value; break;
                case ContactsRelationships.IsHome: Contact.HomePhoneNumber = phone.Value; break;
                case ContactsRelationships.IsMobile: Contact.MobilePhoneNumber = phone.Value; break;
                case ContactsRelationships.IsWork: Contact.OfficePhoneNumber = phone.Value; break;
                case ContactsRelationships.IsPager: Contact.PagerNumber = phone.Value; break;
                case ContactsRelationships.IsOther: Contact.OtherPhoneNumber = phone.Value; break;
                case ContactsRelationships.IsCallback: Contact.CallbackPhoneNumber = phone.Value; break;
                case ContactsRelationships.IsCar: Contact.CarPhoneNumber = phone.Value; break;
                // The assistant relation fills AssistantPhoneNumber, not Contact.Assistant.
                case ContactsRelationships.IsAssistant: Contact.AssistantPhoneNumber = phone.Value; break;
                // RelVoip is the only relation that fills VoipNumber. The writer never produces it
                // from the fixed fields, but custom numbers can carry it through unchanged.
                case RelVoip: Contact.VoipNumber = phone.Value; break;
              }
            }
          }
        }
      }
    }

    #endregion

    #region Postal Address

    /// <summary>
    /// Updates the <see cref="Entry" /> with the specified addresses
    /// </summary>
    /// <param name="internalContact"></param>
    public void AddAddresses(InternalContact internalContact) {
      // All postal addresses are cleared first. Custom addresses, when present, replace the fixed
      // home, work and other fields entirely.
      this.entry.PostalAddresses.Clear();
      if (internalContact.HasCustomAddresses) {
        foreach (InternalContact.CustomAddress address in internalContact.CustomAddresses) {
          var structuredPostalAddress =
            new StructuredPostalAddress() {
              City = address.City,
              Country = address.Country,
              FormattedAddress = address.FormattedAddress,
              Neighborhood = address.Neighborhood,
              Pobox = address.Pobox,
              Postcode = address.Postcode,
              Street = address.Street,
              Region = address.Region,
              Subregion = address.Subregion,
            };

          // For addresses Rel wins over Label, the reverse of the phone-number rule. An address
          // with neither is labelled "Custom".
          if (!string.IsNullOrEmpty(address.Rel)) {
            structuredPostalAddress.Rel = address.Rel;
          } else if (!string.IsNullOrEmpty(address.Label)) {
            structuredPostalAddress.Label = address.Label;
          } else {
            structuredPostalAddress.Label = "Custom";
          }

          this.entry.PostalAddresses.Add(structuredPostalAddress);
        }
      } else {
        // A fixed address is written only when its formatted text is non-empty. Without it, its
        // street, city, postcode, country and state are ignored. State is written into Region.
        if (!string.IsNullOrEmpty(internalContact.HomeAddress)) {
          StructuredPostalAddress address = new StructuredPostalAddress();
          address.FormattedAddress = internalContact.HomeAddress;
          address.Rel = ContactsRelationships.IsHome;
          if (!string.IsNullOrEmpty(internalContact.HomeAddressStreet)) {
            address.Street = internalContact.HomeAddressStreet;
          }

          if (!string.IsNullOrEmpty(internalContact.HomeAddressCountry)) {
            address.Country = internalContact.HomeAddressCountry;
          }

          if (!string.IsNullOrEmpty(internalContact.HomeAddressPostCode)) {
            address.Postcode = internalContact.HomeAddressPostCode;
          }

          if (!string.IsNullOrEmpty(internalContact.HomeAddressCity)) {
            address.City = internalContact.HomeAddressCity;
          }

          if (!string.IsNullOrEmpty(internalContact.HomeAddressState)) {
            address.Region = internalContact.HomeAddressState;
          }

          this.entry.PostalAddresses.Add(address);
        }

        // Same rule as the home address: no formatted work address means no work address at all,
        // whatever parts are filled.
        if (!string.IsNullOrEmpty(internalContact.WorkAddress)) {
          StructuredPostalAddress address = new StructuredPostalAddress();
          address.FormattedAddress = internalContact.WorkAddress;
          address.Rel = ContactsRelationships.IsWork;
          if (!string.IsNullOrEmpty(internalContact.WorkAddressStreet)) {
            address.Street = internalContact.WorkAddressStreet;
          }

          if (!string.IsNullOrEmpty(internalContact.WorkAddressCountry)) {
            address.Country = internalContact.WorkAddressCountry;
          }

          if (!string.IsNullOrEmpty(internalContact.WorkAddressPostCode)) {
            address.Postcode = internalContact.WorkAddressPostCode;
          }

          if (!string.IsNullOrEmpty(internalContact.WorkAddressCity)) {
            address.City = internalContact.WorkAddressCity;
          }

          if (!string.IsNullOrEmpty(internalContact.WorkAddressState)) {
            address.Region = internalContact.WorkAddressState;
          }

          this.entry.PostalAddresses.Add(address);
        }

        // Same rule again for the other address.
        if (!string.IsNullOrEmpty(internalContact.OtherAddress)) {
          StructuredPostalAddress address = new StructuredPostalAddress();
          address.FormattedAddress = internalContact.OtherAddress;
          address.Rel = ContactsRelationships.IsOther;
          if (!string.IsNullOrEmpty(internalContact.OtherAddressStreet)) {
            address.Street = internalContact.OtherAddressStreet;
          }

          if (!string.IsNullOrEmpty(internalContact.OtherAddressCountry)) {
            address.Country = internalContact.OtherAddressCountry;
          }

          if (!string.IsNullOrEmpty(internalContact.OtherAddressPostCode)) {
            address.Postcode = internalContact.OtherAddressPostCode;
          }

          if (!string.IsNullOrEmpty(internalContact.OtherAddressCity)) {
            address.City = internalContact.OtherAddressCity;
          }

          if (!string.IsNullOrEmpty(internalContact.OtherAddressState)) {
            address.Region = internalContact.OtherAddressState;
          }

          this.entry.PostalAddresses.Add(address);
        }
      }

      // Written after either branch, and only when non-empty, so an empty Location leaves the
      // entry's value unchanged.
      if (!string.IsNullOrEmpty(internalContact.Location)) {
        this.entry.Location = internalContact.Location;
      }
    }

    /// <summary>
    /// Updates the <see cref="InternalContact.CustomAddresses" />.
    /// Recoginizes Rel of Home, Work, Other.
    /// All other Rels are set as common <see cref="InternalContact.CustomAddresses" />
    /// </summary>
    /// <param name="contactEntry">The source Contact</param>
    public void AddAddresses(ContactEntry contactEntry) {
      // Every address, whatever its relation, is copied into CustomAddresses, so writing the
      // contact back takes the custom path. Home, work and other addresses are also spread into
      // the fixed fields below.
      if (contactEntry.PostalAddresses != null) {
        foreach (StructuredPostalAddress address in contactEntry.PostalAddresses) {
          Contact.CustomAddresses.Add(new InternalContact.CustomAddress() {
            Rel = address.Rel,
            Label = address.Label,
            City = address.City,
            Country = address.Country,
            FormattedAddress = address.FormattedAddress,
            Neighborhood = address.Neighborhood,
            Pobox = address.Pobox,
            Postcode = address.Postcode,
            Region = address.Region,
            Street = address.Street,
            Subregion = address.Subregion,
          });

          // A null or unlisted Rel, e.g. a label-only address, matches no case and stays only in
          // CustomAddresses. A repeated relation overwrites field by field and only with non-empty
          // parts, so the fixed fields can mix parts of two addresses.
          switch (address.Rel) {
            case ContactsRelationships.IsHome:
              if (!string.IsNullOrEmpty(address.FormattedAddress)) {
                this.Contact.HomeAddress = address.FormattedAddress;
              }

              if (!string.IsNullOrEmpty(address.Street)) {
                this.Contact.HomeAddressStreet = address.Street;
              }

              if (!string.IsNullOrEmpty(address.Country)) {
                this.Contact.HomeAddressCountry = address.Country;
              }

              if (!string.IsNullOrEmpty(address.Postcode)) {
                this.Contact.HomeAddressPostCode = address.Postcode;
              }

              if (!string.IsNullOrEmpty(address.Region)) {
                // Region maps back to the State field, matching the writer.
                this.Contact.HomeAddressState = address.Region;
              }

              if (!string.IsNullOrEmpty(address.City)) {
                this.Contact.HomeAddressCity = address.City;
              }

              break;
            case ContactsRelationships.IsWork:
              if (!string.IsNullOrEmpty(address.FormattedAddress)) {
                this.Contact.WorkAddress = address.FormattedAddress;
              }

              if (!string.IsNullOrEmpty(address.Street)) {
                this.Contact.WorkAddressStreet = address.Street;
              }

              if (!string.IsNullOrEmpty(address.Country)) {
                this.Contact.WorkAddressCountry = address.Country;
              }

              if (!string.IsNullOrEmpty(address.Postcode)) {
                this.Contact.WorkAddressPostCode = address.Postcode;
              }

              if (!string.IsNullOrEmpty(address.Region)) {
                this.Contact.WorkAddressState = address.Region;
              }

              if (!string.IsNullOrEmpty(address.City)) {
                this.Contact.WorkAddressCity = address.City;
              }

              break;
            case ContactsRelationships.IsOther:
              if (!string.IsNullOrEmpty(address.FormattedAddress)) {
                this.Contact.OtherAddress = address.FormattedAddress;
              }

              if (!string.IsNullOrEmpty(address.Street)) {
                this.Contact.OtherAddressStreet = address.Street;
              }

              if (!string.IsNullOrEmpty(address.Country)) {
                this.Contact.OtherAddressCountry = address.Country;
              }

              if (!string.IsNullOrEmpty(address.Postcode)) {
                this.Contact.OtherAddressPostCode = address.Postcode;
              }

              if (!string.IsNullOrEmpty(address.Region)) {
                this.Contact.OtherAddressState = address.Region;
              }

              if (!string.IsNullOrEmpty(address.City)) {
                this.Contact.OtherAddressCity = address.City;
              }

              break;
          }
        }
      }

      // Copied only when non-empty, so an earlier Location on the contact survives an entry
      // without one.
      if (!string.IsNullOrEmpty(contactEntry.Location)) {
        Contact.Location = contactEntry.Location;
      }
    }
    #endregion

    #region Extensions

    /// <summary>
    /// Updates the Extension in <see cref="GMailContact.Entry" />
    /// </summary>
    /// <param name="internalContact"></param>
    public void AddExtensions(InternalContact internalContact) {
      // Comments become the entry's content text, with every occurrence of the verbatim literal's
      // sequence replaced by Environment.NewLine. Empty comments leave the content untouched.
      if (!string.IsNullOrEmpty(internalContact.Comments)) {
        this.entry.Content.Content = internalContact.Comments.Replace(
            @"\\n",
            System.Environment.NewLine);
      }

      // The fields below are appended to whatever user-defined fields the entry already has. The
      // constructor is given the value first and the key second, the same order AddCustomValues
      // uses. Each field is added only when its source value is non-empty.
      if (!string.IsNullOrEmpty(internalContact.Manager)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.Manager, "manager"));
      }

      if (!string.IsNullOrEmpty(internalContact.Assistant)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.Assistant, "assistant"));
      }

      if (!string.IsNullOrEmpty(internalContact.AssistantEmail)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.AssistantEmail, "AssistantEmail"));
      }

      if (!string.IsNullOrEmpty(internalContact.PersonalWebSite)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.PersonalWebSite, "HomeWebSite"));
      }

      if (!string.IsNullOrEmpty(internalContact.WorkWebSite)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.WorkWebSite, "WorkWebSite"));
      }

      if (!string.IsNullOrEmpty(internalContact.Spouse)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.Spouse, "spouse"));
      }

      // A value equal to DateTimeUtility.EpochTime counts as no anniversary. Any other date is
      // written as text in yyyy-MM-dd form, e.g. 15 June 2010 becomes "2010-06-15".
      if (!internalContact.Anniversary.Equals(DateTimeUtility.EpochTime)) {
        this.entry.UserDefinedFields.Add(
            new UserDefinedField(internalContact.Anniversary.ToString("yyyy-MM-dd"), "anniversary"));
      }
    }

    /// <summary>
    /// Retrieves the <see cref="InternalContact.Comments" /> from the specified
    /// <see cref="ContactEntry" />
    /// </summary>
    /// <param name="contactEntry">The <see cref="ContactEntry" /> provided by the
    /// GMail API </param>
    public void AddExtensions(ContactEntry contactEntry) {
      // Only the comments are read here. User-defined fields, including the manager and
      // anniversary keys written above, come back through AddCustomValues as plain key-value
      // pairs, not into their named properties.
      if (contactEntry.Content != null && contactEntry.Content.Content != null) {
        this.Contact.Comments = contactEntry.Content.Content;
      }
    }
    #endregion

    #region Birthday

    /// <summary>
    /// Updates the <see cref="ContactEntry.Birthday" />
    /// </summary>
    /// <param name="internalContact">The source <see cref="InternalContact" /></param>
    public void AddBirthday(InternalContact internalContact) {
      // The birthday text is passed through unparsed. An empty value leaves the entry's birthday
      // as it was.
      if (!string.IsNullOrEmpty(internalContact.TextBirthDay)) {
        this.entry.Birthday = internalContact.TextBirthDay;
      }
    }

    /// <summary>
    /// Retrieves the <see cref="InternalContact.TextBirthDay" />
    /// </summary>
    /// <param name="contactEntry">The <see cref="ContactEntry" /> provided by the
    /// GMail API </param>
    public void AddBirthday(ContactEntry contactEntry) {
      // The reverse direction, also unparsed. An empty entry birthday leaves the contact's value
      // unchanged.
      if (!string.IsNullOrEmpty(contactEntry.Birthday)) {
        this.Contact.TextBirthDay = contactEntry.Birthday;
      }
    }
    #endregion

    #region Organisation

    /// <summary>
    /// Updates the Organisation section in the
    /// <see cref="GMailContact.Entry" />
    /// </summary>
    /// <param name="internalContact"></param>
    public void AddOrganisation(InternalContact internalContact) {
      // Organizations are cleared each time. At most one organization is written, and only when
      // Organisation is non-empty. It always gets the work relation, and Title and Department are
      // copied even when empty.
      entry.Organizations.Clear();
      Organization organization = null;
      if (!string.IsNullOrEmpty(internalContact.Organisation)) {
        if (organization == null) {
          organization = new Organization();
        }

        organization.Name = internalContact.Organisation;
        organization.Title = internalContact.Title;
        organization.Department = internalContact.Department;
        organization.Rel = ContactsRelationships.IsWork;
        this.entry.Organizations.Add(organization);
      }

      // Profession maps to the entry's Occupation, independent of whether an organization was
      // written.
      if (!string.IsNullOrEmpty(internalContact.Profession)) {
        this.entry.Occupation = internalContact.Profession;
      }
    }

    /// <summary>
    /// Updates the Organisation section in the <see cref="InternalContact" />
    /// </summary>
    /// <param name="contactEntry"></param>
    public void AddOrganisation(ContactEntry contactEntry) {
      if (contactEntry.Organizations != null) {
        // Only the first organization is read, whatever its relation, because the break ends the
        // loop after one pass. Its empty parts leave the matching contact fields unchanged.
        foreach (Organization organization in contactEntry.Organizations) {
          if (!string.IsNullOrEmpty(organization.Name)) {
            this.Contact.Organisation = organization.Name;
          }

          if (!string.IsNullOrEmpty(organization.Title)) {
            this.Contact.Title = organization.Title;
          }

          if (!string.IsNullOrEmpty(organization.Department)) {
            this.Contact.Department = organization.Department;
          }

          break;
        }
      }

      if (!string.IsNullOrEmpty(contactEntry.Occupation)) {
        Contact.Profession = contactEntry.Occupation;
      }
    }
    #endregion

    #region UserDefinedFields

    /// <summary>
    /// Copies every user-defined field with a non-empty key, even when its value is empty. The keys
    /// written by AddExtensions are included.
    /// </summary>
    private void AddCustomValues(ContactEntry contactEntry) {
      if (contactEntry.UserDefinedFields != null) {
        foreach (UserDefinedField field in contactEntry.UserDefinedFields) {
          if (!string.IsNullOrEmpty(field.Key)) {
            Contact.CustomValues.Add(new InternalContact.CustomValue() {
              Key = field.Key,
              Value = field.Value,
            });
          }
        }
      }
    }

    private void AddCustomValues(InternalContact contact) {
      // Skips entries with an empty key and appends the rest without clearing. In CreateContact
      // this runs after AddExtensions, so its fields follow those written there and a key can
      // appear more than once.
      if (contact.HasCustomValues) {
        foreach (var customValue in contact.CustomValues) {
          if (string.IsNullOrEmpty(customValue.Key)) {
            continue;
          }

          this.entry.UserDefinedFields.Add(
            new UserDefinedField(customValue.Value, customValue.Key));
        }
      }
    }
    #endregion
    #endregion

    /// <summary>
    /// Tronsforms the <see cref="ContactEntry" /> into a
    /// <see cref="InternalContact" />
    /// </summary>
    /// <param name="profile"></param>
    /// <param name="entry">The <see cref="ContactEntry" /> provided by the
    /// GMail API </param>
    /// <param name="userId">The User's account the <see cref="ContactEntry" />
    /// belongs to</param>
    /// <param name="idtable">The Ids of the Groups the user account is member
    /// of</param>
    /// <returns>A new <see cref="InternalContact" /> with the ContactEntry's
    /// properties</returns>
    public static InternalContact CreateContact(Configuration profile, ContactEntry entry, string userId,
                                                Dictionary<string, string> idtable) {
      // The instance serves only as a carrier for the new InternalContact. It gets no entry, so
      // only the ContactEntry overloads may be called on it.
      var entryContact = new GMailContact(profile);

      var contact = new InternalContact(profile, userId);
      contact.UserId = userId;
      // The id is the MD5 of the entry URI as given, with no lowercasing, as is the member id
      // in AddGroupMembership.
      contact.Id = StringUtil.MD5(entry.Id.AbsoluteUri, false);
      // Marks the contact as coming from this source.
      contact.AddressBook = "GMail";

      entryContact.Contact = contact;
      // Order matters. AddName sets DisplayName from the title before AddEmailAddresses can fall
      // back to an address, and AddGroupMembership saves member records as each membership is
      // read.
      entryContact.AddName(entry);
      entryContact.AddEmailAddresses(entry);
      entryContact.AddIMAddresses(entry);
      entryContact.AddPhoneNumbers(entry);
      entryContact.AddAddresses(entry);
      entryContact.AddOrganisation(entry);
      entryContact.AddExtensions(entry);
      entryContact.AddBirthday(entry);
      entryContact.AddGroupMembership(entry, userId, idtable);
      entryContact.AddCustomValues(entry);
      return entryContact.Contact;
    }

    /// <summary>
    /// Gets the saved Contact Hash from the Contact Entry
    /// </summary>
    /// <param name="entry">The Contact Entry</param>
    /// <returns></returns>
    public static string GetContactHash(ContactEntry entry) {
      // Scans the properties in order and returns the value of the first one whose name equals the
      // hash key, using an ordinal, case-sensitive comparison. Returns null when the entry has
      // none.
      if (entry.ExtendedProperties.Count > 0) {
        for (int i = 0; i < entry.ExtendedProperties.Count; i++) {
          ExtendedProperty property = entry.ExtendedProperties[i];
          if (property.Name.Equals(EXTENSION_ID_HASH)) {
            return property.Value;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Removes an Extension from a contact
    /// </summary>
    /// <param name="entry">The <see cref="ContactEntry" /> To remove the
    /// extension from </param>
    /// <param name="name">The name of the extension</param>
    public static void RemoveExtension(ContactEntry entry, string name) {
      // Removes only the first property with a matching name. The break is needed because removing
      // inside an index loop shifts later items, so the one after the removed property would be
      // skipped. A name stored twice needs two calls.
      if (entry.ExtendedProperties.Count > 0) {
        for (int i = 0; i < entry.ExtendedProperties.Count; i++) {
          ExtendedProperty property = entry.ExtendedProperties[i];
          if (property.Name.Equals(name)) {
            entry.ExtendedProperties.Remove(property);
            break;
          }
        }
      }
    }

    public static GMailContact CreateContact(
            Configuration profile, InternalContact contact, ContactEntry googleContactEntry) {
      // The given entry is edited in place. Entry fields that no helper touches keep their
      // previous values, while the sections each helper clears are rebuilt from the contact.
      GMailContact entry = new GMailContact(profile) { Entry = googleContactEntry };
      entry.AddName(contact);
      // Title gets DisplayName as is, without the "Unnamed Contact" fallback that AddName applies
      // to FullName, so an unnamed contact has an empty title.
      entry.Entry.Title.Text = contact.DisplayName;
      entry.AddEmailAddresses(contact);
      entry.AddIMAddresses(contact);
      entry.AddPhoneNumbers(contact);
      entry.AddAddresses(contact);
      entry.AddOrganisation(contact);
      entry.AddExtensions(contact);
      entry.AddBirthday(contact);
      entry.AddCustomValues(contact);
      entry.Operation = contact.Operation;
      // The old id and hash properties are removed before the new ones are added, so an updated
      // entry does not end up carrying two of each.
      RemoveExtension((ContactEntry) entry.Entry, EXTENSION_ID);
      RemoveExtension((ContactEntry) entry.Entry, EXTENSION_ID_HASH);

      ExtendedProperty extensionId = new ExtendedProperty();
      extensionId.Name = EXTENSION_ID;
      extensionId.Value = contact.Id;
      // The contact id is stored under the reference-id name. GetContactHash reads the hash added
      // next back by its own name.
      entry.Entry.ExtensionElements.Add(extensionId);

      ExtendedProperty extensionHash = new ExtendedProperty();
      extensionHash.Name = EXTENSION_ID_HASH;
      extensionHash.Value = contact.MD5Hash;
      entry.Entry.ExtensionElements.Add(extensionHash);

      // The contact id now sits in three places: Guid, the reference-id property and the batch id.
      entry.Guid = contact.Id;
      entry.Entry.BatchData = new GDataBatchEntryData();
      entry.Entry.BatchData.Id = contact.Id;
      // Default is the batch operation type set here.
      entry.Entry.BatchData.Type = GDataBatchOperationType.Default;
      return entry;
    }

    public static GMailContact CreateContact(Configuration profile, InternalContact contact) {
      // Convenience overload that writes the contact into a fresh ContactEntry, so the result
      // carries nothing from an existing entry.
      return CreateContact(profile, contact, new ContactEntry());
    }
  }
}
