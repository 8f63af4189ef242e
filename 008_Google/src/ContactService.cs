using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google.GData.Client;
using Google.GData.Contacts;
using NLog;
using System;
using System.Collections.Generic;
using System.Web;

#region Google Contacts
/// <summary>
/// Controls the communications with the Google Contacts API.
/// </summary>
internal sealed class ContactsClient : ServiceBase, IGMailService
{
    #region Fields

    /// <summary>
    /// <c>Service</c> object managing the connection to the metadata service.
    /// </summary>
    private Service _service;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialize the service singleton.
    /// </summary>
    /// <param name="configuration">Configuration settings</param>
    /// <param name="p12File">file stream with the P12 certificate.</param>
    /// <param name="DwdConfig">Domain-wide delegation configuration.</param>
    public ContactsClient(Configuration configuration,
        string p12File, bool DwdConfig)
            : base(configuration)
    {
        // Create service
        Service = new ContactsService(AppName);

        // The request factory has to be set before any query, because the service alone carries no
        // credentials and every outgoing request is authenticated through it.
        Service.RequestFactory
             = CreateRequestFactory(
                 p12File, DwdConfig,
                 StringResolver.GetString(1459999313),
                 StringResolver.GetString(1459999304));
    }

    #endregion Constructors

    #region Properties
    /// <summary>
    /// A service object which allows you to interact with Google services.
    ///
    /// By itself, a service is not very useful
    /// because it does not contain any account information. Once the service
    /// object is created, you must set the RequestFactory property which
    /// authenticates all outgoing requests.
    ///
    /// <c>Service</c> object to communicate with Google Contacts.
    /// </summary>
    public Service Service
    {
        get { return _service; }
        set { _service = value; }
    }

    /// <summary>
    /// Gets or sets the request time-out (in milliseconds).
    /// </summary>
    public int Timeout
    {
        // The cast with "as" yields null when the request factory is not a GDataRequestFactory,
        // and the member access then throws NullReferenceException, for both get and set.
        get { return (Service.RequestFactory as GDataRequestFactory).Timeout; }
        set
        {
            // Any value below -1 is replaced with int.MaxValue, so a negative time-out other than
            // -1 becomes an effectively unbounded wait instead of being rejected. The int.MaxValue
            // comparison can never be true for an int.
            if ((value > int.MaxValue) || (value < -1))
            {
                (Service.RequestFactory as GDataRequestFactory).Timeout = int.MaxValue;
                return;
            }
            (Service.RequestFactory as GDataRequestFactory).Timeout = value;
        }
    }
    #endregion Properties
}
#endregion Google Contacts

#region Contact Exporter
/// <summary>
/// Exports the Google Contacts XML migrating data.
/// </summary>
internal sealed class ContactsExporter : GMailServiceBase
{
    #region Fields

    private int _totalItemsMigrated;
    private readonly string _userEmail;
    /// <summary>
    /// Ids already handled in this run; a second account entry with the same hashed id is dropped
    /// instead of being exported twice.
    /// </summary>
    private readonly HybridSet<string> _contactsSeen = new HybridSet<string>(true);
    private readonly HybridSet<string> _groupsSeen = new HybridSet<string>(true);
    /// <summary>
    /// Maps migrated group ids to their system group names. It is filled only while groups are
    /// exported and is read by contact conversion, so groups should be exported before contacts for
    /// memberships in system groups to resolve.
    /// </summary>
    private readonly Dictionary<string, string> _myContacts = new Dictionary<string, string>();

    private static Logger _logger = LogManager.GetLogger(StringResolver.GetString(1460001078));

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialize the Google Contact exporter.
    /// </summary>
    /// <param name="configuration">Migration _configuration object
    /// to use for runtime parameters.</param>
    /// <param name="userConfiguration">User _configuration object.</param>
    /// <param name="contactService">
    /// Google Contacts client service helper.
    /// </param>
    public ContactsExporter(Configuration configuration,
        UserConfiguration userConfiguration,
        ContactsClient contactService)

            : base(configuration)
    {
        ContextName = userConfiguration.ImportName;
        _userEmail = GoogleAddressUtil.GetEmail(
                                        userConfiguration,
                                        configuration,
                                        Direction.Export);
        GMailService = contactService;
    }
    #endregion Constructors

