/*
 * Turns one Zimbra contact or contact group, given as SOAP XML text, into an InternalContact or
 * InternalGroup that the base exporter saves. The constructor fixes the message type and address
 * book name. Initialize must run before Prepare, because it creates the Contact or Group object
 * that Prepare's parsers fill and sets the service used for server searches. For groups, each
 * member is matched against ids in the shared migratedAccountsSet, against existing contacts found
 * by email, or against server search results. A member can also become a newly exported contact or
 * an email-only contact, and matches are linked to the group through SaveMemberInSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using NLog;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using mireza.Common;
using System.Xml.Linq;
using System.Globalization;

/// <summary>
/// Zimbra Exporter
/// </summary>
internal sealed class ZimbraContactExporter : ZimbraItemExporterBase, IItemExportTask
{
    /// <summary>
    /// Ids of entries already exported. The same set is handed to nested exporters built in
    /// TryAppendContact, and it is checked before anything is created so that existing items are
    /// linked rather than exported again.
    /// </summary>
    private readonly HybridSet<string> migratedAccountsSet;

    /// <summary>
    /// Assigned only in Initialize and used by TryCreateDistListMember for server searches, so
    /// group members can only be searched after Initialize.
    /// </summary>
    private ZimbraService _service;

    /// <summary>
    /// Internal logger
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("ZimbraExporter");

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="item"></param>
    /// <param name="user"></param>
    public ZimbraContactExporter(Configuration configuration, ZimbraItem item,
        UserConfiguration user, ZimbraFolder userConfigFolder, ZimbraRestClient webClient, HybridSet<string> migratedAccounts)
        : base(configuration, item, user, userConfigFolder, webClient)
    {
        migratedAccountsSet = migratedAccounts;
        MessageType = item.MessageType;
        // The default contacts folder gets a fixed resource name and any other folder keeps its
        // own name. The result becomes the AddressBook of the contact or group and of any
        // email-only contacts created for members.
        _folderName =
            (CurrentFolder.FolderType.Equals(mireza.Migration.Core.BasicFolderType.Contacts)) ?
            ResourceStrings.GetString(-1585230792) : CurrentFolder.Name;
    }

    public void Initialize(ZimbraService service, string id)
    {
        _service = service;

        // Only Contact and Group create an object. For any other type both stay unset and Prepare
        // returns false.
        switch (this.MessageType)
        {
            case mireza.Migration.Core.MessageType.Contact:
                this.Contact = new InternalContact(_configuration, _userId);
                this.Contact.Id = id;
                this.Contact.UserId = _userId;
                this.Contact.AddressBook = _folderName;
                break;
            case mireza.Migration.Core.MessageType.Group:
                this.Group = new InternalGroup(_configuration, _userId);
                this.Group.Id = id;
                this.Group.UserId = _userId;
                this.Group.AddressBook = _folderName;
                break;
        }
        // Also used as the GroupId of every membership row written by SaveMemberInSql.
        _messageId = id;
    }

    public bool Prepare(UserStatistics userStatistics)
    {
        _logger.Debug(ResourceStrings.GetString(-1585229845), _messageId);

        // Read before the try block, so a failure here propagates without the warning below being
        // logged.
        string itemSoap = GetItemText(ResourceStrings.GetString(-1585230721));

        try
        {
            switch (MessageType)
            {
                case mireza.Migration.Core.MessageType.Contact:
                    return SetContact(itemSoap, false);
                case mireza.Migration.Core.MessageType.Group:
                    return SetGroup(itemSoap);
            }
            // Message types other than Contact and Group produce nothing to export.
            return false;
        }
        catch (Exception exc)
        {
            _logger.Warn(ResourceStrings.GetString(-1585230298),
                _messageId, exc.Message);
            // A bare throw keeps the original stack trace after logging, so the caller still sees
            // the failure.
            throw;
        }
    }

    private bool SetContact(string containerSoap, bool canRetry)
    {
        // Takes the first matching descendant at any depth. Further matches are ignored.
        XElement contactXml = XDocument.Parse(containerSoap).Descendants(ResourceStrings.GetString(-1585230715)).FirstOrDefault();
        if (contactXml == null)
            throw new ZimbraExporterException(ResourceStrings.GetString(-1585230710));
        // canRetry is false on this path, so the display name comes from an attribute of the
        // element rather than from a tag.
        ProcessContactXml(contactXml, canRetry);
        return true;
    }

    /// <summary>
    /// Reached from SetContact with canRetry false, and from TryAppendContact on a nested exporter
    /// with canRetry true and namespaces removed. Any tag that is absent leaves its field as an
    /// empty string through GetTagValue.
    /// </summary>
    private void ProcessContactXml(XElement contactXml, bool canRetry)
    {
        if (canRetry == true)
        {
            // Search results carry the display name as a tag, while the item's own SOAP carries it
            // as an attribute.
            Contact.DisplayName = GetTagValue(contactXml, ResourceStrings.GetString(-1585230658));
        }
        else
        {
            Contact.DisplayName = contactXml.GetStringAttribute(ResourceStrings.GetString(-1585230655));
        }
        Contact.ForeName = GetTagValue(contactXml, ResourceStrings.GetString(-1585230639));
        Contact.SurName = GetTagValue(contactXml, ResourceStrings.GetString(-1585230623));
        Contact.MiddleName = GetTagValue(contactXml, ResourceStrings.GetString(-1585230608));
        Contact.Postfix = GetTagValue(contactXml, ResourceStrings.GetString(-1585229055));
        Contact.Prefix = GetTagValue(contactXml, ResourceStrings.GetString(-1585229026));
        Contact.Nickname = GetTagValue(contactXml, ResourceStrings.GetString(-1585229009));
        Contact.MaidenName = GetTagValue(contactXml, ResourceStrings.GetString(-1585228994));
        Contact.Organisation = GetTagValue(contactXml, ResourceStrings.GetString(-1585228977));
        Contact.Title = GetTagValue(contactXml, ResourceStrings.GetString(-1585228975));
        Contact.Department = GetTagValue(contactXml, ResourceStrings.GetString(-1585228960));
        ProcessComments(contactXml);
        // A missing or unparseable date comes back as EpochTime.
        Contact.Anniversary = GetDate(contactXml, ResourceStrings.GetString(-1585228943));
        Contact.RawBirthday = GetDate(contactXml, ResourceStrings.GetString(-1585228913));
        // EpochTime serves as the "no birthday" marker, so the text form is set only for a real
        // date, using the same pattern GetDate parses with.
        if (!Contact.RawBirthday.Equals(DateTimeUtility.EpochTime))
            Contact.TextBirthDay = this.Contact.RawBirthday.ToString(ResourceStrings.GetString(-1585228898), new CultureInfo(ResourceStrings.GetString(-1585228881)));
        var emails = GetTagValues(contactXml, ResourceStrings.GetString(-1585228877));

        // The first email in document order is primary. With three values, the first is added as
        // primary and the other two as secondary.
        bool isPrimaryEmail = true;

        foreach (var email in emails)
        {
            // Each address is lowercased, and the primary flag is passed both into the formatted
            // text and as the argument.
            Contact.AddEmailAddress(string.Format(ResourceStrings.GetString(-1585228857), email.ToLowerInvariant(), isPrimaryEmail), isPrimaryEmail);
            isPrimaryEmail = false;
        }

        var imAddresses = GetTagValues(contactXml, ResourceStrings.GetString(-1585228855));
        foreach (var item in imAddresses)
        {
            int separatorIndex = item.IndexOf(ResourceStrings.GetString(-1585228839));
            // A value without the separator is stored unchanged.
            if (separatorIndex == -1)
                this.Contact.ImAddresses.Add(item);
            else
                this.Contact.ImAddresses.Add(string.Format(ResourceStrings.GetString(-1585228857), item.Substring(separatorIndex + 3), item.Substring(0, separatorIndex)));
        }
        Contact.OfficePhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585228817));
        Contact.HomePhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585228801));
        Contact.MobilePhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229297));
        Contact.HomeFaxNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229283));
        Contact.FaxNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229265));
        Contact.CompanyPhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229263));
        Contact.OtherPhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229236));
        Contact.CarPhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229219));
        Contact.AssistantPhoneNumber = GetTagValue(contactXml, ResourceStrings.GetString(-1585229204));

        Contact.HomeAddressStreet = GetTagValue(contactXml, ResourceStrings.GetString(-1585229191));
        Contact.HomeAddressCity = GetTagValue(contactXml, ResourceStrings.GetString(-1585229162));
        Contact.HomeAddressState = GetTagValue(contactXml, ResourceStrings.GetString(-1585229159));
        Contact.HomeAddressCountry = GetTagValue(contactXml, ResourceStrings.GetString(-1585229143));
        Contact.HomeAddressPostCode = GetTagValue(contactXml, ResourceStrings.GetString(-1585229113));
        // Parts are joined in the order street, city, state, postcode, country, which differs from
        // the order the fields are read above.
        Contact.HomeAddress = StringUtil.ConcatLines(Contact.HomeAddressStreet, Contact.HomeAddressCity,
            Contact.HomeAddressState, Contact.HomeAddressPostCode,
            Contact.HomeAddressCountry);

        Contact.WorkAddressStreet = GetTagValue(contactXml, ResourceStrings.GetString(-1585229104));
        Contact.WorkAddressCity = GetTagValue(contactXml, ResourceStrings.GetString(-1585229087));
        Contact.WorkAddressState = GetTagValue(contactXml, ResourceStrings.GetString(-1585229072));
        Contact.WorkAddressCountry = GetTagValue(contactXml, ResourceStrings.GetString(-1585229568));
        Contact.WorkAddressPostCode = GetTagValue(contactXml, ResourceStrings.GetString(-1585229538));
        Contact.WorkAddress = StringUtil.ConcatLines(Contact.WorkAddressStreet, Contact.WorkAddressCity,
            Contact.WorkAddressState, Contact.WorkAddressPostCode,
            Contact.WorkAddressCountry);

        Contact.OtherAddressStreet = GetTagValue(contactXml, ResourceStrings.GetString(-1585229525));
        Contact.OtherAddressCity = GetTagValue(contactXml, ResourceStrings.GetString(-1585229511));
        Contact.OtherAddressState = GetTagValue(contactXml, ResourceStrings.GetString(-1585229495));
        Contact.OtherAddressCountry = GetTagValue(contactXml, ResourceStrings.GetString(-1585229466));
        Contact.OtherAddressPostCode = GetTagValue(contactXml, ResourceStrings.GetString(-1585229451));
        Contact.OtherAddress = StringUtil.ConcatLines(Contact.OtherAddressStreet, Contact.OtherAddressCity,
            Contact.OtherAddressState, Contact.OtherAddressPostCode,
            Contact.OtherAddressCountry);

        Contact.PersonalWebSite = GetTagValue(contactXml, ResourceStrings.GetString(-1585229425));
        Contact.WorkWebSite = GetTagValue(contactXml, ResourceStrings.GetString(-1585229423));
    }

    /// <summary>
    /// Extract user notes from the contact card
    /// </summary>
    /// <param name="contactXml"></param>
    private void ProcessComments(XElement contactXml)
    {
        // Notes come from the one tag whose name matches exactly. Other comments gather every tag
        // whose name starts with the resource name and join them one per line.
        string userNotes = GetTagValue(contactXml, ResourceStrings.GetString(-1585229405));
        string otherComment = StringUtil.ConcatLines(GetTagValues(contactXml, ResourceStrings.GetString(-1585229385)).ToArray());
        StringBuilder sbComments = new StringBuilder();
        // Each non-empty part is appended with a Windows line ending. If both parts are empty,
        // Comments becomes an empty string.
        if (string.IsNullOrEmpty(userNotes) == false)
        {
            sbComments.AppendWindowsEndOfLine(userNotes);
        }
        if (string.IsNullOrEmpty(otherComment) == false)
        {
            sbComments.AppendWindowsEndOfLine(otherComment);
        }
        Contact.Comments = sbComments.ToString();
    }

    private bool SetGroup(string containerSoap)
    {
        XElement groupXml = XDocument.Parse(containerSoap).Descendants(ResourceStrings.GetString(-1585230715)).FirstOrDefault();
        if (groupXml == null)
            throw new ZimbraExporterException(ResourceStrings.GetString(-1585229384));
        // The group name is later copied into every membership row, so it must be set before any
        // member is linked.
        Group.Name = groupXml.GetStringAttribute(ResourceStrings.GetString(-1585230655));
        var members = GetMembers(groupXml);
        // If member elements exist, the method returns true even when every member fails, since
        // failures are only logged.
        if (members.Count > 0)
        {
            foreach (var member in members)
            {
                try
                {
                    // Members with an empty type or value are skipped without a log entry.
                    if (!string.IsNullOrEmpty(member.Name) && !string.IsNullOrEmpty(member.Value))
                    {
                        // Uses the same id format as TryAppendContact and CreateLocationContact,
                        // so ids built here match the keys stored in migratedAccountsSet.
                        string entryId = string.Format(ResourceStrings.GetString(-1585229330), member.Name, _userId);

                        // Already exported: the member is only linked and creation is skipped.
                        if (migratedAccountsSet.Contains(entryId))
                        {
                            SaveMemberInSql(entryId);
                            continue;
                        }

                        // Without this setting, members not yet migrated are left out of the
                        // group.
                        if (_configuration.ZimbraExportAllGroupMembers == true)
                        {
                            // The member value decides between an email-only contact and a server
                            // search. Any other value is ignored.
                            if (member.Value.Equals(ResourceStrings.GetString(-1585229328)))
                            {
                                CreateLocationContact(member.Name.ToLowerInvariant());
                            }
                            else if (member.Value.Equals(ResourceStrings.GetString(-1585229320)))
                            {
                                TryCreateDistListMember(member.Name, ResourceStrings.GetString(-1585229824));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Logging inside the loop lets one bad member fail without stopping the rest
                    // of the group.
                    _logger.Warn(exc, ResourceStrings.GetString(-1585229802), member.Value);
                }
            }
            return true;
        }
        else
        {
            // With no member elements, the group falls back to a single tag that holds an address
            // list. If that tag is also empty, the result is false.
            string addresses = GetTagValue(groupXml, ResourceStrings.GetString(-1585229753));
            if (!string.IsNullOrEmpty(addresses))
            {
                ProcessAddress(addresses);
                return true;
            }
            else
                return false;
        }
    }

    private void ProcessAddress(string addresses)
    {
        // Splits on either of two separators and drops empty pieces. Pieces in which no email
        // address is found are skipped.
        var members = addresses.Split(new string[] { ResourceStrings.GetString(-1585229749), ResourceStrings.GetString(-1585229744) }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var member in members)
        {
            var emailAddress = StringUtil.ExtractEmailAddress(member, true);
            if (!string.IsNullOrEmpty(emailAddress))
            {
                // Removing the email leaves the rest of the piece. Trimming spaces, quotes and
                // angle brackets turns a quoted name followed by a bracketed address into just the
                // name.
                var displayName = member.Replace(emailAddress, string.Empty).Trim(' ', '"', '<', '>');
                emailAddress = emailAddress.ToLowerInvariant();
                // Existing contacts are tried first. With the export-all setting, a server search
                // follows, and an email-only contact is the last resort.
                bool exists = MapGroupEntryToContact(displayName, emailAddress);
                if (_configuration.ZimbraExportAllGroupMembers == true)
                {
                    if (exists == false)
                    {
                        var isGroup = TryCreateDistListMember(emailAddress, ResourceStrings.GetString(-1585229736));
                        // A null result, where migration of the found entry was declined, leaves
                        // exists false, so an email-only contact is still attempted under its own
                        // id.
                        if (isGroup.HasValue)
                            exists = isGroup.Value;
                    }
                    if (exists == false)
                    {
                        CreateLocationContact(emailAddress);
                        exists = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Map group member and existing contact using email address.
    /// Case1: displayName is empty, just the email address
    ///     - a single user is found with matching email address, no item created
    ///     - multiple contacts are found with matching email address, just the first one is used
    /// Case 2: displayname is specified using syntax "displayname"&lt;email address&gt;, or specified within vCard
    ///     - a single user is found with matching email address and display name, no item created
    ///     - multiple contacts found with first having matching display name, first found gets used to map
    ///     - multiple contacts found but none with matching display name, first found gets used to map
    ///     - no user is found, a new location contact is created to map
    /// </summary>
    /// <param name="displayName"></param>
    /// <param name="emailAddress"></param>
    private bool MapGroupEntryToContact(string displayName, string emailAddress)
    {
        // Returns whether a match was found. With an empty display name, the first id found counts
        // as a match even when it is not in migratedAccountsSet; in that case no membership row is
        // written.
        bool exists;
        var findContacts = new InternalContact(_configuration, _userId).LocateAllFromEmailAddress(_userId, emailAddress);
        exists = false;
        if (findContacts.Count > 0)
        {
            InternalContact foundContact;
            foreach (var itemId in findContacts)
            {
                if (string.IsNullOrEmpty(displayName))
                {
                    if (migratedAccountsSet.Contains(itemId))
                    {
                        SaveMemberInSql(itemId);
                    }
                    exists = true;
                    break;
                }
                else
                {
                    foundContact = new InternalContact(_configuration, _userId);
                    // The contact must load, and its display name must equal displayName ignoring
                    // case under the invariant culture.
                    if (foundContact.Load(itemId) && displayName.Equals(foundContact.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (migratedAccountsSet.Contains(itemId))
                        {
                            SaveMemberInSql(itemId);
                        }
                        exists = true;
                        break;
                    }
                }
            }
            // As a fallback, the first id found counts only if it has already been migrated.
            // Otherwise false is returned so the caller may create the member.
            if (!exists)
            {
                var tryNext = findContacts[0];
                if (migratedAccountsSet.Contains(tryNext))
                {
                    SaveMemberInSql(tryNext);
                    exists = true;
                }
            }
        }

        return exists;
    }

    /// <summary>
    /// Search the server for the member and export the first matching entry as a contact.
    /// </summary>
    /// <param name="emailAddress"></param>
    private System.Nullable<bool> TryCreateDistListMember(string emailAddress, string token)
    {
        // Returns false when the search response is empty. Otherwise it returns TryAppendContact's
        // result, which can be true, false or null.
        _logger.Debug(ResourceStrings.GetString(-1585229713), emailAddress);
        var userStatistics = StatisticsManager.GetUserStatistics(_configuration, _userId);
        var resultSoap = _service.GetSearchFolders(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), emailAddress, token);

        // If the entry does exist, we need to add missing attributes
        if (string.IsNullOrEmpty(resultSoap) == false)
        {
            return TryAppendContact(userStatistics, resultSoap);
        }

        // Nothing found, return false
        return false;
    }

    /// <summary>
    /// The entry does exist, let's inser missing attributes
    /// </summary>
    /// <param name="resultSoap"></param>
    private System.Nullable<bool> TryAppendContact(UserStatistics userStatistics, string resultSoap)
    {
        // Only the first entry is handled: the loop returns or breaks during its first pass. The
        // result is true when the entry is already migrated or has just been exported, null when
        // ContinueMigration declines, and false when the search found no entries.
        XNamespace soap = ResourceStrings.GetString(-1585229635);

        var entries = XDocument.Parse(resultSoap)
            .Descendants(soap + ResourceStrings.GetString(-1585229611))
            .Elements(soap + ResourceStrings.GetString(-1585230715))
            .ToList();
        string entryId;

        foreach (var entry in entries)
        {
            // Built with the same format as the ids in SetGroup, from the entry's id attribute, so
            // the lookup in migratedAccountsSet matches.
            entryId = string.Format(ResourceStrings.GetString(-1585229330), entry.GetStringAttribute(ResourceStrings.GetString(-1585229587)), _userId);

            // item already extracted, probably from a different service group
            if (migratedAccountsSet.Contains(entryId))
            {
                _logger.Debug(ResourceStrings.GetString(-1585229582), entryId);
                SaveMemberInSql(entryId);

                // Contact already exists inside the migrated accounts set, assuming exists,
                // incremental group append
                return true;
            }

            // continue processing
            if (!ItemExporterBase.ContinueMigration(_configuration, entryId,
                migratedAccountsSet, MessageType.Contact, userStatistics, _userId))
            {
                // Need to return null to skip group membership creation
                return null;
            }

            // Execute the import, to import the default contact fields
            var item = new ZimbraItem
            {
                Id = entry.GetStringAttribute(ResourceStrings.GetString(-1585229587)),
                MessageType = mireza.Migration.Core.MessageType.Contact,
                Content = entry.ToString()
            };

            // The nested exporter shares configuration, user, folder, client and
            // migratedAccountsSet. Its Initialize creates a Contact with entryId as its id.
            ZimbraContactExporter exporter = new ZimbraContactExporter(_configuration, item, _user, CurrentFolder, WebClient, migratedAccountsSet);
            exporter.Initialize(_service, entryId);
            // Namespaces are removed first because the tag lookups use unqualified names.
            exporter.ProcessContactXml(entry.RemoveNs(), true);
            exporter.Save(userStatistics, true, null);
            // Counts the export as a success and links the new contact to this group.
            AddUserItemToSummary(userStatistics, entryId);
            break;
        }

        // Reached only after the break or with no entries, so any entry here means a contact was
        // exported.
        if (entries.Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Creates a minimal contact holding only the email address and display name. Its id comes from
    /// the email, and nothing is created if ContinueMigration declines.
    /// </summary>
    private void CreateLocationContact(string emailAddress)
    {
        _logger.Debug(ResourceStrings.GetString(-1585228004), emailAddress);
        var userStatistics = StatisticsManager.GetUserStatistics(_configuration, _userId);
        string entryId = string.Format(ResourceStrings.GetString(-1585229330), emailAddress, _userId);

        if (!ItemExporterBase.ContinueMigration(_configuration, entryId,
            migratedAccountsSet, MessageType.Contact, userStatistics, _userId))
            return;

        var locationContact = new InternalContact(_configuration, _userId)
        {
            AddressBook = _folderName,
        };
        locationContact.Id = entryId;
        // The primary email is the address followed by a resource suffix.
        locationContact.AddEmailAddress(emailAddress + ResourceStrings.GetString(-1585227934),
              true);
        locationContact.DisplayName = emailAddress;
        locationContact.Save();
        AddUserItemToSummary(userStatistics, entryId);

    }

    /// <summary>
    /// Through SaveMemberInSql this reads Group.Name, so it only works while exporting a group.
    /// Every caller here is on a group path.
    /// </summary>
    private void AddUserItemToSummary(UserStatistics userStatistics, string entryId)
    {
        var itemResult = ItemExporterBase.GetItemResultExport(_configuration, entryId, _userId, MessageType.Contact);
        itemResult.Save(true, true);
        userStatistics.ContactExportSuccess++;
        SaveMemberInSql(entryId);
    }

    private void SaveMemberInSql(string entryId)
    {
        // Links entryId to the group identified by _messageId. IsGroup is always false, even for
        // members found by server search.
        var member = new InternalGroupMember(_configuration, _userId)
        {
            UserId = _userId,
            GroupId = _messageId,
            GroupName = this.Group.Name,
            IsGroup = false,
            MemberId = entryId
        };
        member.Save();
    }

    private List<string> GetTagValues(XElement element, string aname)
    {
        // Prefix match on the name attribute, so every tag whose name begins with aname is
        // returned, in document order.
        return element.Descendants(ResourceStrings.GetString(-1585229909))
          .Where(e => e.GetStringAttribute(ResourceStrings.GetString(-1585230800)).StartsWith(aname))
          .Select(e => e.Value)
          .ToList();
    }

    private string GetTagValue(XElement element, string aname)
    {
        // Exact match on the name, and only the first tag is used. When no tag matches, the result
        // is an empty string.
        var extValue = element.Descendants(ResourceStrings.GetString(-1585229909))
          .FirstOrDefault(e => e.GetStringAttribute(ResourceStrings.GetString(-1585230800)).Equals(aname));
        if (extValue != null)
            return extValue.Value;
        return string.Empty;
    }

    private List<NameValueStringPair> GetMembers(XElement element)
    {
        // Each member element becomes a pair: Name from GetMemberType and Value from another
        // attribute.
        return element.Descendants(ResourceStrings.GetString(-1585227914))
            .Select(e => new NameValueStringPair { Name = GetMemberType(e), Value = e.GetStringAttribute(ResourceStrings.GetString(-1585230803)) })
            .ToList();
    }

    private static string GetMemberType(XElement element)
    {
        // Returns the second colon-separated segment if there is one, otherwise the whole string.
        // For example, "a:b:c" gives "b" and "abc" gives "abc".
        var memberTypes = element.GetStringAttribute(ResourceStrings.GetString(-1585233105)).Split(':');
        if (memberTypes.Length > 1)
            return memberTypes[1];
        return memberTypes[0];
    }

    private DateTime GetDate(XElement element, string aname)
    {
        string dateString = GetTagValue(element, aname);

        // An absent date returns EpochTime, which callers treat as "no date".
        if (string.IsNullOrEmpty(dateString))
            return DateTimeUtility.EpochTime;

        if (dateString.StartsWith(ResourceStrings.GetString(-1585227906)))
            dateString = DateTime.Now.Year.ToString() + dateString.Substring(1);
        DateTime retvalue = DateTimeUtility.EpochTime;
        // Parses against the single pattern with the invariant culture, adjusting the result to
        // UTC. A failed parse returns EpochTime.
        if (DateTime.TryParseExact(dateString, ResourceStrings.GetString(-1585228898), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out retvalue))
            return retvalue;
        return DateTimeUtility.EpochTime;
    }

    #region IItemExportTask Members

    bool IItemExportTask.Accepts(string itemId)
    {
        return base.ItemHasBeenProcessed(itemId);
    }

    bool IItemExportTask.Execute(IUserStatistics userStatistics, bool saveToDatabase, IDbAccess userDa)
    {
        return base.Save(userStatistics, saveToDatabase, userDa);
    }

    string IItemExportTask.GetDescription()
    {
        return base.GetItemDetails();
    }

    long IItemExportTask.OriginalSize
    {
        get { return base.OriginalSize; }
    }

    string IItemExportTask.MessageId
    {
        get { return base.MessageId; }
    }

    #endregion
}
