/*
 * Pulls a user's Google contacts and contact groups from the GData contacts feeds and saves each
 * one as an internal contact or group, recording a result and updating the user's statistics.
 * ProcessContacts and ProcessGroups each run a first query and pass the feed to a ProcessResult
 * overload. That overload handles every entry on the page, then follows the feed's next link by
 * calling itself until no next link remains. Each entry is keyed by an MD5 hash of its lowercased
 * Atom id, which is checked against migration history, an in-memory set for this run and the
 * internal store before saving. System group ids gathered by ProcessGroups are handed to contact
 * creation, so contacts see them only if groups were processed first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Google.GData.Client;
using Google.GData.Contacts;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Exports gmail contacts.
    /// </summary>
    internal class GMailContactsExporter : GMailBase
    {
        private static Logger _logger = LogManager.GetLogger("gmail-contacts");
        /// <summary>
        /// Incremented for every new contact whose save was attempted, whether or not Save
        /// succeeded.
        /// </summary>
        private int _contactsCount;
        private readonly string _email;
        /// <summary>
        /// Hash ids of groups already handled by this instance; Add returns false on a repeat, so
        /// an entry seen twice across pages is handled once.
        /// </summary>
        private readonly HybridSet<string> _groupIdHashes = new HybridSet<string>(true);
        private readonly HybridSet<string> _contactIdHashes = new HybridSet<string>(true);
        /// <summary>
        /// Maps a group's hash id to its Google system group id; filled only while processing
        /// groups and read when contacts are created.
        /// </summary>
        private readonly Dictionary<string, string> _systemGroupIds = new Dictionary<string, string>();

        public GMailContactsExporter(
            Configuration config,
            UserConfiguration user,
            GMailContactsService service
            ) : base(config)
        {
            // _userId and _service are inherited fields that the query and save calls below depend
            // on.
            _userId = user.ImportName;
            _email = GoogleAddressUtil.GetEmail(user, config, Direction.Out);
            _service = service;
        }

        /// <summary>
        /// Dictionary of System group hashIds to system group ids like '@G:3' 
        /// </summary>
        public Dictionary<string, string> SystemGroupIds => _systemGroupIds;

        #region Public Methods ///////////////////////////////////////////////

        /// <summary>
        /// Tests CONNECTION to The Google 
        /// </summary>
        public void TestConnection()
        {
            Uri contactsUri =
                new Uri(string.Format("{0}://www.google.com/m8/feeds/contacts/{1}/full", _configuration.HttpScheme,
                    _email));
            // Asking for a single entry keeps the probe cheap while still exercising
            // authentication and the feed URL.
            ContactsQuery contactsQuery = new ContactsQuery
            {
                Uri = contactsUri,
                NumberToRetrieve = 1
            };
            // This will throw an exception if something is wrong  
            MakeQuery(contactsQuery, false);
        }

        /// <summary>
        /// Exports Contact from GMail.
        /// </summary>
        /// <param name="stats">Use Stats</param>
        public void ProcessContacts(UserStatistics stats)
        {
            _logger.Debug("Running GMail Contact Exports...");

            // Records the Google Contacts address book for the user before any contact from it is
            // saved.
            ItemExporterBase.SaveAddressBook(_configuration, _userId, InternalAddressBookEntry.GoogleContacts);

            Uri groupsUri =
                new Uri(string.Format("{0}://www.google.com/m8/feeds/contacts/{1}/full", _configuration.HttpScheme,
                    _email));
            // No page size is set, so the server's default paging applies and later pages come
            // through next links in ProcessResult.
            ContactsQuery contactsQuery = new ContactsQuery { Uri = groupsUri };
            ContactsFeed result = (ContactsFeed)MakeQuery(contactsQuery);
            ProcessResult(result, stats);
        }

        /// <summary>
        /// Exports Groups from GMail
        /// </summary>
        /// <param name="stats">The Usage Stats</param>
        public void ProcessGroups(UserStatistics stats)
        {
            _logger.Debug("Running GMail Group Exports...");

            Uri groupsUri =
                new Uri(string.Format("{0}://www.google.com/m8/feeds/groups/{1}/full", _configuration.HttpScheme,
                    _email));
            GroupsQuery groupsQuery = new GroupsQuery { Uri = groupsUri };
            GroupsFeed result = (GroupsFeed)MakeQuery(groupsQuery);
            ProcessResult(result, stats);
        }

        #endregion

        #region Private Methods //////////////////////////////////////////////

        /// <summary>
        /// Returns a Object Id Hash
        /// </summary>
        /// <param name="entry">The Google DataApi Atom entry</param>
        /// <returns>an hashId</returns>
        private string GetObjectId(AtomEntry entry)
        {
            // Lowercasing before hashing means ids differing only in letter case produce the same
            // hash.
            return entry.Id.AbsoluteUri.ToLowerInvariant().MD5();
        }

        /// <summary>
        /// Process a Google ContactsFeed
        /// </summary>
        private void ProcessResult(ContactsFeed result, UserStatistics stats)
        {
            int entryCount = result.Entries.Count;
            // An empty page ends paging for contacts without following any next link.
            if (entryCount == 0)
            {
                return;
            }

            _logger.Debug($"Retrieved {entryCount} of {result.TotalResults} starting from {result.StartIndex}");

            // Migrate Contacts
            foreach (ContactEntry entry in result.Entries)
            {
                ProcessEntry(entry, stats);
            }

            // A missing next link means this was the last page.
            AtomLink nextLink = result.Links.FindService(BaseNameTable.NextLink, null);
            if (nextLink != null)
            {
                // Work around for Google's partner api's bug return HTTPS
                string nextLinkUrl = nextLink.HRef.ToString().Replace("https://", _configuration.HttpScheme + "://");

                FeedQuery query = new FeedQuery();
                // The expected start of the next page is this page's start plus its entry count,
                // e.g. StartIndex 1 with 25 entries gives 26; ParseNextUrl may rewrite the link to
                // that value.
                Uri uri = ParseNextUrl(new Uri(nextLinkUrl), result.StartIndex + entryCount);
                // A null Uri means the link could not be read, so paging stops; contacts from
                // earlier pages stay saved.
                if( uri == null )
                {
                    return;
                }
                query.Uri = uri;
                ContactsFeed nextFeed = (ContactsFeed) MakeQuery(query);
                // Each further page adds one level of recursion.
                ProcessResult(nextFeed, stats);
            }
        }

        /// <summary>
        /// Reset Url Queries
        /// </summary>
        private Uri ParseNextUrl(Uri uri, int startIndex)
        {
            try
            {
                NameValueCollection queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
                int queryStart;
                // A missing or non-numeric start-index stops paging instead of guessing a
                // position.
                if (!int.TryParse(queryParams["start-index"], out queryStart))
                {
                    _logger.Error("Failed to get start-index from page");
                    return null;
                }
                // When the link's start-index differs from the computed one, the query is rebuilt
                // with the computed value, e.g. a link saying 51 when 26 is expected is sent as
                // 26.
                if (queryStart != startIndex)
                {
                    _logger.Warn(
                        $"Resetting start-index for request from {startIndex} to {queryStart}");
                    queryParams["start-index"] = startIndex.ToString();
                    // The part before '?' keeps scheme, host and path; the other query parameters
                    // are re-serialized with only start-index changed.
                    return new Uri(uri.AbsoluteUri.Split('?')[0] + "?" + queryParams.ToString());
                }
                return uri;
            }
            catch (Exception)
            {
                // Any parse failure is logged and turned into null, which ends contact paging in
                // ProcessResult.
                _logger.Error("Something went wrong parsing next url");
                return null;
            }
        }

        /// <summary>
        /// Process a Google Groups Feed
        /// </summary>
        private void ProcessResult(GroupsFeed result, UserStatistics stats)
        {
            // Migrate Groups
            foreach (GroupEntry entry in result.Entries)
            {
                ProcessEntry(entry, stats);
            }

            // Group paging follows next links as given, with no start-index check and no
            // empty-page stop.
            AtomLink nextLink = result.Links.FindService(BaseNameTable.NextLink, null);
            if (nextLink != null)
            {
                string nextLinkUrl = nextLink.HRef.ToString();
                // Work around for Google's partner api's bug return HTTPS
                nextLinkUrl = nextLinkUrl.Replace("https://", _configuration.HttpScheme + "://");

                FeedQuery query = new FeedQuery { Uri = new Uri(nextLinkUrl) };
                GroupsFeed nextFeed = (GroupsFeed)MakeQuery(query);
                ProcessResult(nextFeed, stats);
            }
        }

        /// <summary>
        /// Exports a Google Contact
        /// </summary>
        /// <param name="contactEntry">GData ContactEntry</param>
        /// <param name="stats">Use Statistics</param>
        private void ProcessEntry(ContactEntry contactEntry, UserStatistics stats)
        {
            string contactId = GetObjectId(contactEntry);
            _logger.Debug("ContactId: " + contactId);
            // Entries without a usable hash are skipped with no result or statistics recorded.
            if (contactId == null )
            {
                _logger.Warn("ContactId is null");
                return;
            }

            // Check Migration History
            if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, contactId))
            {
                _logger.Debug("ContactId: " + contactId + "  Already Migrated Contact Skipping...");
                // Items already in migration history get an already-migrated result instead of
                // being saved again.
                ItemResult.SaveAlreadyMigratedResult(_configuration, stats, contactId, _userId, MessageType.CONTACT);
                return;
            }

            // Create Result
            ItemResultExport result = new ItemResultExport(_configuration, _userId)
            {
                Id = contactId,
                UserId = _userId,
                DetailedType = MessageType.CONTACT.ToString(),
            };

            // A duplicate within this run returns before anything is saved, so the result built
            // above is discarded and no statistic changes.
            if (!_contactIdHashes.Add(contactId))
            {
                return;
            }

            // Starts true so an entry that already exists internally is still reported as a
            // success, with code 201.
            bool success = true;
            try
            {
                if (!ExistsInternal(contactEntry, _userId))
                {
                    // The system group map lets contact creation use ids gathered from groups
                    // processed earlier.
                    InternalContact contact = GMailContact.CreateContact(_configuration, contactEntry, _userId,
                        _systemGroupIds);
                    result.Details = $"Processing Contact: {contact.DisplayName}";
                    success = contact.Save();
                    ++_contactsCount;
                }
                else
                {
                    result.Code = 201;
                    result.Reason = "Already Exists";
                }

                if (success)
                {
                    result.Save(true);
                    ++stats.ContactExportSuccess;
                }
                else
                {
                    // Throwing sends a failed save into the catch below, so failure counting and
                    // the 500 result are recorded in one place.
                    throw new InvalidOperationException("Contact could not be saved");
                }
            }
            catch (Exception ex)
            {
                // Every failure, whether from saving or from the calls above, is recorded as a
                // failed result and the loop goes on to the next entry.
                ++stats.ContactExportFailure;
                result.Code = 500;
                result.Reason = ex.Message;
                result.Save(true);
                _logger.Warn(ex, "Skipping Contact Item");
            }
        }

        /// <summary>
        /// Exports a Google Group
        /// </summary>
        /// <param name="groupEntry">GData ContactGroupEntry</param>
        /// <param name="stats">Use Statistics</param>
        private void ProcessEntry(GroupEntry groupEntry, UserStatistics stats)
        {
            string contactId = GetObjectId(groupEntry);
            _logger.Debug("ContactGroupId: " + contactId);

            if (contactId == null)
            {
                _logger.Warn("ContactId is null");
                return;
            }

            // Check Migration History
            if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, contactId))
            {
                _logger.Debug("ContactId: " + contactId + "  Already Migrated Contact Skipping...");
                ItemResult.SaveAlreadyMigratedResult(_configuration, stats, contactId, _userId, MessageType.BOOK);
                return;
            }

            // Create Result
            ItemResultExport result = new ItemResultExport(_configuration, _userId)
            {
                Id = contactId,
                DetailedType = MessageType.BOOK.ToString()
            };
            // Title may be null, so details are set only when a title exists.
            if (groupEntry.Title != null)
            {
                result.Details = $"Processing Contact: {groupEntry.Title.Text}";
            }

            // Groups use their own set, so a group and a contact never block each other here.
            if (!_groupIdHashes.Add(contactId))
            {
                return;
            }

            bool success = true;
            try
            {
                if (!ExistsInternal(groupEntry, _userId))
                {
                    // Save Address Book Entry so the client can use
                    // them as Select-able Groups.
                    InternalGroup group = GMailContactGroup.CreateGroup(_configuration, groupEntry, _userId);

                    // Only entries carrying a system group are added to the map.
                    if (!string.IsNullOrEmpty(group.SystemGroup))
                    {
                        // The indexer overwrites instead of throwing if the same hash comes up
                        // again.
                        _systemGroupIds[group.Id] = group.SystemGroup;
                    }
                    success = group.Save();
                }
                else
                {
                    // An existing group is not rewritten, but its result is still saved with code
                    // 201 and counted as a success.
                    result.Code = 201;
                    result.Reason = "Already Exists";
                }

                if (success)
                {
                    result.Save(true);
                    ++stats.GroupExportSuccess;
                }
                else
                {
                    // Routes a failed group save into the catch so it is counted as a failure.
                    throw new InvalidOperationException("Group could not be saved");
                }
            }
            catch (Exception ex)
            {
                ++stats.GroupExportFailure;
                result.Code = 500;
                result.Reason = ex.Message;
                result.Save(true);
                _logger.Warn(ex, "Error saving " + contactId + " skipping it...");
            }
        }

        /// <summary>
        /// Returns true if the contact entry already exists.
        /// </summary>
        private bool ExistsInternal(ContactEntry entry, string userId)
        {
            // A temporary contact carrying only the hash id is built just to ask the store whether
            // that id exists.
            InternalContact contact = new InternalContact(_configuration, userId);
            contact.Id = GetObjectId(entry);
            return contact.Exists();
        }

        /// <summary>
        /// Returns true if the group entry already exists.
        /// </summary>
        private bool ExistsInternal(GroupEntry entry, string userId)
        {
            // Same existence check as for contacts, but against stored groups.
            InternalGroup contact = new InternalGroup(_configuration, userId);
            contact.Id = GetObjectId(entry);
            return contact.Exists();
        }

        #endregion
    }
}
