/*
 * Exports one address-book entry, either a contact or a group, from a SOAP download into
 * InternalContact, InternalGroup and InternalGroupMember records. SetupExportTarget must run
 * first. It reads the listing header, picks the message type from ServerName, and creates the
 * Contact or Group object that ExportContact or ExportGroup then fill. Both export methods retry a
 * failed download by calling themselves with a higher counter, and they rethrow on the sixth
 * failure. For groups, one member record is saved per usable list entry, and a private member's
 * contact can be looked up or created. For contacts, the parser copies fields, addresses, dates
 * and email addresses, marking one address as preferred.
 */
using System;
using System.Collections.Generic;
using System.Text;
using mireza.Migration.Core;
using mireza.Migration.Scalix;
using mireza.Common;
using System.Xml;
using System.Globalization;
using NLog;

sealed class ContactItemExporter : ScalixItemExporter
{
    private static Logger LOG = LogManager.GetLogger("ScalixContactItemExporter");

    /// <summary>
    /// Holds the import-side user settings; its ImportName is the owner id for every member record
    /// and created contact built here.
    /// </summary>
    private UserConfiguration _userConfiguration;

    public ContactItemExporter(Configuration configuration, String messageId,
        UserConfiguration userConf, WebRequestHelper webRequestHelper)
        : base(configuration, webRequestHelper)
    {
        // The message id is stored on the base class as ListingXml; the user id comes from the
        // import name, not from the listing.
        ListingXml = messageId;
        _userConfiguration = userConf;
        this._userId = userConf.ImportName;
    }

    public void SetupExportTarget()
    {
        // This must come before the branch, because ServerName and ListingId are compared and
        // copied right after it.
        ReadListingHeader();
        // Only the exact values "user/" and "group/" create a target object here. Any other value
        // sets PublicContact and creates neither a Contact nor a Group.
        if (ServerName.Equals("user/"))
        {
            this.MessageType = MessageType.Contact;
            this.Contact = new InternalContact(this._configuration, this._userId);
            Contact.Id = ListingId;
            Contact.UserId = this._userId;
            // _messageId takes ListingId, so later log lines name the listing entry.
            _messageId = ListingId;
        }
        else if (ServerName.Equals("group/"))
        {
            this.MessageType = MessageType.Group;
            this.Group = new InternalGroup(this._configuration, this._userId);
            Group.Id = ListingId;
            Group.UserId = this._userId;
            _messageId = ListingId;
        }
        else
        {
            this.MessageType = MessageType.PublicContact;
        }
        // The address book is saved under the literal "IPF.Contact" in all three branches, which
        // is the same value the parsers assign to contacts and groups.
        ItemExporterBase.SaveAddressBook(_configuration, _userId, "IPF.Contact");
    }

    /**
        * exports single contacts
        */

    public Boolean ExportContact()
    {
        // The first attempt uses counter 0.
        return ExportContact(0);
    }

    /// <summary>
    /// Downloads the item, then fills Contact from the response; it returns true on success and
    /// otherwise throws.
    /// </summary>
    public Boolean ExportContact(int loopIndex)
    {
        LOG.Debug("Exporting Contact: " + _messageId);

        String response = null;
        try
        {
            // The template still contains the {0} entityId placeholder; it is passed to
            // DownloadItem unformatted.
            response = DownloadItem(@"<?xml version=""1.0""?>
<SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:in=""http://www.imail.org/schema/insoap"">
  <SOAP-ENV:Body>
    <in:Request>
      <in:User entityId=""{0}""/>
    </in:Request>
  </SOAP-ENV:Body>
</SOAP-ENV:Envelope>");
        }
        catch (Exception exception)
        {
            // loopIndex counts failed attempts. Calls 0 through 4 retry through recursion, so the
            // sixth failure (loopIndex 5) is logged and rethrown.
            if (loopIndex > 4)
            {
                LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message);
                throw;
            }
            LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message + ": try again");
            return ExportContact(loopIndex + 1);
        }

        // An empty or null response is not retried; it fails at once with ScalixExporterException.
        if (String.IsNullOrEmpty(response))
        {
            throw new ScalixExporterException("Empty Contactresponse: " + _messageId);
        }

