/*
 * Converts one Scalix address-book item into an InternalContact or InternalGroup and saves it.
 * ExportItem must run first. It parses the item header, uses ParentId to pick contact, group or
 * other, creates the matching object and keeps the message id. ExportContacts or ExportGroups then
 * fetch the item content, making up to six attempts. ExportContacts passes the content to
 * SaveContact, which maps the XML fields onto the contact. ExportGroups passes it to SaveGroup,
 * which saves one InternalGroupMember per member record it can resolve, and can create missing
 * members as new contacts when the configuration allows it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using mireza.Migration.Core;
using mireza.Migration.Scalix;
using mireza.Common;
using NLog;

/// <summary>
/// Every record written here is keyed to the user's ImportName, and every contact or group it fills
/// is placed in the address book named Global Address List.
/// </summary>
internal sealed class ScalixAddressBookExporter : ScalixMessageExporter
{
    /// <summary>
    /// Hides the inherited logger with the new modifier, so messages from this class go to the
    /// logger named here.
    /// </summary>
    new private static Logger _logger = LogManager.GetLogger("ScalixGroupItemExporter");
    /// <summary>
    /// The user's ImportName becomes the user id for all records this exporter saves; the document
    /// XML is stored before any parsing takes place.
    /// </summary>
    public ScalixAddressBookExporter(Configuration config, string documentXml, UserConfiguration user, WebRequestHelper wr)
        : base(config, wr)
    {
        DocumentXml = documentXml;
        _user = user;
        _userId = user.ImportName;
    }
    /// <summary>
    /// Sets Contact or Group and _messageId, which the export methods below depend on, so it has to
    /// be called before ExportContacts or ExportGroups.
    /// </summary>
    public void ExportItem()
    {
        ParseItemHeader();

        // The comparison is ordinal and case-sensitive, so only the exact strings contact and
        // group select those types.
        if (ParentId.Equals("contact"))
        {
            MessageType = MessageType.Contact;
            Contact = new InternalContact(_configuration, _userId);
            Contact.Id = MessageId;
            Contact.UserId = _userId;

            _messageId = MessageId;
        }
        else if (ParentId.Equals("group"))
        {
            MessageType = MessageType.Group;
            Group = new InternalGroup(_configuration, _userId);
            Group.Id = MessageId;
            Group.UserId = _userId;

            _messageId = MessageId;
        }
        else
        {
            // Neither Contact nor Group is created and _messageId is not assigned for this type.
            MessageType = MessageType.Other;
        }
        // Runs for every type, Other included, with the same fixed address-book name used
        // throughout this class.
        SaveAddressBook(_configuration, _userId, "Global Address List");
    }
    public bool ExportGroups()
    {
        return ExportGroups(0);
    }
    /// <summary>
    /// Trace of the retry counter: the first call passes 0, and each failed fetch calls again with
    /// one more. At retryCount 5 the check 5 &gt; 4 holds and the exception is rethrown, so there
    /// are six fetch attempts in all.
    /// </summary>
    public bool ExportGroups(int retryCount)
    {
        _logger.Debug("Begin SaveGroupExport messageId = {0}", _messageId);

        string export = null;
        try
        {
            export = FetchContent("content");
        }
        catch (Exception ex)
        {
            if (retryCount > 4)
            {
                _logger.Warn("Cannot obtain GroupExport for messageId = {0} : Message: {1}", _messageId, ex.Message);
                throw;
            }

            // Try again.
            _logger.Warn("Cannot obtain GroupExport for messageId = {0} : Message: {1}", _messageId, ex.Message);
            // The retry is a recursive call with no delay between attempts; each failure is logged
            // before the next one.
            return ExportGroups(retryCount + 1);
        }
        // A fetch that succeeds but returns null or an empty string is not retried; it fails at
        // once.
        if (String.IsNullOrEmpty(export))
        {
            throw new ScalixExporterException("Cannot obtain GroupExport: messageId = " + _messageId);
        }
        // Errors from SaveGroup, such as a group with no name, are logged and then rethrown
        // unchanged.
        try
        {
            SaveGroup(export);
        }
        catch (Exception ex)
        {
            _logger.Warn("Cannot clean GroupExport for messageId = {0} : Message: {1}", _messageId, ex.Message);
            throw;
        }
        return true;
    }
    public bool ExportContacts()
    {
        return ExportContacts(0);
    }
    /// <summary>
    /// Same retry and error pattern as ExportGroups(int): up to six fetch attempts, an immediate
    /// failure on empty content, and the content then handed to SaveContact.
    /// </summary>
    public bool ExportContacts(int retryCount)
    {
        _logger.Debug("Begin SaveContactExport messageId = {0}", _messageId);

        string export = null;
        try
        {
            export = FetchContent("content");
        }
        catch (Exception ex)
        {
            if (retryCount > 4)
            {
                _logger.Warn("Cannot obtain ContactExport for messageid = {0} : Message: {1}", _messageId, ex.Message);
                throw;
            }

            // Try again.
            _logger.Warn("Cannot obtain ContactExport for messageid = {0} : Message: {1}", _messageId, ex.Message);
            return ExportContacts(retryCount + 1);
        }

        if (String.IsNullOrEmpty(export))
        {
            throw new ScalixExporterException("Cannot obtain ContactExport : messageId = " + _messageId);
        }

        try
        {
            SaveContact(export);
        }
        catch (Exception ex)
        {
            _logger.Warn("Cannot clean ContactExport for MessageId = {0} : Message: {1}", _messageId, ex.Message);
            throw;
        }
        return true;
    }

    /// <summary>
    /// Reads the group name first, because every member record saved below copies Group.Id and
    /// Group.Name. It then handles the explicit LDAP members and the explicit address members, each
    /// only when its section is present.
    /// </summary>
    private void SaveGroup(string export)
    {
        Group.Name = StringUtil.GetElementValue(export, "name");
        Group.AddressBook = "Global Address List";
        // A group without a name stops the export before any members are saved.
        if (String.IsNullOrEmpty(Group.Name))
        {
            throw new ScalixExporterException("Cleansing failed : no name found");
        }
        _logger.Debug("Group Name : {0}", Group.Name);

        List<String> groupRecipients;
        // Only the presence of the ldapMembersExpl element is checked here; when it exists, every
        // ldapMemberExpl record is collected and resolved by email address.
        if (String.IsNullOrEmpty(StringUtil.GetElementXml(export, "ldapMembersExpl")))
        {
            _logger.Warn("No explicit LDAP members for messageId = {0}", _messageId);
        }
        else
        {
            groupRecipients = StringUtil.GetElementXmlMultiple(export, "ldapMemberExpl");
            ProcessLdapGroupMembers(groupRecipients);
        }

        // When addressesExpl exists, each addressesExpl record is resolved through its LDAP type
        // and dn rather than through an email lookup.
        if (String.IsNullOrEmpty(StringUtil.GetElementXml(export, "addressesExpl")))
        {
            _logger.Warn("No explicit addressMembers for messageId = {0}", _messageId);
        }
        else
        {
            List<String> memberRecords = StringUtil.GetElementXmlMultiple(export, "addressesExpl");
            ProcessAddressMembers(memberRecords);
        }
    }
    
    /// <summary>
    /// Builds the member id straight from each record with GetRecipientLdapId, without any contact
    /// lookup. Records that are not of type ldap or that lack a dn are skipped. These members are
    /// saved with IsGroup set to true.
    /// </summary>
    private void ProcessAddressMembers(List<String> memberRecords)
    {
        if (memberRecords != null)
        {
            _logger.Debug("LdapMembers: count = {0}", memberRecords.Count);
            foreach (String memberRecord in memberRecords)
            {
                // Null here means the record type was not ldap or the dn was empty.
                String id = GetRecipientLdapId(memberRecord);
                if (String.IsNullOrEmpty(id))
                {
                    _logger.Debug("no ldapRecordId found ");
                    continue;
                }
                _logger.Debug("Adding Member: {0}", id);
                InternalGroupMember groupRecipient = new InternalGroupMember(_configuration, _user.ImportName);
                groupRecipient.UserId = _user.ImportName;
                groupRecipient.GroupId = Group.Id;
                groupRecipient.GroupName = Group.Name;
                groupRecipient.IsGroup = true;

                groupRecipient.MemberId = id;

                if (groupRecipient.MemberId != null)
                {
                    groupRecipient.Save();
                }
                else
                {
                    _logger.Warn("No matching user");
                }
            }
        }
        else
        {
            _logger.Debug("No LDAP Members");
        }
    }
    /// <summary>
    /// Identifies each record by its email address and resolves that address to a contact id
    /// through GetRecipientMemberId, which may create the contact. Records with no address, or with
    /// no contact found or created, are logged and skipped. These members are saved with IsGroup
    /// set to false.
    /// </summary>
    private void ProcessLdapGroupMembers(List<String> recipientRecords)
    {
        if (recipientRecords != null)
        {
            _logger.Debug("LdapMembers: count = {0}", recipientRecords.Count);
            foreach (String recipientRecord in recipientRecords)
            {
                String ldapId = GetRecipientEmailAddress(recipientRecord);
                if (String.IsNullOrEmpty(ldapId))
                {
                    _logger.Debug("no ldapRecordId found ");
                    continue;
                }
                _logger.Debug("Adding Member: {0}", ldapId);
                InternalGroupMember groupRecipient = new InternalGroupMember(_configuration, _user.ImportName);
                groupRecipient.UserId = _user.ImportName;
                groupRecipient.GroupId = Group.Id;
                groupRecipient.GroupName = Group.Name;
                groupRecipient.IsGroup = false;

                // Resolution may create a new contact and record an export result as a side
                // effect, depending on ScalixExportAllGroupMembers.
                groupRecipient.MemberId = GetRecipientMemberId(ldapId, recipientRecord);
                if (groupRecipient.MemberId != null)
                {
                    groupRecipient.Save();
                }
                else
                {
                    _logger.Warn("No matching user");
                }
            }
        }
        else
        {
            _logger.Debug("No LDAP Members");
        }
    }
    private String GetLdapRecord(String recipientRecord)
    {
        return StringUtil.GetElementValue(recipientRecord, "ldapRecord");
    }

    /// <summary>
    /// Returns null unless the record type is exactly ldap and the record has a non-empty dn.
    /// </summary>
    private String GetRecipientLdapId(String recipientRecord)
    {
        _logger.Debug("GetRecipientLdapId");
        String type = StringUtil.GetElementValue(recipientRecord, "type");
        if ((type != null) && (type.Equals("ldap")))
        {
            String dn = StringUtil.GetElementValue(recipientRecord, "dn");
            if (!String.IsNullOrEmpty(dn))
            {
                // Keeps MessageId up to and including its last slash and appends the dn; for
                // example, x/y/42 with dn cn=a gives x/y/cn=a. When there is no slash, LastIndexOf
                // returns -1, the +1 makes the cut 0, and the result is the dn alone.
                return MessageId.Substring(0, MessageId.LastIndexOf('/') + 1) + dn;
            }
        }
        return null;
    }
    /// <summary>
    /// The record type decides where the address comes from. A missing type or noldap uses the
    /// emailAddress element's text, and entry uses that element's address attribute. Any other
    /// type, such as ldap, yields null, as does an empty result.
    /// </summary>
    private String GetRecipientEmailAddress(String recipientRecord)
    {
        _logger.Debug("GetRecipientMemberId");
        String type = StringUtil.GetElementValue(recipientRecord, "type");
        _logger.Debug("type = {0}", type);
        String email = null;
        // A record without a type element is treated the same as a noldap record.
        if ((type == null) || (type.Equals("noldap")))
        {
            email = StringUtil.GetElementValue(recipientRecord, "emailAddress");
        }
        else if (type.Equals("entry"))
        {
            String recipientXml = StringUtil.GetElementXml(recipientRecord, "emailAddress");
            if (String.IsNullOrEmpty(recipientXml))
            {
                return null;
            }
            // Reads the first node of the emailAddress fragment and takes its address attribute;
            // if the attribute is missing, the result is null.
            using (XmlReader reader = StringUtil.GetReader(recipientXml))
            {
                reader.Read();
                email = reader.GetAttribute("address");
            }
        }
        if (String.IsNullOrEmpty(email))
        {
            return null;
        }
        return email;
    }
    /// <summary>
    /// Looks up an existing contact by the address, lowercased with the invariant culture and
    /// trimmed, so " X@Y " is searched as "x@y". If no contact is found and
    /// ScalixExportAllGroupMembers is set, it creates a contact from the record and logs it as a
    /// successful contact export. Otherwise it returns null.
    /// </summary>
    private String GetRecipientMemberId(String emailAddress, String recipientRecord)
    {
        _logger.Debug("Locate recipient member id");
        String recipientId = new InternalContact(_configuration, _user.ImportName).LocateFromEmailAddress(_user.ImportName
            , emailAddress.ToLower(CultureInfo.InvariantCulture).Trim());
        if (recipientId != null)
        {
            _logger.Debug("Found recipientId for email: {0}", emailAddress);
            return recipientId;
        }
        if (_configuration.ScalixExportAllGroupMembers)
        {
            _logger.Debug("Created recipientId for email: {0}", emailAddress);
            // Statistics are fetched before the creation attempt, but the success counter only
            // moves when creation returns an id.
            UserStatistics stats = StatisticsManager.GetUserStatistics(_configuration, _user.ImportName);
            String id = CreateRecipient(recipientRecord);
            if (String.IsNullOrEmpty(id))
            {
                _logger.Warn("Invalid recipientId creation");
                return null;
            }
            // Records the new contact as an exported Contact item, so it is reported alongside the
            // contacts exported directly.
            ItemResultExport result = new ItemResultExport(_configuration, _user.ImportName);
            result.Id = id;
            result.UserId = _user.ImportName;
            result.DetailedType = MessageType.Contact.ToString();
            result.Save(true, true);
            stats.ContactExportSuccess++;
            return id;
        }
        return null;
    }
    /// <summary>
    /// Builds a contact from the record: the display name comes from the ldapRecord element and the
    /// email address from GetRecipientEmailAddress. It returns the new contact's id, or null on any
    /// failure.
    /// </summary>
    private String CreateRecipient(String recipientRecord)
    {
        try
        {
            String displayName = GetLdapRecord(recipientRecord);
            String emailAddress = GetRecipientEmailAddress(recipientRecord);
            _logger.Debug("CreateRecipient : displayName = {0}   email = {1}"
                , displayName == null ? "null" : displayName
                , emailAddress == null ? "null" : emailAddress);

            InternalContact user = new InternalContact(_configuration, _user.ImportName);
            user.UserId = _user.ImportName;
            user.AddressBook = "Global Address List";
            // Ids have the form <new GUID>/<ImportName>, so each created recipient is unique even
            // when records repeat the same address.
            user.Id = Guid.NewGuid().ToString() + "/" + _user.ImportName;
            _logger.Debug("New user id = {0}",user.Id);
            user.DisplayName = displayName;

            if (emailAddress != null)
            {
                // The address is lowercased and followed by "@" and an empty string, so X@Y is
                // passed as x@y@ with the primary flag true.
                user.AddEmailAddress(emailAddress.ToLowerInvariant() + "@" + String.Empty, true);
            }
            user.Save();
            return user.Id;
        }
        catch (Exception ex)
        {
            // Any exception, including one from Save, is logged and becomes null, which
            // GetRecipientMemberId reports as an invalid creation.
            _logger.Warn(ex, "Create contact failed");
            return null;
        }
    }

    /// <summary>
    /// Fills the Contact object created by ExportItem from the fetched XML by element name.
    /// Comments is set to empty, and any element that is missing leaves whatever GetElementValue
    /// returns for it.
    /// </summary>
    private void SaveContact(string export)
    {
        _logger.Debug("Extracting Contact Details. : messageId = {0}", _messageId);

        Contact.AddressBook = "Global Address List";
        Contact.Comments = String.Empty;
        Contact.Department = StringUtil.GetElementValue(export, "department");
        Contact.DisplayName = StringUtil.GetElementValue(export, "name");
        Contact.FaxNumber = StringUtil.GetElementValue(export, "faxPhone");
        Contact.HomePhoneNumber = StringUtil.GetElementValue(export, "homePhone");
        Contact.ImAddresses.Add(StringUtil.GetElementValue(export, "imHandle"));
        Contact.MobilePhoneNumber = StringUtil.GetElementValue(export, "mobilePhone");
        Contact.OfficePhoneNumber = StringUtil.GetElementValue(export, "officePhone");
        Contact.Organisation = StringUtil.GetElementValue(export, "businessCompany");
        Contact.Title = StringUtil.GetElementValue(export, "title");
        Contact.WorkWebSite = StringUtil.GetElementValue(export, "businessWebPage");
        Contact.ForeName = StringUtil.GetElementValue(export, "firstName");
        Contact.MiddleName = StringUtil.GetElementValue(export, "middleName");
        Contact.SurName = StringUtil.GetElementValue(export, "lastName");
        Contact.Prefix = StringUtil.GetElementValue(export, "displayNamePrefix");
        Contact.Manager = StringUtil.GetElementValue(export, "managersName");
        Contact.Profession = StringUtil.GetElementValue(export, "profession");
        Contact.Location = StringUtil.GetElementValue(export, "officeLocation");
        Contact.Spouse = StringUtil.GetElementValue(export, "spouseName");
        Contact.Assistant = StringUtil.GetElementValue(export, "assistantName");
        // The date text is parsed with the current culture; empty or unparseable values leave both
        // birthday fields untouched.
        String element = StringUtil.GetElementValue(export, "birthday");
        DateTime date;
        if ((!String.IsNullOrEmpty(element)) && (DateTime.TryParse(element, out date)))
        {
            Contact.RawBirthday = date;
            // Uses a fixed British format, so 5 March 1980 becomes "05 Mar 1980" whatever the
            // machine culture is.
            Contact.TextBirthDay = date.ToString("dd MMM yyyy", new CultureInfo("en-GB"));
        }
        String annivEl = StringUtil.GetElementValue(export, "anniversary");
        DateTime aniv;
        // Parsed with the same current-culture rules as the birthday; a failed parse leaves
        // Anniversary unset.
        if (!String.IsNullOrEmpty(annivEl) && DateTime.TryParse(annivEl, out aniv))
        {
            Contact.Anniversary = aniv;
        }
        // Each helper sets the individual address fields and returns the non-empty parts joined
        // into a single block of text.
        Contact.HomeAddress = ProcessHomeAddress(export);
        Contact.WorkAddress = ProcessWorkAddress(export);
        Contact.OtherAddress = ProcessOtherAddress(export);
        // Runs last, so its fallback check sees every address added from email0 to email2.
        ProcessEmailAddressses(export);
    }
    /// <summary>
    /// Empty addresses are ignored. The value passed on is the lowercased address, then "@", then
    /// the flag as text; for example, "A@B" with isPrimary true becomes "a@b@True".
    /// </summary>
    private void AddEmailAddress(string emailAddress, bool isPrimary)
    {
        if (!String.IsNullOrEmpty(emailAddress))
        {
            _logger.Debug("Adding Email address: {0}", emailAddress, _messageId);
            Contact.AddEmailAddress(emailAddress.ToLower(CultureInfo.InvariantCulture) + "@" + isPrimary.ToString()
                 , isPrimary);
        }
    }        
    /// <summary>
    /// Looks up each element name in array order and appends only the non-empty values through
    /// AppendWindowsEndOfLine, so a missing part adds no entry. It returns an empty string when
    /// every part is missing.
    /// </summary>
    private string ProcessElements(string[] addressElements, string element)
    {
        System.Text.StringBuilder addressBuilder = new System.Text.StringBuilder();
        foreach (String elementName in addressElements)
        {
            string temp = StringUtil.GetElementValue(element, elementName);
            if (!String.IsNullOrEmpty(temp))
            {
                addressBuilder.AppendWindowsEndOfLine(temp);
            }
        }
        return addressBuilder.ToString();
    }
    /// <summary>
    /// Fills the five home-address fields and returns them combined in street, city, state,
    /// postcode and country order.
    /// </summary>
    private string ProcessHomeAddress(String element)
    {
        Contact.HomeAddressStreet = StringUtil.GetElementValue(element, "homeStreet");
        Contact.HomeAddressCity = StringUtil.GetElementValue(element, "homeCity");
        Contact.HomeAddressState = StringUtil.GetElementValue(element, "homeState");
        Contact.HomeAddressPostCode =StringUtil.GetElementValue(element, "homePostalCode");
        Contact.HomeAddressCountry = StringUtil.GetElementValue(element, "homeCountry");
        string[] homeAddressElements = { "homeStreet", "homeCity", "homeState", "homePostalCode", "homeCountry" };
        return ProcessElements(homeAddressElements, element);
    }
    /// <summary>
    /// Same approach as ProcessHomeAddress, using the business elements.
    /// </summary>
    private string ProcessWorkAddress(string element)
    {
        Contact.WorkAddressStreet = StringUtil.GetElementValue(element, "businessStreet");
        Contact.WorkAddressCity = StringUtil.GetElementValue(element, "businessCity");
        Contact.WorkAddressState = StringUtil.GetElementValue(element, "businessState");
        Contact.WorkAddressPostCode = StringUtil.GetElementValue(element, "businessPostalCode");
        Contact.WorkAddressCountry = StringUtil.GetElementValue(element, "businessCountry");
        string[] workAddressElements = {"businessStreet", "businessCity", "businessState", "businessPostalCode"
            , "businessCountry"};
        return ProcessElements(workAddressElements, element);
    }
    /// <summary>
    /// Same approach as ProcessHomeAddress, using the other elements.
    /// </summary>
    private string ProcessOtherAddress(String element)
    {
        Contact.OtherAddressStreet = StringUtil.GetElementValue(element, "otherStreet");
        Contact.OtherAddressCity = StringUtil.GetElementValue(element, "otherCity");
        Contact.OtherAddressState = StringUtil.GetElementValue(element, "otherState");
        Contact.OtherAddressPostCode = StringUtil.GetElementValue(element, "otherPostalCode");
        Contact.OtherAddressCountry = StringUtil.GetElementValue(element, "otherCountry");
        string[] otherAddressElements = {"otherStreet", "otherCity", "otherState", "otherPostalCode", "otherCountry"};
        return ProcessElements(otherAddressElements, element);
    }
    /// <summary>
    /// Adds email0, email1 and email2 in that order and marks as primary the one whose index
    /// matches primaryEmail. For example, if primaryEmail is "1", only email1 is added with the
    /// flag true.
    /// </summary>
    private void ProcessEmailAddressses(string element)
    {
        _logger.Debug("Process Email Addresses", _messageId);
        string primaryEmail = StringUtil.GetElementValue(element, "primaryEmail");
        // When primaryEmail is missing, email0 is treated as the primary address.
        if (String.IsNullOrEmpty(primaryEmail))
        {
            primaryEmail = "0";
        }
        string address = StringUtil.GetElementValue(element, "email0");
        if (!String.IsNullOrEmpty(address))
        {
            AddEmailAddress(address.ToLowerInvariant(), primaryEmail.Equals("0"));
        }
        address = StringUtil.GetElementValue(element, "email1");
        if (!String.IsNullOrEmpty(address))
        {
            AddEmailAddress(address.ToLowerInvariant(), primaryEmail.Equals("1"));
        }
        address = StringUtil.GetElementValue(element, "email2");
        if (!String.IsNullOrEmpty(address))
        {
            AddEmailAddress(address.ToLowerInvariant(), primaryEmail.Equals("2"));
        }
        // Fallback for when the contact still reports no EmailAddress, for example when
        // primaryEmail names an index with no address. In that case, the first non-empty of
        // email0, email1 and email2 is added again, this time as primary, and the method stops
        // there.
        if (String.IsNullOrEmpty(Contact.EmailAddress))
        {
            string emailAddress = StringUtil.GetElementValue(element, "email0");
            if (!String.IsNullOrEmpty(emailAddress))
            {
                AddEmailAddress(emailAddress.ToLowerInvariant(), true);
                return;
            }
            emailAddress = StringUtil.GetElementValue(element, "email1");
            if (!String.IsNullOrEmpty(emailAddress))
            {
                AddEmailAddress(emailAddress.ToLowerInvariant(), true);
                return;
            }
            emailAddress = StringUtil.GetElementValue(element, "email2");
            if (!String.IsNullOrEmpty(emailAddress))
            {
                AddEmailAddress(emailAddress.ToLowerInvariant(), true);
                return;
            }
        }
    }
}