    #region Public Methods

    /// <summary>
    /// Get the mapping of migrated groups to system groups.
    /// </summary>
    /// <returns>Dictionary of system group mapping.</returns>
    public Dictionary<string, string> GetSystemGroups()
    {
        return _myContacts;
    }

    /// <summary>
    /// Queries a single contact to check access to the contacts.
    /// </summary>
    public void CheckContactsAccess()
    {
        Uri ContactsUri = new Uri(string.Format(
            StringResolver.GetString(1460000986),
            Config.HttpScheme, _userEmail));

        ContactsQuery query = new ContactsQuery()
                            {
                                Uri = ContactsUri,
                                NumberToRetrieve = 1
                            };
        QueryFeed(query, false);
    }

    /// <summary>
    /// Main function contacts the migration API.
    /// </summary>
    /// <param name="userStatistics">(optional) The migration statistics manager.</param>
    public void ExportContacts(UserStatistics userStatistics)
    {
        _logger.Debug("Getting contacts for {0}");

        ItemExporterBase.SaveAddressBook(Config, ContextName, "ContactsOriginal.xml");

        Uri ContactsUri = new Uri(string.Format(
            StringResolver.GetString(1460000986),
            Config.HttpScheme, _userEmail));

        ContactsQuery query = new ContactsQuery()
                            {
                                Uri = ContactsUri,
                            };

        ContactsFeed c = (ContactsFeed)QueryFeed(query);

        ProcessContactsFeed(c, userStatistics);
    }

    /// <summary>
    /// Main function contacts the migration API.
    /// </summary>
    /// <param name="userStatistics">(optional) The migration statistics manager.</param>
    public void ExportGroups(UserStatistics userStatistics)
    {
        _logger.Debug("Getting groups for {0}");

        Uri GroupsUri = new Uri(string.Format(
            StringResolver.GetString(1460000945),
            Config.HttpScheme, _userEmail));

        GroupsQuery query = new GroupsQuery()
                            {
                                Uri = GroupsUri
                            };

        GroupsFeed c = (GroupsFeed)QueryFeed(query);

        ProcessGroupsFeed(c, userStatistics);
    }
    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Gets the unique Id of a Google entry from its hash.
    /// </summary>
    /// <param name="entry">Google contact or group entry.</param>
    /// <returns>The entry unique Id.</returns>
    private string GetEntryId(AtomEntry entry)
    {
        // The id is the MD5 of the lower-cased entry URI, so entries whose URIs differ only in
        // letter case share one id, and the id is stable across runs, which the history and
        // existence checks rely on.
        return StringUtil.MD5(((entry.Id.AbsoluteUri).ToLowerInvariant()), false);
    }

    /// <summary>
    /// Process the Google contacts feed.
    /// </summary>
    /// <param name="feed">feed returned by the query.</param>
    /// <param name="userStatistics">user statistics object</param>
    private void ProcessContactsFeed(
        ContactsFeed feed,
        UserStatistics userStatistics)
    {
        int total = feed.Entries.Count;
        // An empty page stops paging, even if the feed carries a next link.
        if (total == 0) { return; }

        _logger.Debug(string.Format("Processing {0} of {1} contacts, starting from {2}."
                    , total, feed.TotalResults, feed.StartIndex));

        foreach (ContactEntry entry in feed.Entries)
        {
            ProcessContactEntry(entry, userStatistics);
        }

        AtomLink link = feed.Links.FindService(StringResolver.GetString(1460002927), null);

        if (link != null)
        {
            string FullNextLink = link.HRef.ToString().Replace(
                StringResolver.GetString(1460002912), Config.HttpScheme);

            FeedQuery query = new FeedQuery();
            var originalUri = new Uri(FullNextLink);
            // The expected start index is the current page start plus the entries just read; with
            // a start of 1 and 25 entries the next page must begin at 26.
            Uri uri = GetFixedUri(originalUri, feed.StartIndex + total);

            // prevents Continue Paging
            if (uri == null)
            {
                return;
            }
            query.Uri = uri;
            ContactsFeed nextFeed = (ContactsFeed)QueryFeed(query);
            // Each page recurses once, so the call depth grows with the number of pages.
            ProcessContactsFeed(nextFeed, userStatistics);
        }
    }

