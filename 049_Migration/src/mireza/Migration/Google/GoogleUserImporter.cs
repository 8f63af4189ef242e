/*
 * Import-side counterpart for one Google Workspace user: the constructor resolves the import
 * address and builds the mail, settings, admin and people services against the import domain. The
 * internal methods import calendars, tasks, contacts, group mappings and system groups one at a
 * time, each reporting its progress to the statistics it is given. ProcessAccount does nothing and
 * failed-item retries are not supported. One group importer is created lazily and shared across
 * calls.
 */
namespace mireza.Migration.Google
{
    using System;
    using mireza.Migration.Core;
    using mireza.Migration.Core.Enums;
    using mireza.Migration.Google.PeopleApi;

    /// <summary>
    ///     Handles Google User Migration
    /// </summary>
    public class GoogleUserImporter : GMailMigratorBase
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(GoogleUserImporter));
        /// <summary>
        /// Created on the first GetSystemGroupHandler call with that call's statistics, then
        /// reused.
        /// </summary>
        private GoogleGroupImporter _groupImporter;

        private string _importName;

        private bool _isEnabled = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GoogleUserImporter" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="user">The user.</param>
        public GoogleUserImporter(Configuration configuration, UserConfiguration user)
            : base(configuration)
        {
            // With a null user no services are built, so InitTests or SetupServices must be called
            // before the importer is used.
            if (user != null)
            {
                _user = user;
                _importName = user.ImportName;
                UserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Import);
                SetupServices(user.ObjectType.Equals(UserType.Resource));
            }
        }

        internal bool IsEnabled()
        {
            return _isEnabled;
        }

        /// <summary>
        /// Builds the import-side services from UserEmail and _importName, so both need to be set
        /// beforehand. Setting MaxServicePoints changes the limit for the whole process.
        /// </summary>
        public void SetupServices(bool isResource)
        {
            mailService = new GoogleMailService(_configuration, _configuration.GMailAdminName, UserEmail, _importName, Direction.Import);
            gmailSettingsService = new GMailSettingsService(_configuration, false);
            adminService = GoogleAdminServiceFactory.GetAdminService(
                _configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false);

            peopleService = new GooglePeopleServiceWrapper(_configuration, UserEmail, false);

            System.Net.ServicePointManager.MaxServicePoints = 100;
        }

        public void InitTests()
        {
            TestDomain = _configuration.GMailDomain;
            // Creates a fresh user configuration that holds only the test account's import name.
            _user = new UserConfiguration(_configuration) { ImportName = _configuration.GMailTestName };
            _importName = _user.ImportName;
            UserEmail = _configuration.GMailTestName;
            SetupServices(false);
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
        }

        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        internal void ChangeFirstLoginPassword()
        {
            // Skip set, when group or resource calendar user object.
            if (_configuration.ChangePasswordFirstLogin && _user.ObjectType == UserType.User)
            {
                // Builds a new admin service for this call instead of using the adminService
                // field.
                GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false)
                    .UpdateUser(_user.ImportName, true);
            }
        }

        internal void ImportCalendars(IUserStatistics statistics)
        {
            if (_user.ProcessCalendar)
            {
                statistics.UpdateStatus("Processing calendar items.", MigrationState.InProgress);
                _logger.Info("Creating Calendar...");
                IGoogleCalendarImporter calendarImporter = new GoogleCalendarImporter(_configuration, _user, adminService);
                // User accounts get their calendars created before their events are processed.
                // Resource accounts only get the resource calendar, and other object types get
                // nothing.
                if (_user.ObjectType == UserType.User)
                {
                    calendarImporter.CreateCalendars(statistics);
                    statistics.UpdateStatus("Processing calendar item events.", MigrationState.InProgress);
                    calendarImporter.ProcessCalendars(statistics);
                }
                else if (_user.ObjectType == UserType.Resource)
                {
                    statistics.UpdateStatus("Processing calendar item events.", MigrationState.InProgress);
                    calendarImporter.ProcessResourceCalendar(statistics);
                }
            }
        }

        internal void ImportTasks(IUserStatistics statistics)
        {
            if (_user.ProcessTasks)
            {
                var importer = new GoogleTaskImporter(_configuration, _user);
                statistics.UpdateStatus("Processing task items.", MigrationState.InProgress);
                _logger.Info("Creating Tasks...");
                importer.ImportAll(statistics);
            }
        }

        internal void ImportDirectoryContacts(IUserStatistics statistics)
        {
            statistics.UpdateStatus("Creating contact items.", MigrationState.InProgress);
            _logger.Info("Creating contact items.");
            var contactsSaver = new GoogleContactImporter(_configuration, _user, peopleService);
            contactsSaver.ImportContacts(statistics, Core.InternalContact.ContactType.Personal, true);
        }

        internal void ImportContacts(IUserStatistics statistics, bool appendMode)
        {
            // Append mode skips the ProcessContacts flag and the batch preparation, and imports
            // directly with the final argument set to true.
            if (appendMode)
            {
               ImportDirectoryContacts(statistics);

                return;
            }

            if (_user.ProcessContacts)
            {
                statistics.UpdateStatus("Getting contact items.", MigrationState.InProgress);
                _logger.Info("Getting Contacts...");
                var batchImporter = new ContactsBatchImporter(_configuration, _user, peopleService);
                // The batch preparation runs before the contacts are saved.
                batchImporter.PrepareMigration(statistics);

                statistics.UpdateStatus("Creating contact items.", MigrationState.InProgress);
                _logger.Info("Creating Contacts...");
                var contactsSaver = new GoogleContactImporter(_configuration, _user, peopleService);
                contactsSaver.ImportContacts(statistics, Core.InternalContact.ContactType.Personal, false);
            }
        }

        internal void ImportGroups(IUserStatistics statistics)
        {
            statistics.UpdateStatus("Processing group mappings.", MigrationState.InProgress);
            _logger.Info("Setting Groups...");
            var groupsMigator = new UserSettingsMigrator(_configuration, _user.ImportName, gmailSettingsService, adminService);
            groupsMigator.MigrateUserSettings(statistics, _user, UserEmail);
        }

        internal void ImportSystemGroup(UserStatistics statistics, InternalSystemGroup internalSystemGroup)
        {
            GetSystemGroupHandler(statistics).SyncGroupMembers(internalSystemGroup);
        }

        internal GoogleGroupImporter GetSystemGroupHandler(IUserStatistics statistics)
        {
            // Lazy creation means that later statistics arguments are ignored once the importer
            // exists.
            if (_groupImporter == null)
            {
                _groupImporter = new GoogleGroupImporter(_configuration, statistics, _user);
            }

            return _groupImporter;
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }
    }
}
