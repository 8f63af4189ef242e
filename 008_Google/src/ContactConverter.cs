/*
 * Converts contacts both ways between Google Data API ContactEntry objects and the core
 * InternalContact model. ConvertToInternal creates a converter that holds a new InternalContact
 * and runs every ...FromEntry step over the given entry, saving group memberships along the way.
 * BuildEntry wraps a given entry and runs the ...ToEntry steps. It then stamps the contact Id and
 * MD5 hash as extended properties and sets batch data. The instance copy methods share the
 * converter's entry and internal-contact fields, so ...ToEntry methods need SetEntry first and
 * ...FromEntry methods need SetInternalContact first. The converter that BuildEntry returns also
 * carries the contact's operation, with its Id as the key.
 */
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;

using mireza.Common;
using mireza.Migration.Core;

using System;
using System.Collections.Generic;

/// <summary>
/// Each instance pairs one ContactEntry with one InternalContact for a single conversion. The
/// public getters and setters expose that state, plus an operation code, a flag and a key, to
/// callers.
/// </summary>
internal sealed class ContactConverter : IEntryHolder

{
    /// <summary>
    /// Target of every ...ToEntry method. It is null until SetEntry runs, so those methods throw
    /// NullReferenceException on a converter that has no entry set.
    /// </summary>
    private ContactEntry _ContactEntry;

    /// <summary>
    /// Passed to DomainReplacer when emails and IM addresses are written, and to each
    /// InternalGroupMember that SaveGroupMemberships creates.
    /// </summary>
    private Configuration _Configuration;

    /// <summary>
    /// Backs GetDirtyFlag and SetDirtyFlag; no other code in this class reads it.
    /// </summary>
    private bool _RemoveAction;

    /// <summary>
    /// Target of every ...FromEntry method, reached through GetInternalContact. ConvertToInternal
    /// sets it before any copy step runs.
    /// </summary>
    private InternalContact _InternalContact;

    /// <summary>
    /// Returned by GetKey. BuildEntry stores the contact Id here, not a hash.
    /// </summary>
    private string _OriginalMD5;

    /// <summary>
    /// Stays -1 until SetOperation is called; BuildEntry copies contact.Operation into it.
    /// </summary>
    private int _Action = -1;

    /// <summary>
    /// Private, so instances come only from ConvertToInternal and BuildEntry, which also set the
    /// entry or internal contact that the copy methods rely on.
    /// </summary>
    private ContactConverter(Configuration config)
    {
        _Configuration = config;
    }

    /// <summary>
    /// BuildEntry stamps contact.Id on the entry under this property name, after removing the first
    /// earlier property with the same name.
    /// </summary>
    public static string IdExtendedPropertyName = "OperationId";

    /// <summary>
    /// GetMd5Hash looks up this name and BuildEntry writes contact.MD5Hash under it. Matching uses
    /// case-sensitive string equality, so a property stored under a differently cased name is not
    /// found.
    /// </summary>
    public static string Md5ExtendedPropertyName = "ContactMD5";

    public bool GetDirtyFlag()
    {
        return _RemoveAction;
    }

    public void SetDirtyFlag(bool value)
    {
        _RemoveAction = value;
    }

    public int GetOperation()
    {
        return _Action;
    }

    public void SetOperation(int value)
    {
        _Action = value;
    }

    public InternalContact GetInternalContact()
    {
        return _InternalContact;
    }

    public void SetInternalContact(InternalContact value)
    {
        _InternalContact = value;
    }

    public AbstractEntry GetEntry()
    {
        return _ContactEntry;
    }

    /// <summary>
    /// The cast throws InvalidCastException for any AbstractEntry that is not a ContactEntry. A
    /// null value passes the cast and leaves the converter without an entry.
    /// </summary>
    public void SetEntry(AbstractEntry value)
    {
        _ContactEntry = (ContactEntry)value;
    }

    public string GetKey()
    {
        return _OriginalMD5;
    }

    public void SetKey(string value)
    {
        _OriginalMD5 = value;
    }

    /// <summary>
    /// Writes the structured name onto _ContactEntry, so SetEntry must have run.
    /// </summary>
    private void CopyNameToEntry(InternalContact contact)
    {
        Name name = new Name();

        // A null or empty DisplayName yields the literal full name "No Name", so the Name element
        // always has a full name.
        name.FullName = string.IsNullOrEmpty(contact.DisplayName) ? "No Name" : contact.DisplayName;

        if (!string.IsNullOrEmpty(contact.ForeName))
        {
            name.GivenName = contact.ForeName;
        }

        if (!string.IsNullOrEmpty(contact.MiddleName))
        {
            name.AdditionalName = contact.MiddleName;
        }

        if (!string.IsNullOrEmpty(contact.SurName))
        {
            name.FamilyName = contact.SurName;
        }

        if (!string.IsNullOrEmpty(contact.Prefix))
        {
            name.NamePrefix = contact.Prefix;
        }

        if (!string.IsNullOrEmpty(contact.Postfix))
        {
            name.NameSuffix = contact.Postfix;
        }
        // A fresh Name object replaces whatever the entry held, so name parts that are empty in
        // the contact disappear from the entry rather than being kept.
        _ContactEntry.Name = name;

        // Unlike the Name parts, maiden name and nickname are only overwritten when non-empty, so
        // an existing entry value stays when the contact's value is empty.
        if (!string.IsNullOrEmpty(contact.MaidenName))
        {
            _ContactEntry.MaidenName = contact.MaidenName;
        }

        if (!string.IsNullOrEmpty(contact.Nickname))
        {
            _ContactEntry.Nickname = contact.Nickname;
        }
    }

