/*
 * Stores and reads user migration items for a configuration through a repository, converts between
 * the UserConfiguration CSV shape and the MigrationItem storage shape, and imports or exports
 * those records as CSV. Most writes pass the current user's id from the user info provider to the
 * repository, and calls that omit a configuration id fall back to the provider's ConfigurationId.
 * An import parses the file, validates string fields and maps each row, then checks the item
 * count, settles each item's password against the stored items, and hands the whole list to the
 * repository. An export reads the stored items, maps them back using the configuration, and writes
 * them to an in-memory UTF-8 CSV stream that is rewound to its start.
 */
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PoweredBy.Domain.UsersExport
{
    public class UserManager : IUserManager
    {
        #region Resources
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IMappingService _mapper;
        #endregion

        public UserManager(IMigrationItemRepository migrationItemRepository, IUserInfoProvider userInfoProvider, IConfigurationProvider configurationProvider, IMappingService mapper)
        {
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _mapper = mapper;
        }

        public void Add(UserConfiguration user, Guid? configurationId = null)
        {
            var migrationItem = _mapper.Map<UserConfiguration, MigrationItem>(user);
            // An explicit configuration id wins; null falls back to the provider's
            // ConfigurationId, so the mapped item is always tied to some configuration before
            // insertion.
            migrationItem.ConfigurationId = configurationId ?? _userInfoProvider.ConfigurationId;
            _migrationItemRepository.Insert(migrationItem, _userInfoProvider.CurrentUser.UserId);
        }

        public void Update(UserConfiguration user, Guid? configurationId = null)
        {
            var migrationItem = _mapper.Map<UserConfiguration, MigrationItem>(user);
            migrationItem.ConfigurationId = configurationId ?? _userInfoProvider.ConfigurationId;
            // Delegates to the MigrationItem overload, so both update paths record the same
            // current user id with the repository call.
            Update(migrationItem);
        }

        public void Update(MigrationItem migrationItem)
        {
            _migrationItemRepository.Update(migrationItem, _userInfoProvider.CurrentUser.UserId);
        }

        public void MigratePropertyChange(List<int> ids, bool migrate)
        {
            _migrationItemRepository.ChangeMigrateFlag(_userInfoProvider.ConfigurationId,
                _userInfoProvider.CurrentUser.UserId, ids, migrate);
        }

        public void MigrateItemPropertyChange(Guid configurationId, List<int> ids, bool selected, string migrateItemType)
        {
            _migrationItemRepository.ChangeImportItemType(configurationId, _userInfoProvider.CurrentUser.UserId, ids, selected, migrateItemType);
        }

        public void MigrationTypeChange(Guid configurationId, List<int> ids, UserType importType, MigrationItemFlags flags)
        {
            _migrationItemRepository.ChangeImportType(configurationId, _userInfoProvider.CurrentUser.UserId, ids, (int)importType, flags);
        }

        public void Delete(Guid configurationId, List<int> ids)
        {
            _migrationItemRepository.DeleteMigrationItems(configurationId, _userInfoProvider.CurrentUser.UserId, ids);
        }

        public List<UserConfiguration> GetAll(Guid? configurationId = null)
        {
            // GetValueOrDefault with an argument returns that argument when the nullable is empty,
            // which gives the same fallback as the ?? used in Add.
            var id = configurationId.GetValueOrDefault(_userInfoProvider.ConfigurationId);
            // The configuration is loaded once and shared by every mapped row, rather than being
            // fetched again for each item.
            var configuration = _configurationProvider.GetConfiguration(id, false);

            return _migrationItemRepository.GetByConfigurationId(id)
                .Select(migrationItem => MapUserConfiguration(configuration, migrationItem)).ToList();
        }

        public List<MigrationItem> GetConfigurationMigrationItems(Guid? configurationId = null)
        {
            var id = configurationId.GetValueOrDefault(_userInfoProvider.ConfigurationId);
            return _migrationItemRepository.GetByConfigurationId(id).ToList();
        }

        public UsersSummary GetSummaryInfo(Guid configurationId)
        {
            var summaryInfo = _migrationItemRepository.GetSummaryInfo(configurationId);
            return new UsersSummary()
            {
                MigrateCount = summaryInfo.MigrateCount,
                TotalCount = summaryInfo.TotalCount,
            };
        }

        public ValidateMigrationItemsResult ValidateMigrationItems(Guid configurationId)
        {
            return _migrationItemRepository.ValidateItems(configurationId);
        }

        /// <summary>
        /// Retrieving data from file and parsing them into list of migration item
        /// </summary>
        /// <param name="location">File location</param>
        /// <returns>List of migration items</returns>
        public List<MigrationItem> GetFromFile(string location)
        {
            // Validation runs on the parsed rows before any mapping and throws on the first bad
            // row, so the caller either gets the full mapped list or nothing.
            var userConfiguration = CsvUtils.ImportUsersFromFile(location);
            ValidateStringFieldValues(userConfiguration);

            return userConfiguration.Select(MapMigrationItem).ToList();
        }

        /// <summary>
        /// Retrieve the data from csv file containing user configurations, and save the records in the database.
        /// </summary>
        /// <param name="configurationId">Id of the configuration.</param>
        /// <param name="location">File location.</param>
        public void ImportFromFile(Guid configurationId, string location)
        {
            var migrationItems = GetFromFile(location);
            // Passing the same count twice with no user type means an empty file always ends in
            // the generic empty-input exception, and a non-empty file always passes.
            ThrowForInvalidImport(migrationItems.Count, migrationItems.Count);

            // Removal is allowed by default; only Google-to-Exchange-Online-archive and
            // Office-to-Exchange-Online-archive configurations switch it off.
            var useMessageChecks = true;
            var configurationService = _configurationProvider.GetConfiguration(configurationId, false);
            if (configurationService.IsGoogleToExchangeOnlineArchive() || configurationService.IsOfficeToExchangeOnlineArchive())
            {
                useMessageChecks = false;
            }

            // Passwords must be settled before the repository call, because the list is handed
            // over with whatever Password values the items carry at that point.
            HandleUsersWithAlreadyImportedPasswords(configurationId, migrationItems);
            _migrationItemRepository.SetMigrationItemsForConfiguration(configurationId, _userInfoProvider.CurrentUser.UserId, migrationItems, overwrite: true, isItemsRemovalAllowed: useMessageChecks);
        }

        /// <summary>
        /// Retrieve the data from csv file containing user configurations, and save the records in the database. <para />
        /// <paramref name="userType"/> is a user type that should be imported.
        /// </summary>
        /// <param name="configurationId">Id of the configuration.</param>
        /// <param name="location">File location.</param>
        /// <param name="userType">User type to be imported.</param>
        /// <exception cref="ConfigurationException">Thrown if no items of the specified type were found.</exception>
        public void ImportFromFile(Guid configurationId, string location, UserType userType)
        {
            ThrowIf.Argument.IsNull(location, nameof(location));
            ThrowIf.Argument.IsNull(userType, nameof(userType));

            var allItems = GetFromFile(location);
            // Rows of other export types are dropped; for example, a file with 5 rows of which 2
            // match userType imports only those 2.
            var migrationItems = allItems.Where(itm => itm.ExportType == userType).ToList();
            // Both counts are passed so the error can tell an empty file apart from a file whose
            // rows are all of another type.
            ThrowForInvalidImport(allItems.Count, migrationItems.Count, userType);
            HandleUsersWithAlreadyImportedPasswords(configurationId, migrationItems);
            _migrationItemRepository.SetMigrationItemsForConfiguration(configurationId, _userInfoProvider.CurrentUser.UserId, migrationItems, overwrite: true, isItemsRemovalAllowed: true);
        }

        /// <summary>
        /// Returns quietly when at least one item was chosen. With none chosen, an empty file or a
        /// missing type gives the generic message; otherwise, for example (3, 0, ActiveDirectory),
        /// the message reports the 3 items and the type's description.
        /// </summary>
        private static void ThrowForInvalidImport(int allItemsCount, int chosenItemsCount, UserType? userType = null)
        {
            if (chosenItemsCount > 0)
            {
                return;
            }

            if (allItemsCount == 0 || !userType.HasValue)
            {
                throw new ConfigurationException(Resource.EmptyInputImportMessage);
            }

            throw new ConfigurationException(
                $"The file contains {allItemsCount} item(s), but none of them are {userType.Value.GetDescription()} objects. " +
                "Please add object items of this type to the file.");
        }

        /// <summary>
        /// Stored items are read once per import and matched in memory; each imported item's
        /// Password is then overwritten in place, and a Provided outcome falls to the default
        /// branch and leaves the file's own password untouched.
        /// </summary>
        private void HandleUsersWithAlreadyImportedPasswords(Guid configurationId, List<MigrationItem> importedItems)
        {
            var existingItems = _migrationItemRepository.GetByConfigurationId(configurationId).ToList();

            foreach (var item in importedItems)
            {
                switch (GetImportedPasswordOutcome(item, existingItems, out var foundItem))
                {
                    case PasswordOutcome.Kept:
                        // foundItem cannot be null here, because Kept is returned only after a
                        // match with a non-empty password has been found.
                        item.Password = foundItem.Password;
                        break;
                    case PasswordOutcome.Generated:
                        item.Password = PasswordGenerator.Generate(10);
                        break;
                    case PasswordOutcome.None:
                        // Cleared to an empty string rather than left null, so non-ActiveDirectory
                        // users without a stored password carry no password.
                        item.Password = string.Empty;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The checks run in order: a non-empty imported password gives Provided; else an exact
        /// match with a non-empty password gives Kept; else non-ActiveDirectory types give None and
        /// ActiveDirectory gives Generated. The out item is null in every case except Kept.
        /// Example: an ActiveDirectory row with a blank password and no usable stored match gives
        /// Generated.
        /// </summary>
        public static PasswordOutcome GetImportedPasswordOutcome(MigrationItem importedItem, List<MigrationItem> existingItems, out MigrationItem existingItem)
        {
            if (!string.IsNullOrEmpty(importedItem.Password))
            {
                existingItem = null;
                return PasswordOutcome.Provided;
            }

            // GetExactMatch may return null, and the null-conditional access treats that the same
            // as a match that has no password.
            existingItem = GetExactMatch(existingItems, importedItem);
            if (!string.IsNullOrEmpty(existingItem?.Password))
            {
                return PasswordOutcome.Kept;
            }

            // Reset so callers never receive a matched item unless its password is actually being
            // kept.
            existingItem = null;
            if (importedItem.ExportType != UserType.ActiveDirectory)
            {
                return PasswordOutcome.None;
            }

            return PasswordOutcome.Generated;
        }

        /// <summary>
        /// Candidates must have the same ExportType and the same ExportName ignoring case. A
        /// candidate whose ImportName also matches is returned at once; otherwise a candidate is
        /// accepted only when it is the sole one. Example: stored rows "jdoe"/"a" and "jdoe"/"b"
        /// with an imported "jdoe"/"c" gives a count of 2, so the result is null, while an imported
        /// "jdoe"/"B" returns the second row.
        /// </summary>
        private static MigrationItem GetExactMatch(List<MigrationItem> existingItems, MigrationItem importedItem)
        {
            var matchCount = 0;
            MigrationItem match = null;
            foreach (var existingItem in existingItems)
            {
                if (existingItem.ExportType != importedItem.ExportType ||
                    !string.Equals(existingItem.ExportName, importedItem.ExportName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (string.Equals(existingItem.ImportName, importedItem.ImportName, StringComparison.OrdinalIgnoreCase))
                {
                    return existingItem;
                }

                matchCount++;
                match = existingItem;
            }

            // Zero candidates, or more than one ambiguous candidate, both yield null, so a
            // password is never copied from a guessed row.
            if (matchCount != 1)
            {
                return null;
            }

            return match;
        }

        /// <summary>
        /// Retrieve data from database and save it in csv file. 
        /// </summary>
        /// <returns>Memory stream containing the saved data.</returns>
        public Stream ExportToFile()
        {
            // The provider's current ConfigurationId is used both to load the configuration and to
            // read its items.
            var configuration = _configurationProvider.GetConfiguration(_userInfoProvider.ConfigurationId, false);
            var userConfigurations = GetConfigurationMigrationItems(_userInfoProvider.ConfigurationId).Select(item =>
                MapUserConfiguration(configuration, item)).ToList();

            return SaveDataFile(userConfigurations);
        }

        public Stream ExportToFile(Configuration configuration, Guid configurationId)
        {
            // The configuration argument is used only to map the rows, while the items themselves
            // are read by configurationId.
            var userData = GetConfigurationMigrationItems(configurationId).Select(item =>
                MapUserConfiguration(configuration, item)).ToList();
            return SaveDataFile(userData);
        }

        public Stream ExportSample()
        {
            // Two fixed ActiveDirectory rows show the expected columns and different Process flag
            // combinations for a downloadable template.
            var data = new List<UserConfiguration>
            {
                new UserConfiguration
                {
                    ProcessUser = true,
                    ExportObjectType = UserType.ActiveDirectory,
                    ObjectType = UserType.ActiveDirectory,
                    ExportName = "johnnydoe",
                    ImportName = "johnnydoe",
                    GivenName = "John",
                    FamilyName = "Doe",
                    ProcessMail = true,
                    ProcessContacts = false,
                    ProcessCalendar = false,
                    ProcessDocuments = true,
                    ProcessSites = false,
                    ProcessTasks = false,
                    ProcessNotes = false,
                    ProcessChannels = false,
                    ProcessLinksParser = false
                },
                new UserConfiguration
                {
                    ProcessUser = true,
                    ExportObjectType = UserType.ActiveDirectory,
                    ObjectType = UserType.ActiveDirectory,
                    ExportName = "sally.smith",
                    ImportName = "sally.smith",
                    GivenName = "John",
                    FamilyName = "Snow",
                    ProcessMail = true,
                    ProcessContacts = false,
                    ProcessCalendar = true,
                    ProcessDocuments = true,
                    ProcessSites = false,
                    ProcessTasks = true,
                    ProcessNotes = false,
                    ProcessChannels = false,
                    ProcessLinksParser = false
                }
            };

            return SaveDataFile(data);
        }

        /// <summary>
        /// Sets priority to migration item
        /// </summary>
        /// <param name="configurationId">Configuration Id</param>
        /// <param name="id">Migration Item Id</param>
        /// <param name="isPriority">Priority property new value</param>
        public void SetPriority(Guid configurationId, int id, bool isPriority)
        {
            _migrationItemRepository.SetPriority(configurationId, _userInfoProvider.CurrentUser.UserId, id, isPriority);
        }

        #region private
        /// <summary>
        /// A row is rejected when AreStringFieldValuesInvalid returns true. The exception names
        /// that row's ImportName and includes the error text that method supplies, and an empty
        /// list passes without error.
        /// </summary>
        private void ValidateStringFieldValues(List<UserConfiguration> usersData)
        {
            string error = null;
            foreach (var data in usersData)
            {
                if (!data.AreStringFieldValuesInvalid(out error))
                {
                    continue;
                }

                throw new InvalidDataValueException($"{data.ImportName} contains invalid fields. {error} Please correct file and re-import.");
            }
        }

        private Stream SaveDataFile(List<UserConfiguration> data)
        {
            // The stream is not disposed here; the caller owns it and reads the CSV from it.
            var memoryStream = new MemoryStream();
            const int bufferSize = 1024;
            // leaveOpen true on the StreamWriter keeps memoryStream open after the writers are
            // disposed, which the return value depends on. Encoding.UTF8 also makes the writer
            // emit a byte-order mark at the start.
            using (var sw = new StreamWriter(memoryStream, Encoding.UTF8, bufferSize, true))
            using (var csvFileWriter = new CsvHelper.CsvWriter(sw, GetCsvConfiguration(), false))
            {
                csvFileWriter.WriteRecords(data);
                // The writer is flushed so its buffered text reaches the stream, and the stream is
                // then rewound so the caller reads from the first byte.
                sw.Flush();
                memoryStream.Position = 0;
            }

            return memoryStream;
        }

        /// <summary>
        /// Some pairings are not name-for-name: Name becomes GivenName, Description becomes
        /// FamilyName, Drive becomes ProcessDocuments, Migrate becomes ProcessUser and Priority
        /// becomes IsPriority. The configuration is passed to the UserConfiguration constructor.
        /// </summary>
        public static UserConfiguration MapUserConfiguration(Configuration configuration, MigrationItem migrationItem)
        {
            return new UserConfiguration(configuration)
            {
                NodeId = migrationItem.IdField,
                ExportObjectType = migrationItem.ExportType,
                ObjectType = migrationItem.ImportType,
                ExportName = migrationItem.ExportName,
                ImportName = migrationItem.ImportName,
                Password = migrationItem.Password,
                GivenName = migrationItem.Name,
                FamilyName = migrationItem.Description,
                DocumentsPath = migrationItem.DocumentsPath,
                DocumentsDestinationPath = migrationItem.DocumentsDestinationPath,
                ArchivePath = migrationItem.ArchivePath,
                ProcessCalendar = migrationItem.Calendar,
                ProcessContacts = migrationItem.Contacts,
                ProcessMail = migrationItem.Mail,
                ProcessSites = migrationItem.Sites,
                ProcessChannels = migrationItem.Channels,
                ProcessTasks = migrationItem.Tasks,
                ProcessDocuments = migrationItem.Drive,
                ProcessUser = migrationItem.Migrate,
                ProcessNotes = migrationItem.Notes,
                ObjectRef = migrationItem.ObjectRef,
                ImportObjectRef = migrationItem.ImportObjectRef,
                IsPriority = migrationItem.Priority,
                ProcessLinksParser = migrationItem.LinksParser
            };
        }

        /// <summary>
        /// Invariant culture keeps number and date formatting independent of the server locale, and
        /// the delimiter comes from Constants.CsvDelimiter.
        /// </summary>
        private static CsvHelper.Configuration.CsvConfiguration GetCsvConfiguration()
        {
            return new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                Delimiter = Constants.CsvDelimiter
            };
        }

        /// <summary>
        /// Wrapped as an instance method so it can be passed as a method group to Select in
        /// GetFromFile.
        /// </summary>
        private MigrationItem MapMigrationItem(UserConfiguration configuration)
        {
            return _mapper.Map<UserConfiguration, MigrationItem>(configuration);
        }

        #endregion
    }
}
