/*
 * Turns a Zimbra contact or contact-group response into internal contact and group records. The
 * constructor fixes the message type and address-book name, and Initialize must run before
 * CanMigrate, because it creates the Contact or Group object and stores the service used for
 * directory lookups. CanMigrate parses the item's XML and either fills the Contact from its fields
 * or resolves each group member to a contact id. It resolves a member through the shared items
 * index, an existing contact found by email address, a directory query that imports the match
 * through a nested exporter, or a placeholder contact made from the bare address. Each resolved
 * member is written as an InternalGroupMember that points at this group's message id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;

// ReSharper disable InconsistentNaming

sealed class ZimbraContactExporter : ExporterItemBase, IMessageMigrator
{
    /// <summary>
    /// Static logger with a fixed name, so its output is grouped under that name and not under this
    /// type's name.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("MigrationModule.Zimbra.Decoder");
    /// <summary>
    /// Ids of contacts the migration already knows about. A member is linked directly only when its
    /// id is in this set, and the same set is handed to nested exporters.
    /// </summary>
    private readonly HybridSet<string> _itemsIndex;
    /// <summary>
    /// Set by Initialize and used by ImportInternalMember for directory queries. It stays null
    /// until Initialize runs.
    /// </summary>
    private ZimbraService _service;

    public ZimbraContactExporter(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder folder,
        ZimbraRestClient restClient, HybridSet<string> itemsIndex) :
        base(configuration, item, user, folder, restClient)
    {
        _itemsIndex = itemsIndex;
        MessageType = item.MessageType;
        // Task folders always get the address book name "Tasks", and any other folder uses its own
        // name. This value is reused for the contact, the group and any placeholder contacts.
        _folderName = folder.FolderType.Equals(BasicFolderType.TaskFolder) ? "Tasks" : folder.Name;
    }

    public void Initialize(ZimbraService service, string messageId)
    {
        _service = service;
        // Only the contact and group types create an object here. For any other type, Contact and
        // Group stay unset and CanMigrate returns false.
        switch (MessageType)
        {
            case MessageType.ContactMessage:
                Contact = new InternalContact(_configuration, _userId)
                {
                    Id = messageId,
                    UserId = _userId,
                    AddressBook = _folderName
                };
                break;
            case MessageType.GroupMessage:
                Group = new InternalGroup(_configuration, _userId)
                {
                    Id = messageId,
                    UserId = _userId,
                    AddressBook = _folderName
                };
                break;
        }
        // Kept as the GroupId of every membership that SaveGroupMembership writes.
        _messageId = messageId;
    }

    public bool CanMigrate(UserStatistics stats)
    {
        _logger.Debug("Importing : " + _messageId);
        // The content is read outside the try block, so a failure here is not logged by the catch
        // below.
        var zimbraMessage = ContentToString(MailItem.GET_CONTACTS_RESPONSE);

        try
        {
            switch (MessageType)
            {
                case MessageType.ContactMessage:
                    return ImportInternalContactMessage(zimbraMessage, false);

                case MessageType.GroupMessage:
                    return ImportInternalGroupMessage(zimbraMessage);
            }

            return false;
        }
        catch (Exception e)
        {
            // Logs the error and rethrows, so the caller still decides how a failed item is
            // handled.
            _logger.Warn("Error importing Zimbra message 1: " + _messageId + " with error: " + e.Message);
            throw;
        }
    }

    private bool ImportInternalContactMessage(string zimbraMessage, bool isGAL)
    {
        // Takes the first element whose name matches the configured contact element. A response
        // without it is rejected with an exception, not treated as an empty contact.
        var element =
            XDocument.Parse(zimbraMessage).Descendants(_configuration.ZimbraServerPathContactModel).
                FirstOrDefault();
        if (element == null)
        {
            throw new ZimbraExporterException("Invalid ContactResponse element for getContactsResponse");
        }
        // isGAL is false for ordinary contacts and true only when called from
        // ImportMatchingMemberFromResponse.
        UpdateInternalContact(element, isGAL);

        return true;
    }

    private void UpdateInternalContact(XElement xcontactResponse, bool isGAL)
    {
        // Directory entries take their display name from the fileAs field, while ordinary contacts
        // take it from an attribute on the element.
        if (isGAL)
        {
            Contact.DisplayName = GetElementInnerContent(xcontactResponse, ZimbraFields.Fileas);
        }
        else
        {
            Contact.DisplayName = xcontactResponse.GetStringAttribute(ZimbraFields.LocalPart);
        }
        Contact.ForeName = GetElementInnerContent(xcontactResponse, ZimbraFields.Firstname);
        Contact.SurName = GetElementInnerContent(xcontactResponse, ZimbraFields.Lastname);
        Contact.MiddleName = GetElementInnerContent(xcontactResponse, ZimbraFields.Middlename);
        Contact.Postfix = GetElementInnerContent(xcontactResponse, ZimbraFields.Namesuffix);
        Contact.Prefix = GetElementInnerContent(xcontactResponse, ZimbraFields.Nameprefix);
        Contact.Nickname = GetElementInnerContent(xcontactResponse, ZimbraFields.Nickname);
        Contact.MaidenName = GetElementInnerContent(xcontactResponse, ZimbraFields.Maidenname);
        Contact.Organisation = GetElementInnerContent(xcontactResponse, ZimbraFields.Company);
        Contact.Title = GetElementInnerContent(xcontactResponse, ZimbraFields.Title);
        Contact.Department = GetElementInnerContent(xcontactResponse, ZimbraFields.Department);
        // Comments are built from the job description and notes before the dates and addresses are
        // filled.
        UpdateInternalContactBody(xcontactResponse);
        // A missing or unparseable date comes back as DateTimeUtility.EpochTime, and that value
        // stands for "no date".
        Contact.Anniversary = GetDateTimeField(xcontactResponse, ZimbraFields.Weddinganniversary);
        Contact.RawBirthday = GetDateTimeField(xcontactResponse, ZimbraFields.Birthday);
        // The text form is set only when a real date was parsed. For example, a parsed 1980-05-17
        // gives "1980-05-17" in fixed en-US formatting.
        if (!Contact.RawBirthday.Equals(DateTimeUtility.EpochTime))
        {
            Contact.TextBirthDay = Contact.RawBirthday.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
        }
        // Prefix matching collects every field whose name starts with the Email name, in document
        // order. Only the first address collected is flagged as primary.
        var allEmailAddresses = GetElementsInnerContent(xcontactResponse, ZimbraFields.Email);
        var firstAddress = true;
        foreach (var emailAddress in allEmailAddresses)
        {
            Contact.AddEmailAddress(string.Format(Constants.AutodiscoverSmtpFormat, emailAddress.ToLowerInvariant(),
                firstAddress), firstAddress);
            firstAddress = false;
        }
        var allIms = GetElementsInnerContent(xcontactResponse, ZimbraFields.ImappPrefix);
        foreach (var im in allIms)
        {
            // A value containing ":sip" is split around that marker. For "abc:sipxyz" the
            // separator index is 3, so "xyz" (after the 4-character marker) and "abc" are passed
            // to the format string.
            var separator = im.IndexOf(@":sip");
            if (separator == -1)
            {
                // A value without the marker is stored exactly as received.
                Contact.ImAddresses.Add(im);
                continue;
            }
            Contact.ImAddresses.Add(string.Format(Constants.AutodiscoverSmtpFormat, im.Substring(separator+4), im.Substring(0,separator)));
        }
        Contact.OfficePhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Workphone);
        Contact.HomePhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Homephone);
        Contact.MobilePhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Mobilephone);
        Contact.HomeFaxNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Homefax);
        Contact.FaxNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Otherfax);
        Contact.CompanyPhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Companyphone);
        Contact.OtherPhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Otherphone);
        Contact.CarPhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Callbackphone);
        Contact.AssistantPhoneNumber = GetElementInnerContent(xcontactResponse, ZimbraFields.Assistantphone);

        //Home address
        Contact.HomeAddressStreet = GetElementInnerContent(xcontactResponse, ZimbraFields.Homestreet);
        Contact.HomeAddressCity = GetElementInnerContent(xcontactResponse, ZimbraFields.Homecity);
        Contact.HomeAddressState = GetElementInnerContent(xcontactResponse, ZimbraFields.Homestate);
        Contact.HomeAddressCountry = GetElementInnerContent(xcontactResponse, ZimbraFields.Homecountry);
        Contact.HomeAddressPostCode = GetElementInnerContent(xcontactResponse, ZimbraFields.Homepostalcode);
        // The combined address is joined in the order street, city, state, postcode, country. The
        // other two address blocks below use the same order.
        Contact.HomeAddress = StringUtil.ConcatLines(Contact.HomeAddressStreet, Contact.HomeAddressCity,
            Contact.HomeAddressState, Contact.HomeAddressPostCode, Contact.HomeAddressCountry);

        //Work address
        Contact.WorkAddressStreet = GetElementInnerContent(xcontactResponse, ZimbraFields.Workstreet);
        Contact.WorkAddressCity = GetElementInnerContent(xcontactResponse, ZimbraFields.Workcity);
        Contact.WorkAddressState = GetElementInnerContent(xcontactResponse, ZimbraFields.Workstate);
        Contact.WorkAddressCountry = GetElementInnerContent(xcontactResponse, ZimbraFields.Workcountry);
        Contact.WorkAddressPostCode = GetElementInnerContent(xcontactResponse, ZimbraFields.Workpostalcode);
        Contact.WorkAddress = StringUtil.ConcatLines(Contact.WorkAddressStreet, Contact.WorkAddressCity,
            Contact.WorkAddressState, Contact.WorkAddressPostCode, Contact.WorkAddressCountry);

        //Other address
        Contact.OtherAddressStreet = GetElementInnerContent(xcontactResponse, ZimbraFields.Otherstreet);
        Contact.OtherAddressCity = GetElementInnerContent(xcontactResponse, ZimbraFields.Othercity);
        Contact.OtherAddressState = GetElementInnerContent(xcontactResponse, ZimbraFields.Otherstate);
        Contact.OtherAddressCountry = GetElementInnerContent(xcontactResponse, ZimbraFields.Othercountry);
        Contact.OtherAddressPostCode = GetElementInnerContent(xcontactResponse, ZimbraFields.Otherpostalcode);
        Contact.OtherAddress = StringUtil.ConcatLines(Contact.OtherAddressStreet, Contact.OtherAddressCity,
            Contact.OtherAddressState, Contact.OtherAddressPostCode, Contact.OtherAddressCountry);

        //Urls
        Contact.PersonalWebSite = GetElementInnerContent(xcontactResponse, ZimbraFields.Homeurl);
        Contact.WorkWebSite = GetElementInnerContent(xcontactResponse, ZimbraFields.Workurl);
    }

    private void UpdateInternalContactBody(XElement xcontactResponse)
    {
        var jobDescription = GetElementInnerContent(xcontactResponse, ZimbraFields.Jobdescription);
        // Every notes field found by prefix match is joined into one block.
        var notes = StringUtil.ConcatLines(GetElementsInnerContent(xcontactResponse, ZimbraFields.Notes).ToArray());
        var bodyBuilder = new StringBuilder();
        if (!string.IsNullOrEmpty(jobDescription))
        {
            bodyBuilder.AppendLine(jobDescription);
        }
        if (!string.IsNullOrEmpty(notes))
        {
            bodyBuilder.AppendLine(notes);
        }
        // Each non-empty part is followed by a line break. When both parts are empty, the comments
        // end up as an empty string.
        Contact.Comments = bodyBuilder.ToString();
    }

    private bool ImportInternalGroupMessage(string zimbraMessage)
    {
        var element =
           XDocument.Parse(zimbraMessage).Descendants(_configuration.ZimbraServerPathContactModel).
               FirstOrDefault();
        if (element == null)
        {
            throw new ZimbraExporterException("Invalid ContactResponse element (DlResponse) for getContactsResponse");
        }
        // The group name comes from an attribute and must be set before any membership is saved,
        // because SaveGroupMembership copies it.
        Group.Name = element.GetStringAttribute(ZimbraFields.LocalPart);

        // This is the newer layout, with one member element per entry that carries an id and a
        // type.
        var groupMembers = GetGroupMemberValues(element);
        if (groupMembers.Count > 0)
        {
            foreach (var pair in groupMembers)
            {
                try
                {
                    // Entries with an empty id or type are skipped without logging.
                    if (!string.IsNullOrEmpty(pair.Name)
                        && !string.IsNullOrEmpty(pair.Value))
                    {
                        // An id built from the member id and user id that is already in the index
                        // is linked at once, with no lookup.
                        var zimbraId = string.Format(Constants.ContactIdFormat, pair.Name, _userId);
                        if (_itemsIndex.Contains(zimbraId))
                        {
                            SaveGroupMembership(zimbraId);
                            continue;
                        }

                        // Members that are not in the index are handled only when this setting is
                        // on. Type "type:3" becomes a placeholder contact keyed on the lowercased
                        // id, "type:2" triggers a directory lookup, and any other type is ignored.
                        if (_configuration.ZimbraExportAllGroupMembers)
                        {
                            if (pair.Value.Equals(@"type:3"))
                            {
                                ImportMissingGroupMembership(pair.Name.ToLowerInvariant());
                            }
                            else if (pair.Value.Equals(@"type:2"))
                            {
                                ImportInternalMember(pair.Name, ZimbraFilter.Email);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The catch covers each member separately, so one bad entry does not stop the
                    // rest from being linked.
                    _logger.Warn(e, "Error adding group member: " + pair.Value);
                }
            }
            // Returns true whenever member elements existed, even if none of them was linked.
            return true;
        }

        // No match try older format
        var memberContent = GetElementInnerContent(element, ZimbraFields.Member);
        if (!string.IsNullOrEmpty(memberContent))
        {
            ImportGroupMembers(memberContent);
            return true;
        }
        // Returns false when neither layout yields members.
        return false;
    }

    private void ImportGroupMembers(string memberContent)
    {
        var members = memberContent.Split(new[] { @",", @";" }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var member in members)
        {
            var emailAddress = StringUtil.ExtractEmailAddress(member, true);
            if (!string.IsNullOrEmpty(emailAddress))
            {
                var itemName = member.Replace(emailAddress, string.Empty).Trim(' ', '\"', '<', '>');
                emailAddress = emailAddress.ToLowerInvariant();
                var matchFound = LocateInternalContact(itemName, emailAddress);
                // With the setting off, members that no existing contact matches are dropped.
                if (_configuration.ZimbraExportAllGroupMembers)
                {
                    if (!matchFound)
                    {
                        // A null result means the migration check said stop. matchFound then stays
                        // false, so the member still falls through to a placeholder contact.
                        var result = ImportInternalMember(emailAddress, ZimbraFilter.Email);
                        if (result.HasValue)
                        {
                            matchFound = result.Value;
                        }
                    }
                    if (!matchFound)
                    {
                        ImportMissingGroupMembership(emailAddress);
                        matchFound = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds existing contacts by address. If no name is given, it takes the first result.
    /// Otherwise it takes the first result whose loaded display name matches the name, ignoring
    /// case. A match counts as found even when that contact is not in the index, in which case no
    /// membership is saved and the caller imports nothing.
    /// </summary>
    private bool LocateInternalContact(string itemName, string emailAddress)
    {
        var cic = new InternalContact(_configuration, _userId);
        var results = cic.LocateAllFromEmailAddress(_userId, emailAddress);
        var matchFound = false;
        if (results.Count > 0)
        {
            foreach (var r in results)
            {
                if (string.IsNullOrEmpty(itemName))
                {
                    if (_itemsIndex.Contains(r))
                    {
                        SaveGroupMembership(r);
                    }
                    matchFound = true;
                    break;
                }
                var icic = new InternalContact(_configuration, _userId);
                // Results that fail to load are passed over.
                if (icic.Load(r) && itemName.Equals(icic.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_itemsIndex.Contains(r))
                    {
                        SaveGroupMembership(r);
                    }
                    matchFound = true;
                    break;
                }
            }
            // As a fallback, the first result is used, but only if it is already indexed.
            if (!matchFound)
            {
                var r = results[0];
                if (_itemsIndex.Contains(r))
                {
                    SaveGroupMembership(r);
                    matchFound = true;
                }
            }
        }
        return matchFound;
    }

    /// <summary>
    /// Returns true when a member was linked or imported, false when the query gave no usable
    /// answer, and null when the migration check stopped the import.
    /// </summary>
    private bool? ImportInternalMember(string emailAddress, string zimbraEmailType)
    {
        bool? importSuccessful;
        _logger.Debug("Checking member " + emailAddress + " in Zimbra");
        var stats = StatisticsManager.GetUserStatistics(_configuration, _userId);
        // Needs _service from Initialize. The query uses the address and the filter type passed
        // in.
        var responseString = _service.ModifyAccount(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress),
            emailAddress, zimbraEmailType);
        if (!string.IsNullOrEmpty(responseString))
        {
            importSuccessful = ImportMatchingMemberFromResponse(stats, responseString);
        }
        else
        {
            // An empty response counts as "not found", so ImportGroupMembers then creates a
            // placeholder.
            importSuccessful = false;
        }

        return importSuccessful;
    }

    private bool? ImportMatchingMemberFromResponse(UserStatistics stats, string responseString)
    {
        // Response elements are found under the Body element, using the namespace held in
        // ZimbraFields.Gal.
        var ns = ZimbraFields.Gal;
        var contacts =
            XDocument.Parse(responseString)
                .Descendants(ns + ZimbraFields.Body)
                .Elements(ns + ZimbraFields.GetContactsResponse).ToList();
        // The loop ends after the first contact in every case: it returns after linking an indexed
        // contact, or breaks after importing one. Later matches are never processed.
        foreach (var contact in contacts)
        {
            var zimbraId = string.Format(Constants.ContactIdFormat, contact.GetStringAttribute(ZimbraFields.Ref),
                _userId);
            if (_itemsIndex.Contains(zimbraId))
            {
                _logger.Debug("Member : " + zimbraId);
                SaveGroupMembership(zimbraId);
                return true;
            }
            // If the migration check refuses this id, null is passed back so the caller knows
            // nothing was imported.
            if (!ItemExporterBase.ContinueMigration(_configuration, zimbraId, _itemsIndex, MessageType.ContactMessage, stats,
                _userId))
            {
                return null;
            }

            var memberItem = new ZimbraItem
            {
                Id = contact.GetStringAttribute(ZimbraFields.Ref),
                MessageType = MessageType.ContactMessage,
                Content = contact.ToString()
            };
            // The nested exporter reuses this folder and index, so the imported contact lands in
            // the same address book. Its fields are read from the namespace-stripped element in
            // directory mode.
            var decoder = new ZimbraContactExporter(_configuration, memberItem, _user, _folder,
                _restClient, _itemsIndex);
            decoder.Initialize(_service, zimbraId);
            decoder.UpdateInternalContact(contact.RemoveNs(), true);
            decoder.Save(stats, true);
            // Records the export, counts it, and then links the new contact to this group.
            SaveItemResult(stats, zimbraId);

            break;
        }
        // Reached only after an import or an empty response, so it returns true if at least one
        // contact was returned.
        return contacts.Count > 0;
    }

    private void ImportMissingGroupMembership(string emailAddress)
    {
        _logger.Debug(@"Adding missing email address as a contact '" + emailAddress + @"' on the group list");
        var stats = StatisticsManager.GetUserStatistics(_configuration, _userId);
        // A placeholder's id is derived from the address, so the same address for the same user
        // always maps to the same id.
        var messageId = string.Format(Constants.ContactIdFormat, emailAddress, _userId);
        if (!ItemExporterBase.ContinueMigration(_configuration, messageId, _itemsIndex, MessageType.ContactMessage, stats, _userId))
        {
            return;
        }

        var icie = new InternalContact(_configuration, _userId) {AddressBook = _folderName };
        icie.Id = messageId;
        // The placeholder's only data is the address: stored with the suffix as its primary email,
        // and plain as its display name.
        icie.AddEmailAddress(emailAddress + Constants.AutodiscoverSmtp1Suffix, true);
        icie.DisplayName = emailAddress;
        icie.Save();
        SaveItemResult(stats, messageId);
    }
    /// <summary>
    /// Writes the item result for a contact this exporter created, adds one to
    /// ContactExportSuccess, and then links that contact to the group.
    /// </summary>
    private void SaveItemResult(UserStatistics stats, string messageId)
    {
        ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId,
          MessageType.ContactMessage).Save(true);
        stats.ContactExportSuccess++;
        SaveGroupMembership(messageId);
    }
    /// <summary>
    /// Reads Group.Name, so it needs Group to be set, as it is in the group import path that calls
    /// it.
    /// </summary>
    private void SaveGroupMembership(string zimbraId)
    {
        var groupMember = new InternalGroupMember(_configuration, _userId)
        {
            UserId = _userId,
            GroupId = _messageId,
            GroupName = Group.Name,
            IsGroup = false,
            MemberId = zimbraId
        };
        groupMember.Save();
    }
    /// <summary>
    /// Matches field names by prefix. For example, a field name like "email" also collects "email2"
    /// and "email3", and values come back in document order.
    /// </summary>
    private List<string> GetElementsInnerContent(XElement xelement, string name)
    {
        var innerContent = name;
        return xelement.Descendants(_configuration.ZimbraServerPathContactModelField)
            .Where(element => element.GetStringAttribute(ZimbraFields.Name).StartsWith(innerContent))
            .Select(element => element.Value)
            .ToList();
    }

    /// <summary>
    /// Matches the field name exactly and returns the first match, or an empty string when the
    /// field is missing.
    /// </summary>
    private string GetElementInnerContent(XElement xelement, string name)
    {
        var innerContent = name;

        var element =
            xelement.Descendants(_configuration.ZimbraServerPathContactModelField)
                .FirstOrDefault(dataElement => dataElement.GetStringAttribute(ZimbraFields.Name).Equals(innerContent));
        return element != null ? element.Value : string.Empty;
    }
    /// <summary>
    /// Builds one pair per member element, holding the parsed member id and the raw type attribute.
    /// </summary>
    private List<NameValueStringPair> GetGroupMemberValues(XElement xelement)
    {
        return xelement.Descendants(_configuration.ZimbraServerPathContactModelGroupMember).Select(
                element =>
                    new NameValueStringPair
                    {
                        Name = GetGroupMemberId(element),
                        Value = element.GetStringAttribute(ZimbraFields.GroupMemberType)
                    })
                .ToList();
    }
    /// <summary>
    /// Returns the part after the first colon. For example, "a:b" gives "b" and "a:b:c" gives "b",
    /// while a value without a colon is returned whole.
    /// </summary>
    private static string GetGroupMemberId(XElement e)
    {
        var values = e.GetStringAttribute(ZimbraFields.Value).Split(':');
        if (values.Length > 1)
        {
            return values[1];
        }
        return values[0];
    }
    /// <summary>
    /// A date without a year, such as "--05-17", loses one dash and gets the current year put in
    /// front, giving "Y-05-17" for year Y. After that, only the exact yyyy-MM-dd form is accepted,
    /// and anything else becomes epoch.
    /// </summary>
    private DateTime GetDateTimeField(XElement xelement, string name)
    {
        var content = GetElementInnerContent(xelement, name);
        if (string.IsNullOrEmpty(content))
        {
            return DateTimeUtility.EpochTime;
        }
        if (content.StartsWith("--"))
        {
            content = string.Concat(DateTime.Now.Year, content.Substring(1));
        }
        DateTime result = DateTimeUtility.EpochTime;
        if (DateTime.TryParseExact(content, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result))
        {
            return result;
        }
        return DateTimeUtility.EpochTime;
    }

    /// <summary>
    /// The interface members below pass straight through to the base-class versions.
    /// </summary>
    bool IMessageMigrator.ShouldSkip(string messageId)
    {
        return base.ItemHasBeenProcessed(messageId);
    }

    bool IMessageMigrator.Save(UserStatistics stats, bool overwrite)
    {
        return base.Save(stats, overwrite);
    }

    string IMessageMigrator.GetDisplayName()
    {
        return base.GetItemDetails();
    }

    long IMessageMigrator.OriginalSize
    {
        get { return base.OriginalSize; }
    }

    string IMessageMigrator.MessageId
    {
        get { return base.MessageId; }
    }
}