    /// <summary>
    /// Reads name parts into the internal contact. When the entry has no Name element the whole
    /// method does nothing, including nickname and maiden name, which sit on the entry itself.
    /// </summary>
    private void CopyNameFromEntry(ContactEntry contact)
    {
        if (contact.Name != null)
        {
            // DisplayName comes from the entry title rather than Name.FullName. If it ends up
            // empty, CopyEmailsFromEntry later fills it with the first usable address, which is
            // why ConvertToInternal runs this step first.
            this.GetInternalContact().DisplayName = contact.Title.Text;
            if (!string.IsNullOrEmpty(contact.Name.GivenName))
            {
                this.GetInternalContact().ForeName = contact.Name.GivenName;
            }

            if (!string.IsNullOrEmpty(contact.Name.FamilyName))
            {
                this.GetInternalContact().SurName = contact.Name.FamilyName;
            }

            if (!string.IsNullOrEmpty(contact.Name.AdditionalName))
            {
                this.GetInternalContact().MiddleName = contact.Name.AdditionalName;
            }

            if (!string.IsNullOrEmpty(contact.Name.NamePrefix))
            {
                this.GetInternalContact().Prefix = contact.Name.NamePrefix;
            }

            if (!string.IsNullOrEmpty(contact.Name.NameSuffix))
            {
                this.GetInternalContact().Postfix = contact.Name.NameSuffix;
            }

            if (!string.IsNullOrEmpty(contact.Nickname))
            {
                this.GetInternalContact().Nickname = contact.Nickname;
            }

            if (!string.IsNullOrEmpty(contact.MaidenName))
            {
                this.GetInternalContact().MaidenName = contact.MaidenName;
            }
        }
    }