        try
        {
            // A parse failure is logged and rethrown without a retry, because the download itself
            // succeeded.
            this._parseUser(response);
        }
        catch (Exception exception)
        {
            LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message);
            throw;
        }

        return true;
    }

    public Boolean ExportGroup()
    {
        return ExportGroup(0);
    }

    /// <summary>
    /// Follows the same download, retry and empty-response rules as ExportContact(int), but parses
    /// the response into Group.
    /// </summary>
    public Boolean ExportGroup(int loopIndex)
    {
        LOG.Debug("Exporting Contact: " + _messageId);

        String response = null;
        try
        {
            // This request is identical to the contact request; groups differ only in how the
            // response is parsed.
            response = DownloadItem(@"<?xml version=""1.0""?>
<SOAP-ENV:Envelope xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:in=""http://www.imail.org/schema/insoap"">
  <SOAP-ENV:Body>
    <in:Request>
      <in:User entityId=""{0}""/>
    </in:Request>
  </SOAP-ENV:Body>
</SOAP-ENV:Envelope>");
        }
        catch (Exception exception)
        {
            if (loopIndex > 4)
            {
                LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message);
                throw;
            }
            LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message + ": try again");
            return ExportGroup(loopIndex + 1);
        }

        if (String.IsNullOrEmpty(response))
        {
            throw new ScalixExporterException("Empty Contactresponse: " + _messageId);
        }

        try
        {
            this._parseGroup(response);
        }
        catch (Exception exception)
        {
            LOG.Warn("Exporting Contact aborted: " + _messageId + ". ErrorMessage: " + exception.Message);
            throw;
        }

        return true;
    }

    /// <summary>
    /// Sets the group name and address book, then saves private and public members. An empty name
    /// throws before any member is saved.
    /// </summary>
    private void _parseGroup(String response)
    {
        //get groupname
        Group.Name = response.GetElementValue("soap:Name");
        //set address book
        Group.AddressBook = "IPF.Contact";
        if(String.IsNullOrEmpty(Group.Name))
        {
            throw new ScalixExporterException("Empty Name");
        }
        
        LOG.Debug("Group item belongs to: " + Group.Name);

        List<String> members;
        //check private lists first
        if (String.IsNullOrEmpty(response.GetElementXml("soap:PrivateList")))
        {
            LOG.Warn("Private list does not belong to: " + _messageId + ". Probably empty");
        }
        else
        {
            members = response.GetElementXmlMultiple("soap:User");
            _savePrivateMembers(members);
        }
        // In the same way, soap:PublicList gates the collection of soap:Group elements from the
        // whole response.
        if (String.IsNullOrEmpty(response.GetElementXml("soap:PublicList")))
        {
            LOG.Warn("Public list does not belong to: " + _messageId + ". Probably empty");
        }
        else
        {
            members = response.GetElementXmlMultiple("soap:Group");
            _saveMembers(members);
        }
    }

    /// <summary>
    /// Saves public-list entries as members with IsGroup true. Only entries for which
    /// _extractMemberId yields an id are saved; all others are skipped with a debug line.
    /// </summary>
    private void _saveMembers(List<String> members)
    {
        if (members != null)
        {
            LOG.Debug(String.Format("Found '{0}' members in group", members.Count));
            foreach (String xmlMember in members)
            {
                String memberId = _extractMemberId(xmlMember);
                if (String.IsNullOrEmpty(memberId))
                {
                    LOG.Debug("Group Member is an onexisting system entry");
                    continue;
                }
                LOG.Debug("Adding group member: " + memberId);
                InternalGroupMember member = new InternalGroupMember(this._configuration, this._userConfiguration.ImportName);
                member.UserId = this._userConfiguration.ImportName;
                member.GroupId = Group.Id;
                member.GroupName = Group.Name;
                member.IsGroup = true;
                member.MemberId = memberId;
                if (member.MemberId != null)
                {
                    member.Save();
                }
                else
                {
                    LOG.Warn("Skipping Group Member with empty id.");
                }
            }
        }
        else
        {
            LOG.Debug("Found no members in group");
        }
    }

    /// <summary>
    /// Saves private-list entries as members with IsGroup false. The member id comes from
    /// _locateMember, so an entry is saved only when an existing contact is found or a new one is
    /// created.
    /// </summary>
    private void _savePrivateMembers(List<String> members)
    {
        if (members != null)
        {
            LOG.Debug(String.Format("Found '{0}' private members in group", members.Count));
            foreach (String xmlMember in members)
            {
                String mailDescriptor = _getMailDescriptor(xmlMember);
                if (String.IsNullOrEmpty(mailDescriptor))
                {
                    LOG.Debug("Group Member has no mail descriptor");
                    continue;
                }
                LOG.Debug("Adding group member: " + mailDescriptor);
                InternalGroupMember member = new InternalGroupMember(this._configuration, this._userConfiguration.ImportName);
                member.UserId = this._userConfiguration.ImportName;
                member.GroupId = Group.Id;
                member.GroupName = Group.Name;
                member.IsGroup = false;
                // This returns null when no contact matches the address and
                // ScalixExportAllGroupMembers is off, which leads to the skip branch below.
                member.MemberId = _locateMember(mailDescriptor, xmlMember);
                if (member.MemberId != null)
                {
                    member.Save();
                }
                else
                {
                    LOG.Warn("Skipping Group Member with empty id.");
                }
            }
        }
        else
        {
            LOG.Debug("Found no members in group");
        }
    }

    private String _getExportUserName(String response)
    {
        return response.GetElementValue("soap:Name");
    }

    /// <summary>
    /// Builds an id only for entries whose soap:User value is "external" and that have a mail
    /// descriptor. The descriptor replaces the last path segment of ListingId. For example, "a/b/c"
    /// with "x" gives "a/b/x". When ListingId has no '/', LastIndexOf gives -1, the prefix becomes
    /// empty, and only the descriptor is returned.
    /// </summary>
    private String _extractMemberId(String xmlMember)
    {
        LOG.Debug("Extracting Member_ID");
        String userType = xmlMember.GetElementValue("soap:User");
        if (userType != null && userType.Equals("external"))
        {
            String externalName = _getMailDescriptor(xmlMember);
            if (!String.IsNullOrEmpty(externalName))
            {
                return ListingId.Substring(0, ListingId.LastIndexOf('/') + 1) + externalName;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the member's mail descriptor, or null when none is found, and never an empty string.
    /// A null or "local" type uses the soap:User element text. An "external" type reads the name
    /// attribute of the soap:User element.
    /// </summary>
    private String _getMailDescriptor(String xmlMember)
    {
        LOG.Debug("Getting Mail_Descriptor");
        String type = xmlMember.GetElementValue("soap:User");
        LOG.Debug("TYP:" + type);
        String externalName = null;
        // A type other than null, "local" or "external" leaves externalName null, so the method
        // returns null.
        if (type == null || type.Equals("local"))
        {
            externalName = xmlMember.GetElementValue("soap:User");
        }
        else if (type.Equals("external"))
        {
            String xml = xmlMember.GetElementXml("soap:User");
            if (String.IsNullOrEmpty(xml))
            {
                return null;
            }

            using (XmlReader reader = xml.GetReader())
            {
                // The single Read moves onto the first node of the fragment, so GetAttribute reads
                // the name attribute of the soap:User start tag.
                reader.Read();
                externalName = reader.GetAttribute("name");
            }
        }
        if (String.IsNullOrEmpty(externalName))
        {
            return null;
        }
        return externalName;
    }

    /// <summary>
    /// First looks up an existing contact by the lowercased, trimmed descriptor, and returns its id
    /// if one is found. If none is found and ScalixExportAllGroupMembers is on, it creates a
    /// contact, records an ItemResultExport for it and counts a contact export success. Otherwise
    /// it returns null.
    /// </summary>
    private String _locateMember(String mailDescriptor, String xmlMember)
    {
        LOG.Debug("Locating group member");
        String contactId;
        String existingId = new InternalContact(this._configuration, this._userConfiguration.ImportName)
            .LocateFromEmailAddress(this._userConfiguration.ImportName, mailDescriptor.ToLower(CultureInfo.InvariantCulture).Trim());
        if (existingId != null)
        {
            LOG.Debug("Found existing contact for group member: " + mailDescriptor);
            return existingId;
        }
        if (_configuration.ScalixExportAllGroupMembers)
        {
            LOG.Debug("Creating contact for group member: " + mailDescriptor + ". It is not in the address book");
            // The statistics object is fetched before creation, but ContactExportSuccess is only
            // incremented after the contact and its result record are saved.
            UserStatistics statistics = StatisticsManager.GetUserStatistics(_configuration, this._userConfiguration.ImportName);
            contactId = _createMemberContact(xmlMember);
            if (String.IsNullOrEmpty(contactId))
            {
                LOG.Warn("Could not create contact for group member.");
                return null;
            }
            ItemResultExport result = new ItemResultExport(_configuration, this._userConfiguration.ImportName);
            result.Id = contactId;
            result.UserId = this._userConfiguration.ImportName;
            // The result record is typed as Contact, so the created member contact is counted with
            // ordinary contacts.
            result.DetailedType = MessageType.Contact.ToString();
            result.Save(true);
            statistics.ContactExportSuccess++;
            return contactId;
        }
        return null;
    }

    /// <summary>
    /// Any exception while building or saving the contact is logged and turns into a null id, which
    /// the caller treats as "could not create".
    /// </summary>
    private String _createMemberContact(String xmlMember)
    {
        String contactId;
        try
        {
            String name = _getExportUserName(xmlMember);
            String mailAddress = _getMailDescriptor(xmlMember);
            LOG.Debug("Creating group member contact. Name: '{0}', Mail: '{1}'", name == null ? "<none>" : name, mailAddress == null ? "<none>" : mailAddress);
            InternalContact contact = new InternalContact(this._configuration, this._userConfiguration.ImportName);
            contact.UserId = this._userConfiguration.ImportName;
            contact.AddressBook = "IPF.Contact";
            // Each created contact gets a fresh GUID followed by "/" and the import name as its
            // id.
            contact.Id = Guid.NewGuid().ToString() + "/" + this._userConfiguration.ImportName;
            LOG.Debug("Created group member contact: " + contact.Id);
            contact.DisplayName = name;
            if (mailAddress != null)
            {
                // The "@True" suffix matches what _parseEmail(String, Boolean) writes for a
                // primary address, which is the lowercased address plus "@" plus
                // Boolean.ToString().
                contact.AddEmailAddress(mailAddress.ToLowerInvariant() + "@True", true);
            }
            contact.Save();
            contactId = contact.Id;
        }
        catch (Exception exception)
        {
            LOG.Warn(exception, "Failed to create group member contact.");
            contactId = null;
        }
        return contactId;
    }

    /// <summary>
    /// Copies the person fields from the response onto Contact, then the dates, the three addresses
    /// and finally the email addresses. Comments is always reset to an empty string.
    /// </summary>
    private void _parseUser(String response)
    {
        LOG.Debug("Parsing Contact: " + _messageId);
        Contact.AddressBook = "IPF.Contact";

        Contact.Comments = String.Empty;
        String elementValue = response.GetElementValue("soap:Department");
        Contact.Department = elementValue;
        Contact.DisplayName = response.GetElementValue("soap:Name");
        Contact.FaxNumber = response.GetElementValue("soap:FaxNumber");
        Contact.HomePhoneNumber = response.GetElementValue("soap:HomeNumber");
        Contact.ImAddresses.Add(response.GetElementValue("soap:ImapImHandle"));
        Contact.MobilePhoneNumber = response.GetElementValue("soap:MobileNumber");
        Contact.OfficePhoneNumber = response.GetElementValue("soap:Telephone");
        Contact.Organisation = response.GetElementValue("soap:Company");
        Contact.Title = response.GetElementValue("soap:Title");
        Contact.WorkWebSite = response.GetElementValue("soap:Uri");

        Contact.ForeName = response.GetElementValue("soap:FirstName");
        Contact.MiddleName = response.GetElementValue("soap:MiddleName");
        Contact.SurName = response.GetElementValue("soap:LastName");
        Contact.Prefix = response.GetElementValue("soap:Prefix");

        Contact.Manager = response.GetElementValue("soap:Manager");
        Contact.Profession = response.GetElementValue("soap:Occupation");
        Contact.Location = response.GetElementValue("soap:Office");
        Contact.Spouse = response.GetElementValue("soap:SpouseName");
        Contact.Assistant = response.GetElementValue("soap:Assistant");

        String birthday = response.GetElementValue("soap:DateOfBirth");
        DateTime dateTime;
        // DateTime.TryParse uses the current culture. An unparsable or missing value leaves both
        // birthday fields untouched. The text form uses en-US month names, so 7 March 1980 becomes
        // "07-Mar-1980".
        if (!String.IsNullOrEmpty(birthday) && DateTime.TryParse(birthday, out dateTime))
        {
            Contact.RawBirthday = dateTime;
            Contact.TextBirthDay = dateTime.ToString("dd-MMM-yyyy", new CultureInfo("en-US"));
        }

        String anniversary = response.GetElementValue("soap:Anniversary");
        DateTime dateTimeAnniversary;
        // The anniversary follows the same rule but has no text form.
        if (!String.IsNullOrEmpty(anniversary) && DateTime.TryParse(anniversary, out dateTimeAnniversary))
        {
            Contact.Anniversary = dateTimeAnniversary;
        }

        // Each helper sets the structured street, city, state, postcode and country fields and
        // returns the non-empty parts as one block of lines.
        Contact.HomeAddress = _parseHome(response);
        Contact.WorkAddress = _parseWork(response);
        Contact.OtherAddress = _parseOther(response);

        _parseEmail(response);
    }

    private void _parseEmail(String mailAddress, Boolean isPrimary)
    {
        if (!String.IsNullOrEmpty(mailAddress))
        {
            LOG.Debug("Found mail address: " + mailAddress + " at: " + _messageId);
            Contact.AddEmailAddress(mailAddress.ToLower(CultureInfo.InvariantCulture) + "@" + isPrimary.ToString(),
                                        isPrimary);
        }
    }

    /// <summary>
    /// Each non-empty element value is followed by a newline, so the result ends with a line break,
    /// or is an empty string when every part is missing.
    /// </summary>
    private String _parseAddress(string[] elementList, string response)
    {
        StringBuilder address = new StringBuilder();
        foreach (String element in elementList)
        {
            String elementValue = response.GetElementValue(element);
            if (!String.IsNullOrEmpty(elementValue))
            {
                address.AppendLine(elementValue);
            }
        }
        return address.ToString();
    }

    private String _parseHome(String response)
    {
        Contact.HomeAddressStreet = response.GetElementValue("soap:Address1");
        Contact.HomeAddressCity = response.GetElementValue("soap:City");
        Contact.HomeAddressState = response.GetElementValue("soap:State");
        Contact.HomeAddressPostCode = response.GetElementValue("soap:PostalCode");
        Contact.HomeAddressCountry = response.GetElementValue("soap:Country");

        return this._parseAddress(new String[] { "soap:Address1", "soap:City", "soap:State", "soap:PostalCode", "soap:Country" }, response);
    }

    private String _parseWork(String response)
    {
        Contact.WorkAddressStreet = response.GetElementValue("soap:Address2");
        Contact.WorkAddressCity = response.GetElementValue("soap:City2");
        Contact.WorkAddressState = response.GetElementValue("soap:State2");
        Contact.WorkAddressPostCode = response.GetElementValue("soap:PostalCode2");
        Contact.WorkAddressCountry = response.GetElementValue("soap:Country2");

        return this._parseAddress(new String[] { "soap:Address2", "soap:City2", "soap:State2", "soap:PostalCode2", "soap:Country2" }, response);
    }

    private String _parseOther(String response)
    {
        Contact.OtherAddressStreet = response.GetElementValue("soap:Address3");
        Contact.OtherAddressCity = response.GetElementValue("soap:City3");
        Contact.OtherAddressState = response.GetElementValue("soap:State3");
        Contact.OtherAddressPostCode = response.GetElementValue("soap:PostalCode3");
        Contact.OtherAddressCountry = response.GetElementValue("soap:Country3");

        return this._parseAddress(new String[] { "soap:Address3", "soap:City3", "soap:State3", "soap:PostalCode3", "soap:Country3" }, response);
    }

    private void _parseEmail(String response)
    {
        LOG.Debug("Extracting Email from: " + _messageId);

        // With no preferred address given, the work address is treated as preferred.
        String pref = response.GetElementValue("soap:PreferredAddress");
        if (String.IsNullOrEmpty(pref))
        {
            pref = "work";
        }

        //check work
        String email = response.GetElementValue("soap:Work-Email");
        if (!String.IsNullOrEmpty(email))
        {
            // Each address is added with the primary flag only when it matches the preference.
            // With preference "home" and both work and home present, work is added as non-primary
            // and home as primary.
            _parseEmail(email.ToLowerInvariant(), pref.Equals("work"));
        }
        //check home
        email = response.GetElementValue("soap:Home-Email");
        if (!String.IsNullOrEmpty(email))
        {
            _parseEmail(email.ToLowerInvariant(), pref.Equals("home"));
        }
        //check other
        email = response.GetElementValue("soap:Other-Email");
        if (!String.IsNullOrEmpty(email))
        {
            _parseEmail(email.ToLowerInvariant(), pref.Equals("other"));
        }

        // If Contact.EmailAddress is still empty after the three checks, the first available
        // address in work, home, other order is added again as primary. For example, preference
        // "other" with only a work address leads here.
        if (String.IsNullOrEmpty(Contact.EmailAddress))
        {
            // if eMail address still empty, get the first one we have;
            email = response.GetElementValue("soap:Work-Email");
            if (!String.IsNullOrEmpty(email))
            {
                _parseEmail(email.ToLowerInvariant(), true);
                return;
            }
            email = response.GetElementValue("soap:Home-Email");
            if (!String.IsNullOrEmpty(email))
            {
                _parseEmail(email.ToLowerInvariant(), true);
                return;
            }
            email = response.GetElementValue("soap:Other-Email");
            if (!String.IsNullOrEmpty(email))
            {
                _parseEmail(email.ToLowerInvariant(), true);
                return;
            }
        }
    }
}