    /// <summary>
    /// Returns the next-page URI with its start index forced to the expected value, or null to stop
    /// paging when the index cannot be read or the URI cannot be rebuilt.
    /// </summary>
    private Uri GetFixedUri(Uri fullNextLink, int startIndex)
    {
        try
        {
            var parsedQuery = HttpUtility.ParseQueryString(fullNextLink.Query);
            if (!int.TryParse(parsedQuery[StringResolver.GetString(1460000773)], out int currentStartIndex))
            {
                _logger.Error("Received Bad Data from API. skipping");
                return null;
            }

            if (currentStartIndex != startIndex)
            {
                _logger.Warn(string.Format("Overriding start-index from {0} to {1} in {2}", startIndex, currentStartIndex, startIndex));
                parsedQuery[StringResolver.GetString(1460000773)] = startIndex.ToString();
                // The query part is rebuilt from the parsed collection and appended to everything
                // before the first '?', so other parameters are kept and only the start index
                // changes.
                return new Uri($"{ArrayUtil.First(fullNextLink.AbsoluteUri.Split('?'))}?{parsedQuery.ToString()}");
            }
            else
            {
                return fullNextLink;
            }
        }
        catch (Exception)
        {
            _logger.Error(" Bad Data From API. Cannot Fix and parse");
            return null;
        }
    }

    /// <summary>
    /// Process the Google GGroup feed.
    /// </summary>
    /// <param name="feed">feed returned by the query.</param>
    /// <param name="userStatistics">user statistics object</param>
    private void ProcessGroupsFeed(
        GroupsFeed feed,
        UserStatistics userStatistics)
    {
        // Group pages are followed without the start-index correction used for contacts, and an
        // empty page with a next link still requests the following page.
        foreach (GroupEntry entry in feed.Entries)
        {
            ProcessGroupEntry(entry, userStatistics);
        }

        AtomLink link = feed.Links.FindService(StringResolver.GetString(1460002927), null);

        if (link != null)
        {
            string FullNextLink = link.HRef.ToString();
            FullNextLink = FullNextLink.Replace(
                StringResolver.GetString(1460002912), Config.HttpScheme);

            FeedQuery query = new FeedQuery()
                                {
                                    Uri = new Uri(FullNextLink)
                                };

            GroupsFeed nextFeed = (GroupsFeed)QueryFeed(query);
            ProcessGroupsFeed(nextFeed, userStatistics);
        }
    }

    /// <summary>
    /// Extract a contact entry.
    /// </summary>
    /// <param name="entry">Google contact entry.</param>
    /// <param name="userStatistics">user statistics manager.</param>
    private void ProcessContactEntry(
        ContactEntry entry,
        UserStatistics userStatistics)
    {
        string ContactId = GetEntryId(entry);

        _logger.Debug("Processing entry Id=" + ContactId);

        // GetEntryId has already been called here, and the id was logged before this null test.
        if (ContactId == null)
        {
            _logger.Warn("Cannot determine ID for contact entry");
            return;
        }

        // Avoid creating entries which were migrated before to keep local changes intact
        if (MigrationHistoryManager.HadHistoryResult(Config, ContextName, ContactId))
        {
            _logger.Debug("Skipping archived Contact record: " + ContactId + "/Consistent with DTS");
            ItemResult.SaveAlreadyMigratedResult(Config, userStatistics, ContactId, ContextName, MessageType.Contact, true, true, StringResolver.GetString(1460003284));
            return;
        }

        ItemResultExport ItemResultExport = new ItemResultExport(Config, ContextName);
        ItemResultExport.Id = ContactId;
        ItemResultExport.UserId = ContextName;
        ItemResultExport.DetailedType = MessageType.Contact.ToString();

        // This check avoids multiple account contacts which are the same
        // to be processed as separated.
        if (!_contactsSeen.Add(ContactId))
        {
            return;
        }

        // Starts true so the duplicate branch is still saved and counted as a success with code
        // 201.
        bool SaveResult = true;

        try
        {
            // Avoid duplicates.
            if (!ContactExists(entry, ContextName))
            {
                InternalContact Contact
                    = ContactConverter.ConvertToInternal(
                        Config,
                        entry,
                        ContextName,
                        _myContacts);

                ItemResultExport.Details =
                    string.Format("Contact Name={0}", Contact.DisplayName);

                SaveResult = Contact.Save();
                // Counted only when Save succeeds.
                if (SaveResult)
                {
                    _totalItemsMigrated++;
                }
            }
            else
            {
                ItemResultExport.Code = 201;
                ItemResultExport.Reason = "Duplicate contact";
            }

            // When Save returns false the item is recorded as a failure.
            if (SaveResult)
            {
                ItemResultExport.Save(true);
                userStatistics.ContactExportSuccess++;
            }
            else
            {
                userStatistics.ContactExportFailure++;
                ItemResultExport.Code = 500;
                ItemResultExport.Reason = "Contact could not be saved";
                ItemResultExport.Save(true);
            }
        }
        catch (Exception ex)
        {
            userStatistics.ContactExportFailure++;
            ItemResultExport.Code = 500;
            ItemResultExport.Reason = ex.Message;
            ItemResultExport.Save(true);

            _logger.Warn(ex,
                "Error creating Contact item");
        }
    }