    /// <summary>
    /// Expects each stored address as "address:flag". For example "x@y:True" splits into "x@y" and
    /// "True" and becomes a primary work email.
    /// </summary>
    public void CopyEmailsToEntry(InternalContact contact)
    {
        // The entry's existing emails are cleared only when the contact has at least one address.
        // With an empty list the entry keeps the emails it already had.
        if (contact.EmailAddresses.Count > 0)
        {
            _ContactEntry.Emails.Clear();

            foreach (string emailValue in contact.EmailAddresses)
            {
                if (!string.IsNullOrEmpty(emailValue))
                {
                    string[] emailSec = emailValue.Split(':');
                    // The split has no limit, so a string with a second colon yields three or more
                    // parts and is skipped. So is one with no colon or an empty address part.
                    if (emailSec.Length == 2 && !string.IsNullOrEmpty(emailSec[0]))
                    {
                        bool primary = false;
                        // A flag that does not parse leaves primary false. bool.TryParse accepts
                        // "True" and "False" in any case, which matches what CopyEmailsFromEntry
                        // writes.
                        bool.TryParse(emailSec[1], out primary);

                        // Lowercased before DomainReplacer, which can rewrite the address in place
                        // through the ref parameter.
                        string address = emailSec[0].ToLowerInvariant();
                        DomainReplacer.ReplaceDomainAddreses(
                            ref address,
                            DomainReplacementType.General, _Configuration, null);

                        EMail mail = new EMail(address);
                        // Every email written here gets the work rel, whatever rel it had when it
                        // was read.
                        mail.Rel = ContactsRelationships.IsWork;
                        if (primary)
                        {
                            mail.Primary = true;
                        }
                        _ContactEntry.Emails.Add(mail);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes each address back in the "address:True" or "address:False" form that
    /// CopyEmailsToEntry parses, since bool.ToString produces exactly those words.
    /// </summary>
    public void CopyEmailsFromEntry(ContactEntry contact)
    {
        if (contact.Emails != null)
        {
            foreach (EMail mail in contact.Emails)
            {
                if (!string.IsNullOrEmpty(mail.Address))
                {
                    // An address that ExtractEmailAddress reduces to an empty string is dropped.
                    string address = StringUtil.ExtractEmailAddress(mail.Address);
                    if (!string.IsNullOrEmpty(address))
                    {
                        this.GetInternalContact().AddEmailAddress(address + ":" + mail.Primary.ToString(), mail.Primary);
                        // Only the first kept address can fill an empty DisplayName; later
                        // addresses find it already set.
                        if (string.IsNullOrEmpty(this.GetInternalContact().DisplayName))
                        {
                            this.GetInternalContact().DisplayName = address;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Persists one InternalGroupMember for each group link on the entry as a side effect, so
    /// ConvertToInternal writes memberships to storage before it returns the contact.
    /// </summary>
    public void SaveGroupMemberships(ContactEntry contact, string userId, System.Collections.Generic.Dictionary<string, string> groupMap)
    {
        if (contact.GroupMembership != null)
        {
            foreach (GroupMembership membership in contact.GroupMembership)
            {
                InternalGroupMember internalMembership = new InternalGroupMember(this._Configuration, userId);
                internalMembership.UserId = userId;

                // check if we have a mapping, else use the original groupid
                string groupId = StringUtil.MD5(membership.HRef.ToLowerInvariant(), false);
                // Group ids are the MD5 of the lowercased href, so two hrefs differing only in
                // case give the same key. groupMap translates that hash when it holds it;
                // otherwise the raw hash is used.
                if (groupMap.ContainsKey(groupId))
                {
                    internalMembership.GroupId = groupMap[groupId];
                }
                else
                {
                    internalMembership.GroupId = groupId;
                }

                // GroupName keeps the href in its original case, while GroupId was derived from
                // the lowercased form.
                internalMembership.GroupName = membership.HRef;
                // MemberId hashes the entry id URI as given, the same way ConvertToInternal
                // hashes it for the contact Id.
                internalMembership.MemberId = StringUtil.MD5(
                    contact.Id.AbsoluteUri, false);

                // if we have the Id,MemberId -> Save
                if (internalMembership.MemberId != null)
                {
                    internalMembership.Save();
                }
            }
        }
    }

    /// <summary>
    /// Appends one group link per string to the entry's existing memberships without clearing or
    /// checking them, so the same list passed twice adds each group twice. SetEntry must have run
    /// first.
    /// </summary>
    public void AddGroupMemberships(List<string> groups)
    {
        foreach (string group in groups)
        {
            GroupMembership membership = new GroupMembership();
            membership.HRef = group;
            _ContactEntry.GroupMembership.Add(membership);
        }
    }

    /// <summary>
    /// Unlike emails, the entry's IM list is cleared even when the contact has none, so an empty
    /// ImAddresses list removes all IMs from the entry.
    /// </summary>
    public void CopyImAddressesToEntry(InternalContact contact)
    {
        _ContactEntry.IMs.Clear();
        foreach (string imValue in contact.ImAddresses)
        {
            if (!string.IsNullOrEmpty(imValue))
            {
                // Splits at the first colon only. "name@host:xmpp" gives address "name@host" and
                // protocol "xmpp", and any further colons stay in the protocol part.
                string[] imSec = imValue.Split(new[] { ':' }, 2);
                if (imSec.Length == 2 && !string.IsNullOrEmpty(imSec[0]))
                {
                    IMAddress imAddress = new IMAddress();
                    string address = imSec[0].ToLowerInvariant().Trim();
                    DomainReplacer.ReplaceDomainAddreses(ref address,
                        DomainReplacementType.General, _Configuration, null);

                    // DomainReplacer can leave the address empty, in which case the IM is dropped.
                    if (!string.IsNullOrEmpty(address))
                    {
                        imAddress.Address = address;
                        // An empty protocol, as from "name@host:", is stored as "nomap".
                        // CopyImAddressesFromEntry writes the same placeholder for entries without
                        // a protocol.
                        imAddress.Protocol = string.IsNullOrEmpty(imSec[1]) ? "nomap" : imSec[1];
                        imAddress.Rel = ContactsRelationships.IntOther;
                        _ContactEntry.IMs.Add(imAddress);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the "address:protocol" strings that CopyImAddressesToEntry reads. An IM without a
    /// protocol gets ":nomap", so the split on the way back finds two parts. The address keeps its
    /// case and is not domain-replaced here.
    /// </summary>
    public void CopyImAddressesFromEntry(ContactEntry contact)
    {
        if (contact.IMs != null)
        {
            foreach (IMAddress imAddres in contact.IMs)
            {
                if (!string.IsNullOrEmpty(imAddres.Address))
                {
                    string imAddress = imAddres.Address;
                    if (!string.IsNullOrEmpty(imAddres.Protocol))
                    {
                        imAddress += ":" + imAddres.Protocol;
                    }
                    else
                    {
                        imAddress += ":nomap";
                    }

                    this.GetInternalContact().ImAddresses.Add(imAddress);
                }
            }
        }
    }

    /// <summary>
    /// Replaces all of the entry's phone numbers. When the contact has custom numbers, those are
    /// the only source and the fixed fields are ignored. Otherwise each non-blank fixed field
    /// becomes one number with a fixed rel.
    /// </summary>
    public void CopyPhonesToEntry(InternalContact contact)
    {
        _ContactEntry.Phonenumbers.Clear();
        if (contact.HasCustomNumbers)
        {
            foreach (InternalContact.CustomPhone customPhone in contact.CustomNumbers)
            {
                if (!string.IsNullOrWhiteSpace(customPhone.Number))
                {
                    PhoneNumber phone = new PhoneNumber();
                    phone.Value = customPhone.Number;

                    // Label takes precedence over Rel. A number with neither gets IsHome as its
                    // label, not its rel.
                    if (!string.IsNullOrEmpty(customPhone.Label))
                    {
                        phone.Label = customPhone.Label;
                    }
                    else if (!string.IsNullOrEmpty(customPhone.Rel))
                    {
                        phone.Rel = customPhone.Rel;
                    }
                    else
                    {
                        // default is home
                        phone.Label = ContactsRelationships.IsHome;
                    }
                    _ContactEntry.Phonenumbers.Add(phone);
                }
            }
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(contact.FaxNumber))
            {
                // The fixed fields are added in this order. HomePhoneNumber2 and
                // OfficePhoneNumber2 reuse the home and work rels, and VoipNumber and
                // OtherPhoneNumber both use IntOther, so each pair shares one rel on the entry.
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.FaxNumber, Rel = ContactsRelationships.IsWorkFax });
            }

            if (!string.IsNullOrWhiteSpace(contact.HomeFaxNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.HomeFaxNumber, Rel = ContactsRelationships.IsHomeFax });
            }

            if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.HomePhoneNumber, Rel = ContactsRelationships.IsHome });
            }

            if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber2))
            {

                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.HomePhoneNumber2, Rel = ContactsRelationships.IsHome });
            }

            if (!string.IsNullOrWhiteSpace(contact.MobilePhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.MobilePhoneNumber, Rel = ContactsRelationships.IsMobile });
            }

            if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.OfficePhoneNumber, Rel = ContactsRelationships.IsWork });
            }

            if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber2))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.OfficePhoneNumber2, Rel = ContactsRelationships.IsWork });
            }

            if (!string.IsNullOrWhiteSpace(contact.PagerNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.PagerNumber, Rel = ContactsRelationships.IsPager });
            }

            if (!string.IsNullOrWhiteSpace(contact.VoipNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.VoipNumber, Rel = ContactsRelationships.IntOther });
            }

            if (!string.IsNullOrWhiteSpace(contact.OtherPhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.OtherPhoneNumber, Rel = ContactsRelationships.IntOther });
            }

            if (!string.IsNullOrWhiteSpace(contact.CompanyPhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.CompanyPhoneNumber, Rel = ContactsRelationships.IsCompanyMain });
            }

            if (!string.IsNullOrWhiteSpace(contact.CarPhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.CarPhoneNumber, Rel = ContactsRelationships.IsCar });
            }

            if (!string.IsNullOrWhiteSpace(contact.CallbackPhoneNumber))
            {
                // CallbackPhoneNumber goes out with the other-fax rel, which CopyPhonesFromEntry
                // maps back to CallbackPhoneNumber.
                PhoneNumber phone = new PhoneNumber() { Value = contact.CallbackPhoneNumber, Rel = ContactsRelationships.IsOtherFax };
                this._ContactEntry.Phonenumbers.Add(phone);
            }

            if (!string.IsNullOrWhiteSpace(contact.AssistantPhoneNumber))
            {
                this._ContactEntry.Phonenumbers.Add(new PhoneNumber() { Value = contact.AssistantPhoneNumber, Rel = ContactsRelationships.IsAssistant });
            }
        }
    }

    /// <summary>
    /// Every non-empty number is kept in CustomNumbers with its rel and label. CopyPhonesToEntry
    /// prefers that list when HasCustomNumbers is true. The switch below also fills the fixed
    /// fields.
    /// </summary>
    public void CopyPhonesFromEntry(ContactEntry contact)
    {
        if (contact.Phonenumbers != null)
        {
            foreach (PhoneNumber phone in contact.Phonenumbers)
            {
                if (!string.IsNullOrEmpty(phone.Value))
                {
                    GetInternalContact().CustomNumbers.Add(new InternalContact.CustomPhone()
                    {
                        Number = phone.Value,
                        Rel = phone.Rel,
                        Label = phone.Label
                    });

                    if (!string.IsNullOrEmpty(phone.Rel))
                    {
                        // When several numbers share a rel, the last one wins its fixed field: two
                        // home numbers leave HomePhoneNumber holding the second. A number with a
                        // null rel or a rel not listed here exists only in CustomNumbers.
                        switch (phone.Rel)
                        {
                            case ContactsRelationships.IsWorkFax:
                                GetInternalContact().FaxNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsHomeFax:
                                GetInternalContact().HomeFaxNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsHome:
                                GetInternalContact().HomePhoneNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsMobile:
                                GetInternalContact().MobilePhoneNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsWork:
                                GetInternalContact().OfficePhoneNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsPager:
                                GetInternalContact().PagerNumber = phone.Value;
                                break;

                            case ContactsRelationships.IntOther:
                                GetInternalContact().OtherPhoneNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsOtherFax:
                                GetInternalContact().CallbackPhoneNumber = phone.Value;
                                break;

                            case ContactsRelationships.IsCar:
                                GetInternalContact().CarPhoneNumber = phone.Value;
                                break;

                            // This rel fills AssistantPhoneNumber, not Assistant.
                            case ContactsRelationships.IsAssistant:
                                GetInternalContact().AssistantPhoneNumber = phone.Value;
                                break;

                            // IsCallback fills VoipNumber. CopyPhonesToEntry writes VoipNumber
                            // with IntOther, which this switch reads into OtherPhoneNumber.
                            case ContactsRelationships.IsCallback:
                                GetInternalContact().VoipNumber = phone.Value;
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces all postal addresses. Custom addresses, when present, are copied field by field;
    /// otherwise up to three addresses are built from the home, work and other fields.
    /// </summary>
    public void CopyAddressesToEntry(InternalContact contact)
    {
        _ContactEntry.PostalAddresses.Clear();
        if (contact.HasCustomAddresses)
        {
            foreach (InternalContact.CustomAddress customAddress in contact.CustomAddresses)
            {
                StructuredPostalAddress postalAddress = new StructuredPostalAddress();
                postalAddress.City = customAddress.City;
                postalAddress.Country = customAddress.Country;
                postalAddress.FormattedAddress = customAddress.FormattedAddress;
                postalAddress.Neighborhood = customAddress.Neighborhood;
                postalAddress.Pobox = customAddress.Pobox;
                postalAddress.Postcode = customAddress.Postcode;
                postalAddress.Street = customAddress.Street;
                postalAddress.Region = customAddress.Region;
                postalAddress.Subregion = customAddress.Subregion;

                // Here Rel takes precedence over Label, the reverse of the phone logic. With
                // neither set, IsHome is used as the label.
                if (!string.IsNullOrEmpty(customAddress.Rel))
                {
                    postalAddress.Rel = customAddress.Rel;
                }
                else if (!string.IsNullOrEmpty(customAddress.Label))
                {
                    postalAddress.Label = customAddress.Label;
                }
                else
                {
                    // set default as home
                    postalAddress.Label = ContactsRelationships.IsHome;
                }

                _ContactEntry.PostalAddresses.Add(postalAddress);
            }
        }
        else
        {
            // A fixed address is written only when its formatted text is non-empty. Street, city
            // and the other parts are not sent without it.
            if (!string.IsNullOrEmpty(contact.HomeAddress))
            {
                StructuredPostalAddress homeAddress = new StructuredPostalAddress();
                homeAddress.FormattedAddress = contact.HomeAddress;
                homeAddress.Rel = ContactsRelationships.IsHome;

                if (!string.IsNullOrEmpty(contact.HomeAddressStreet))
                {
                    homeAddress.Street = contact.HomeAddressStreet;
                }

                if (!string.IsNullOrEmpty(contact.HomeAddressCountry))
                {
                    homeAddress.Country = contact.HomeAddressCountry;
                }

                if (!string.IsNullOrEmpty(contact.HomeAddressPostCode))
                {
                    homeAddress.Postcode = contact.HomeAddressPostCode;
                }

                if (!string.IsNullOrEmpty(contact.HomeAddressCity))
                {
                    homeAddress.City = contact.HomeAddressCity;
                }

                if (!string.IsNullOrEmpty(contact.HomeAddressState))
                {
                    // State maps to Region, and CopyAddressesFromEntry reads the same pairing
                    // back.
                    homeAddress.Region = contact.HomeAddressState;
                }

                _ContactEntry.PostalAddresses.Add(homeAddress);
            }

            if (!string.IsNullOrEmpty(contact.WorkAddress))
            {
                StructuredPostalAddress workAddress = new StructuredPostalAddress();
                workAddress.FormattedAddress = contact.WorkAddress;
                workAddress.Rel = ContactsRelationships.IsWork;
                if (!string.IsNullOrEmpty(contact.WorkAddressStreet))
                {
                    workAddress.Street = contact.WorkAddressStreet;
                }

                if (!string.IsNullOrEmpty(contact.WorkAddressCountry))
                {
                    workAddress.Country = contact.WorkAddressCountry;
                }

                if (!string.IsNullOrEmpty(contact.WorkAddressPostCode))
                {
                    workAddress.Postcode = contact.WorkAddressPostCode;
                }

                if (!string.IsNullOrEmpty(contact.WorkAddressCity))
                {
                    workAddress.City = contact.WorkAddressCity;
                }

                if (!string.IsNullOrEmpty(contact.WorkAddressState))
                {
                    workAddress.Region = contact.WorkAddressState;
                }

                _ContactEntry.PostalAddresses.Add(workAddress);
            }

            if (!string.IsNullOrEmpty(contact.OtherAddress))
            {
                StructuredPostalAddress otherAddress = new StructuredPostalAddress();
                otherAddress.FormattedAddress = contact.OtherAddress;
                otherAddress.Rel = ContactsRelationships.IntOther;
                if (!string.IsNullOrEmpty(contact.OtherAddressStreet))
                {
                    otherAddress.Street = contact.OtherAddressStreet;
                }

                if (!string.IsNullOrEmpty(contact.OtherAddressCountry))
                {
                    otherAddress.Country = contact.OtherAddressCountry;
                }

                if (!string.IsNullOrEmpty(contact.OtherAddressPostCode))
                {
                    otherAddress.Postcode = contact.OtherAddressPostCode;
                }

                if (!string.IsNullOrEmpty(contact.OtherAddressCity))
                {
                    otherAddress.City = contact.OtherAddressCity;
                }

                if (!string.IsNullOrEmpty(contact.OtherAddressState))
                {
                    otherAddress.Region = contact.OtherAddressState;
                }

                _ContactEntry.PostalAddresses.Add(otherAddress);
            }
        }

        // Location is set outside both branches and only when non-empty, so an existing entry
        // location survives an empty contact location.
        if (!string.IsNullOrEmpty(contact.Location))
        {
            _ContactEntry.Location = contact.Location;
        }
    }

    /// <summary>
    /// Each postal address is kept in CustomAddresses. For the home, work and other rels it is also
    /// spread over the fixed fields, where a later address with the same rel overwrites only the
    /// parts it has non-empty.
    /// </summary>
    public void CopyAddressesFromEntry(ContactEntry contact)
    {
        if (contact.PostalAddresses != null)
        {
            foreach (StructuredPostalAddress postalAddress in contact.PostalAddresses)
            {
                GetInternalContact().CustomAddresses.Add(new InternalContact.CustomAddress()
                {
                    Rel = postalAddress.Rel,
                    Label = postalAddress.Label,
                    City = postalAddress.City,
                    Country = postalAddress.Country,
                    FormattedAddress = postalAddress.FormattedAddress,
                    Neighborhood = postalAddress.Neighborhood,
                    Pobox = postalAddress.Pobox,
                    Postcode = postalAddress.Postcode,
                    Region = postalAddress.Region,
                    Street = postalAddress.Street,
                    Subregion = postalAddress.Subregion
                });

                // Addresses with any other rel, or with a null rel, match no case and exist only
                // in CustomAddresses.
                switch (postalAddress.Rel)
                {
                    case ContactsRelationships.IsHome:
                        if (!string.IsNullOrEmpty(postalAddress.FormattedAddress))
                        {
                            GetInternalContact().HomeAddress = postalAddress.FormattedAddress;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Street))
                        {
                            GetInternalContact().HomeAddressStreet = postalAddress.Street;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Country))
                        {
                            GetInternalContact().HomeAddressCountry = postalAddress.Country;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Postcode))
                        {
                            GetInternalContact().HomeAddressPostCode = postalAddress.Postcode;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Region))
                        {
                            GetInternalContact().HomeAddressState = postalAddress.Region;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.City))
                        {
                            GetInternalContact().HomeAddressCity = postalAddress.City;
                        }

                        break;

                    case ContactsRelationships.IsWork:
                        if (!string.IsNullOrEmpty(postalAddress.FormattedAddress))
                        {
                            GetInternalContact().WorkAddress = postalAddress.FormattedAddress;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Street))
                        {
                            GetInternalContact().WorkAddressStreet = postalAddress.Street;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Country))
                        {
                            GetInternalContact().WorkAddressCountry = postalAddress.Country;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Postcode))
                        {
                            GetInternalContact().WorkAddressPostCode = postalAddress.Postcode;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Region))
                        {
                            GetInternalContact().WorkAddressState = postalAddress.Region;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.City))
                        {
                            GetInternalContact().WorkAddressCity = postalAddress.City;
                        }

                        break;

                    case ContactsRelationships.IntOther:
                        if (!string.IsNullOrEmpty(postalAddress.FormattedAddress))
                        {
                            GetInternalContact().OtherAddress = postalAddress.FormattedAddress;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Street))
                        {
                            GetInternalContact().OtherAddressStreet = postalAddress.Street;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Country))
                        {
                            GetInternalContact().OtherAddressCountry = postalAddress.Country;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Postcode))
                        {
                            GetInternalContact().OtherAddressPostCode = postalAddress.Postcode;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.Region))
                        {
                            GetInternalContact().OtherAddressState = postalAddress.Region;
                        }

                        if (!string.IsNullOrEmpty(postalAddress.City))
                        {
                            GetInternalContact().OtherAddressCity = postalAddress.City;
                        }

                        break;
                }
            }
        }

        if (!string.IsNullOrEmpty(contact.Location))
        {
            GetInternalContact().Location = contact.Location;
        }
    }

    /// <summary>
    /// Writes the comment body, then appends contact fields as user-defined fields. The entry's
    /// existing user-defined fields are not cleared first.
    /// </summary>
    public void CopyNotesToEntry(InternalContact contact)
    {
        if (!string.IsNullOrEmpty(contact.Comments))
        {
            // Each "\n\r" pair becomes a single "\n", so "a\n\rb" becomes "a\nb". An empty
            // Comments leaves the entry content unchanged.
            _ContactEntry.Content.Content = contact.Comments.Replace("\n\r", "\n");
        }

        if (!string.IsNullOrEmpty(contact.Manager))
        {
            // The UserDefinedField constructor receives the value first and the key second, the
            // same order CopyCustomValuesToEntry uses.
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.Manager, "Manager"));
        }

        if (!string.IsNullOrEmpty(contact.Assistant))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.Assistant, "Assistant"));
        }

        if (!string.IsNullOrEmpty(contact.AssistantEmail))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.AssistantEmail, "AssistantEmail"));
        }

        if (!string.IsNullOrEmpty(contact.PersonalWebSite))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.PersonalWebSite, "PersonalWebSite"));
        }

        if (!string.IsNullOrEmpty(contact.WorkWebSite))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.WorkWebSite, "WorkWebSite"));
        }

        if (!string.IsNullOrEmpty(contact.Spouse))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(contact.Spouse, "Spouse"));
        }

        // An anniversary equal to DateTimeUtility.EpochTime is not written. Any other value goes
        // out as a yyyy-MM-dd string, which drops the time of day.
        if (!contact.Anniversary.Equals(DateTimeUtility.EpochTime))
        {
            _ContactEntry.UserDefinedFields.Add(new UserDefinedField(
                contact.Anniversary.ToString("yyyy-MM-dd"), "Anniversary"));
        }
    }

    /// <summary>
    /// Only the content body comes back here. The user-defined fields written by CopyNotesToEntry
    /// return as generic key/value pairs through CopyCustomValuesFromEntry.
    /// </summary>
    public void CopyNotesFromEntry(ContactEntry contact)
    {
        if (contact.Content != null && contact.Content.Content != null)
        {
            this.GetInternalContact().Comments = contact.Content.Content;
        }
    }

    /// <summary>
    /// The birthday travels as text in both directions with no parsing. An empty value leaves the
    /// entry's birthday unchanged.
    /// </summary>
    public void CopyBirthdayToEntry(InternalContact contact)
    {
        if (!string.IsNullOrEmpty(contact.TextBirthDay))
        {
            _ContactEntry.Birthday = contact.TextBirthDay;
        }
    }

    public void CopyBirthdayFromEntry(ContactEntry contact)
    {
        if (!string.IsNullOrEmpty(contact.Birthday))
        {
            this.GetInternalContact().TextBirthDay = contact.Birthday;
        }
    }

    /// <summary>
    /// Organizations are cleared, then at most one is added, and only when Organisation is
    /// non-empty. Title and Department without an organization name are not sent.
    /// </summary>
    public void CopyOrganizationToEntry(InternalContact contact)
    {
        _ContactEntry.Organizations.Clear();
        Organization organization = null;
        if (!string.IsNullOrEmpty(contact.Organisation))
        {
            if (organization == null)
            {
                organization = new Organization();
            }
            organization.Name = contact.Organisation;
            organization.Title = contact.Title;
            organization.Department = contact.Department;
            organization.Rel = ContactsRelationships.IsWork;
            _ContactEntry.Organizations.Add(organization);
        }

        if (!string.IsNullOrEmpty(contact.Profession))
        {
            _ContactEntry.Occupation = contact.Profession;
        }
    }

    public void CopyOrganizationFromEntry(ContactEntry contact)
    {
        if (contact.Organizations != null)
        {
            // The loop stops after the first organization, so only that one is read. Its empty
            // parts leave the internal values as they were.
            foreach (Organization organization in contact.Organizations)
            {
                if (!string.IsNullOrEmpty(organization.Name))
                {
                    this.GetInternalContact().Organisation = organization.Name;
                }

                if (!string.IsNullOrEmpty(organization.Title))
                {
                    this.GetInternalContact().Title = organization.Title;
                }

                if (!string.IsNullOrEmpty(organization.Department))
                {
                    this.GetInternalContact().Department = organization.Department;
                }
                break;
            }
        }

        if (!string.IsNullOrEmpty(contact.Occupation))
        {
            GetInternalContact().Profession = contact.Occupation;
        }
    }

    /// <summary>
    /// Copies every user-defined field with a non-empty key into CustomValues, including those
    /// CopyNotesToEntry wrote. Duplicate keys are all kept.
    /// </summary>
    private void CopyCustomValuesFromEntry(ContactEntry contact)
    {
        if (contact.UserDefinedFields != null)
        {
            foreach (UserDefinedField userDefinedField in contact.UserDefinedFields)
            {
                if (!string.IsNullOrEmpty(userDefinedField.Key))
                {
                    this.GetInternalContact().CustomValues.Add(new InternalContact.CustomValue()
                    {
                        Key = userDefinedField.Key,
                        Value = userDefinedField.Value
                    });
                }
            }
        }
    }

    /// <summary>
    /// Appends one user-defined field per custom value with a non-empty key. Nothing is added when
    /// HasCustomValues is false, and existing fields are not removed.
    /// </summary>
    private void CopyCustomValuesToEntry(InternalContact contact)
    {
        if (contact.HasCustomValues)
        {
            foreach (InternalContact.CustomValue customValue in contact.CustomValues)
            {
                if (!string.IsNullOrEmpty(customValue.Key))
                {
                    this._ContactEntry.UserDefinedFields.Add(new UserDefinedField(customValue.Value, customValue.Key));
                }
            }
        }
    }

    // used for converting Google -> Core
    public static InternalContact ConvertToInternal(
        Configuration c,
        ContactEntry contact, string userId, System.Collections.Generic.Dictionary<string, string> groupMap)
    {
        // A fresh converter with no entry set. Only the ...FromEntry methods and
        // SaveGroupMemberships run on it, each reading the passed entry and writing outContact.
        ContactConverter util = new ContactConverter(c);

        InternalContact outContact = new InternalContact(c, userId);

        outContact.UserId = userId;
        // The contact Id is the MD5 of the entry id URI, the same hash SaveGroupMemberships uses
        // for MemberId, so memberships and contacts share the value.
        outContact.Id = StringUtil.MD5(contact.Id.AbsoluteUri, false);
        outContact.AddressBook = AddressBookCollection.DefaultAddressBookName;
        // Must come before the copy steps, which all write through GetInternalContact.
        util.SetInternalContact(outContact);

        // map to the core contact object
        util.CopyNameFromEntry(contact);

        // Email addresses
        util.CopyEmailsFromEntry(contact);

        // IM
        util.CopyImAddressesFromEntry(contact);

        // Phone
        util.CopyPhonesFromEntry(contact);

        // Address
        util.CopyAddressesFromEntry(contact);

        // organization
        util.CopyOrganizationFromEntry(contact);

        // comments
        util.CopyNotesFromEntry(contact);

        // birthday
        util.CopyBirthdayFromEntry(contact);

        // contact groups
        util.SaveGroupMemberships(contact, userId, groupMap);

        // Get CustomProperties
        util.CopyCustomValuesFromEntry(contact);

        return util.GetInternalContact();
    }

    /// <summary>
    /// Returns the value of the first extended property named Md5ExtendedPropertyName, or null when
    /// none matches, as on an entry that BuildEntry never stamped.
    /// </summary>
    public static string GetMd5Hash(ContactEntry entry)
    {
        if (entry.ExtendedProperties.Count > 0)
        {
            for (int i = 0; i < entry.ExtendedProperties.Count; i++)
            {
                ExtendedProperty property = entry.ExtendedProperties[i];
                if (property.Name.Equals(Md5ExtendedPropertyName))
                {
                    return property.Value;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Removes only the first property whose name matches, then returns. Later duplicates stay, and
    /// a name that is absent changes nothing.
    /// </summary>
    public static void RemoveExtendedProperty(ContactEntry entry, string name)
    {
        if (entry.ExtendedProperties.Count > 0)
        {
            for (int i = 0; i < entry.ExtendedProperties.Count; i++)
            {
                ExtendedProperty property = entry.ExtendedProperties[i];
                if (property.Name.Equals(name))
                {
                    entry.ExtendedProperties.Remove(property);
                    return;
                }
            }
        }
    }

    // used for converting Core -> Google
    public static ContactConverter BuildEntry(Configuration config, InternalContact contact, ContactEntry e)
    {
        // Wraps the given entry so the ...ToEntry steps write into it. BuildNewEntry passes a new
        // ContactEntry; a caller updating an entry passes the existing one.
        ContactConverter util = new ContactConverter(config);
        util.SetEntry(e);
        util.CopyNameToEntry(contact);

        // The title uses the raw DisplayName, so an empty name gives an empty title even though
        // Name.FullName became "No Name".
        e.Title.Text = contact.DisplayName;

        // Email Address
        util.CopyEmailsToEntry(contact);

        // Im Address
        util.CopyImAddressesToEntry(contact);

        // Phone Numbers
        util.CopyPhonesToEntry(contact);

        // Postal Address
        util.CopyAddressesToEntry(contact);

        // Organization
        util.CopyOrganizationToEntry(contact);

        // comment
        util.CopyNotesToEntry(contact);

        // Birthday
        util.CopyBirthdayToEntry(contact);

        // custom properties
        util.CopyCustomValuesToEntry(contact);

        // The operation travels on the returned converter, not on the entry.
        util.SetOperation(contact.Operation);

        // Store custom properties (they'll help us track mapping + delta checking)
        // remove existing
        RemoveExtendedProperty(e, IdExtendedPropertyName);
        // The old stamps are removed before the new ones are added, so re-stamping an entry that
        // held one property of each name leaves one of each.
        RemoveExtendedProperty(e, Md5ExtendedPropertyName);

        // set original id
        ExtendedProperty orignalMd5 = new ExtendedProperty();
        orignalMd5.Name = IdExtendedPropertyName;
        orignalMd5.Value = contact.Id;
        // The new properties go into ExtensionElements, while GetMd5Hash and
        // RemoveExtendedProperty search ExtendedProperties.
        e.ExtensionElements.Add(orignalMd5);

        // set contact md5
        ExtendedProperty notesMd5 = new ExtendedProperty();
        notesMd5.Name = Md5ExtendedPropertyName;
        // This MD5 stamp is the value GetMd5Hash later returns for the entry.
        notesMd5.Value = contact.MD5Hash;
        e.ExtensionElements.Add(notesMd5);

        // GetKey on the returned converter yields the contact Id.
        util.SetKey(contact.Id);

        e.BatchData = new GDataBatchEntryData();
        // The batch id is the contact Id, which ties each batch item to its contact.
        e.BatchData.Id = contact.Id.ToString();
        e.BatchData.Type = GDataBatchOperationType.Default;

        return util;
    }

    /// <summary>
    /// Equivalent to BuildEntry with an empty ContactEntry, for contacts that have no entry yet.
    /// </summary>
    public static ContactConverter BuildNewEntry(Configuration config, InternalContact contact)
    {
        return BuildEntry(config, contact, new ContactEntry());
    }
}
