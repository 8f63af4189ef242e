namespace mireza.Migration.Google
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Google.Apis.PeopleService.v1.Data;
    using mireza.Common;
    using mireza.Migration.Core;
    using mireza.Migration.Google.PeopleApi;
    using NLog;

    /// <summary>
    /// Prepares a contact import: the contact groups that the stored contacts belong to (their
    /// group memberships and, when address book groups are on, their address books) are created
    /// in the user's Google contacts when missing, each tagged with its mapping id, so that
    /// GoogleContactImporter finds them when it assigns the contacts to groups.
    /// </summary>
    public class ContactsBatchImporter
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ContactsBatchImporter));

        private readonly Configuration _configuration;
        private readonly UserConfiguration _user;
        private readonly IGooglePeopleServiceWrapper _peopleService;

        public ContactsBatchImporter(Configuration configuration, UserConfiguration user, IGooglePeopleServiceWrapper peopleService)
        {
            _configuration = configuration;
            _user = user;
            _peopleService = peopleService;
        }

        public void PrepareMigration(IUserStatistics statistics)
        {
            string userId = _user.ImportName;

            // mapping id -> group name, in the order the groups are first seen
            var wanted = new Dictionary<string, string>();

            var members = DbAccessFactory.Create(_configuration, typeof(InternalGroupMember), userId, true)
                .GetEntries(nameof(InternalGroupMember.UserId), userId);
            foreach (var entry in members)
            {
                var member = new InternalGroupMember(_configuration, userId);
                if (member.Load(entry.Id) && !string.IsNullOrEmpty(member.GroupId) && !wanted.ContainsKey(member.GroupId))
                {
                    wanted[member.GroupId] = string.IsNullOrEmpty(member.GroupName) ? member.GroupId : member.GroupName;
                }
            }

            if (_configuration.CreateAddressBookGroups)
            {
                var addressBooks = DbAccessFactory.Create(_configuration, typeof(InternalAddressBook), userId, true)
                    .GetEntries(nameof(InternalAddressBook.UserId), userId);
                foreach (var entry in addressBooks)
                {
                    var book = new InternalAddressBook(_configuration, userId);
                    book.Load(entry.Id);
                    if (book.Name != Constants.SYSTEM_ADDRESS_BOOK_NAME && !string.IsNullOrEmpty(book.Id) && !wanted.ContainsKey(book.Id))
                    {
                        wanted[book.Id] = book.Name;
                    }
                }
            }

            if (wanted.Count == 0)
            {
                return;
            }

            var existing = new HashSet<string>();
            foreach (var group in _peopleService.GetContactGroups() ?? new List<ContactGroup>())
            {
                var mappingId = group.ClientData?.FirstOrDefault(x => x.Key == Constants.MAPPING_ID_OBJECT_ID)?.Value;
                if (!string.IsNullOrEmpty(mappingId))
                {
                    existing.Add(mappingId);
                }
            }

            foreach (var pair in wanted.Where(p => !existing.Contains(p.Key)))
            {
                Logger.Debug("Creating contact group {0} ({1}) for {2}", pair.Value, pair.Key, userId);
                _peopleService.CreateContactGroup(new ContactGroup
                {
                    Name = pair.Value,
                    ClientData = new List<GroupClientData> { new GroupClientData { Key = Constants.MAPPING_ID_OBJECT_ID, Value = pair.Key } }
                });
            }
        }
    }
}