    /// <summary>
    /// Extract a group entry.
    /// </summary>
    /// <param name="entry">Google group entry.</param>
    /// <param name="userStatistics">user statistics manager.</param>
    private void ProcessGroupEntry(
        GroupEntry entry,
        UserStatistics userStatistics)
    {
        string GroupId = GetEntryId(entry);

        _logger.Debug("Processing entry Id=" + GroupId);

        if (GroupId == null)
        {
            _logger.Warn("Cannot determine ID for group entry");
            return;
        }

        // Avoid creating entries which were migrated before to keep local changes intact
        if (MigrationHistoryManager.HadHistoryResult(Config, ContextName, GroupId))
        {
            _logger.Debug("Skipping archived group record: " + GroupId + "/Consistent with DTS");
            ItemResult.SaveAlreadyMigratedResult(Config, userStatistics, GroupId, ContextName, MessageType.Group, true, true, StringResolver.GetString(1460003284));
            return;
        }

        ItemResultExport ItemResultExport = new ItemResultExport(Config, ContextName);
        ItemResultExport.Id = GroupId;

        if (entry.Title != null)
        {
            ItemResultExport.Details =
                string.Format("Contact Name={0}", entry.Title.Text);
        }
        ItemResultExport.DetailedType = MessageType.Group.ToString();
        // This check avoids multiple account groups which are the same
        // to be processed as separated.
        if (!_groupsSeen.Add(GroupId))
        {
            return;
        }

        bool SaveResult = true;

        try
        {
            // Avoid duplicates if it already exists
            if (!GroupExists(entry, ContextName))
            {
                InternalGroup Group
                    = ContactGroupMapper.ToInternalGroup(
                        Config,
                        entry,
                        ContextName);

                // Keep the mapping of system defined groups.
                if (!String.IsNullOrEmpty(Group.SystemGroup))
                {
                    // A later group with the same id overwrites the earlier mapping.
                    _myContacts[Group.Id] = Group.SystemGroup;
                }

                SaveResult = Group.Save();
            }
            else
            {
                ItemResultExport.Code = 201;
                ItemResultExport.Reason = "Duplicate group";
            }

            if (SaveResult)
            {
                ItemResultExport.Save(true);
                userStatistics.GroupExportSuccess++;
            }
            else
            {
                throw new InvalidOperationException("Group could not be saved");
            }
        }
        catch (Exception ex)
        {
            userStatistics.GroupExportFailure++;
            ItemResultExport.Code = 500;
            ItemResultExport.Reason = ex.Message;
            ItemResultExport.Save(true);

            _logger.Warn(ex,
                "Error creating contact from Group " + GroupId + "/Entry");
        }
    }

    /// <summary>
    /// Checks whether the contact already exists.
    /// </summary>
    private bool ContactExists(
        ContactEntry entry,
        string UserId)
    {
        InternalContact Contact = new InternalContact(Config, UserId);
        Contact.Id = GetEntryId(entry);

        return Contact.Exists();
    }

    /// <summary>
    /// Checks whether the group already exists.
    /// </summary>
    private bool GroupExists(
        GroupEntry entry,
        string UserId)
    {
        InternalGroup Group = new InternalGroup(Config, UserId);
        Group.Id = GetEntryId(entry);

        return Group.Exists();
    }
    #endregion Private Methods
}
#endregion Contact Exporter
