/*
 * Holds the Google service clients for one user and runs connection checks against each Google
 * workload. The clients are supplied from outside through internal setters and read later by the
 * Test methods, so they must be set before the tests that use them. The admin service backs the
 * user, group and calendar checks, the settings service backs the POP check, and the people
 * service backs the contacts check. The other checks build their own exporter or service from the
 * configuration and an email address, and a failed call throws out of the test.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.GData.Client;
using System;

using mireza.Migration.Google.PeopleApi;
using mireza.Migration.Google.Export;
using Google.GData.Client.ResumableUpload;
using System.Net.Http;

namespace mireza.Migration.Google
{
    public abstract class GMailMigratorBase
        : UserExporterBase
    {
        private string _userEmail;
        private string _testDomain;
        /// <summary>
        /// These fields are internal, so code in the same assembly can read them directly as well
        /// as through the Get and Set methods.
        /// </summary>
        internal GoogleMailService mailService;
        internal IGooglePeopleServiceWrapper peopleService;
        internal GMailSettingsService gmailSettingsService;
        internal GoogleAdminService adminService;

        protected GMailMigratorBase(Configuration configuration)
            : base(configuration)
        {
        }

        public string UserEmail
        {
            get { return this._userEmail; }
            set { this._userEmail = value; }
        }

        public string TestDomain
        {
            get { return this._testDomain; }
            set { this._testDomain = value; }
        }

        internal GoogleMailService GetMailService()
        {
            return this.mailService;
        }

        internal void SetMailService(GoogleMailService value)
        {
            this.mailService = value;
        }

        internal IGooglePeopleServiceWrapper GetPeopleService()
        {
            return this.peopleService;
        }

        internal void SetPeopleService(IGooglePeopleServiceWrapper value)
        {
            this.peopleService = value;
        }

        internal GMailSettingsService GetGmailSettingsService()
        {
            return this.gmailSettingsService;
        }

        internal void SetGmailSettingsService(GMailSettingsService value)
        {
            this.gmailSettingsService = value;
        }

        internal GoogleAdminService GetAdminService()
        {
            return this.adminService;
        }

        internal void SetAdminService(GoogleAdminService value)
        {
            this.adminService = value;
        }

        /// <summary>
        /// Builds a new user configuration on each call, with only ExportName set to UserEmail.
        /// </summary>
        private UserConfiguration GetUser()
        {
            return new UserConfiguration(this._configuration)
            {
                ExportName = this.UserEmail,
            };
        }

        public void TestUserService()
        {
            this.adminService.TestUsers();
        }

        public void TestGroupService()
        {
            this.adminService.TestGroups();
        }

        public void TestSettingsService()
        {
            // Reads the POP settings for UserEmail and discards the result. The call only has to
            // succeed.
            this.gmailSettingsService.GetPop(this.UserEmail);
        }

        public void TestContactsService()
        {
            ContactsExporter contactExporter =
                new ContactsExporter(this._configuration, this.GetUser(), peopleService);

            contactExporter.TestConnection();
        }

        /// <summary>
        /// Unlike GetUser, this check sets ImportName rather than ExportName and passes the admin
        /// service along.
        /// </summary>
        public void TestCalendarService(bool export)
        {
            GoogleCalendarImporter calendarImporter =
                new GoogleCalendarImporter(
                    this._configuration, new UserConfiguration(this._configuration) { ImportName = this.UserEmail }, this.adminService);

            calendarImporter.RefreshCalendarList(export);
        }

        public void TestDriveService(bool export)
        {
            // The Drive exporter is built with null for the collaborators it does not need for
            // this check. The using block disposes it afterwards.
            using (DriveDocumentExporter driveExporter =
                            new DriveDocumentExporter(
                                    this._configuration,
                                    this.GetUser(),
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    export,
                                    this.GetFailedItemManager()))
            {
                driveExporter.VerifyDriveAccess(export);
            }
        }

        /// <summary>
        /// Docs, Sheets and Slides files are read and written through the Drive API (exported and
        /// uploaded as Drive files), so their checks are the Drive access check.
        /// </summary>
        public void TestDocsService(bool export) => this.TestDriveService(export);

        /// <summary>
        /// Sheets and Slides use the same Drive access check as Docs.
        /// </summary>
        public void TestSheetsService(bool export) => this.TestDriveService(export);

        public void TestSlidesService(bool export) => this.TestDriveService(export);

        public void TestTasksService(bool export)
        {
            // Only the export flag and the user are needed to check task list access, so the third
            // argument is null.
            global::GoogleTaskExporter tasksExporter =
                new global::GoogleTaskExporter(
                    this._configuration, this.GetUser(), null, export);

            tasksExporter.CheckTaskListAccess();
        }

        public void TestResourceCalendarService(
            string emailAddress,
            bool export)
        {
            GoogleCalendarResourceService calendarResourceService =
                new GoogleCalendarResourceService(
                    this._configuration,
                    emailAddress,
                    export);

            calendarResourceService.CheckCalendarAccess();
        }

        /// <summary>
        /// Builds OAuth parameters with the Drive scope for the given address. The check consists
        /// of obtaining a service-account token when none is usable.
        /// </summary>
        public void TestEmailIndividual(string emailAddress)
        {
            // Setup Google API access
            OAuth2Parameters parameters =
                ServiceBase.BuildAuthParameters(
                    this._configuration, emailAddress, false, global::Google.Apis.Drive.v2.DriveService.Scope.Drive);

            // Example: a token that is present and whose expiry is still in the future skips the
            // request. A missing or expired token triggers it.
            if (String.IsNullOrEmpty(parameters.AccessToken)
                || DateTime.UtcNow >= parameters.TokenExpiry)
            {
                GoogleTokenHelper tokenHelper =
                    new GoogleTokenHelper(
                        this._configuration, Direction.Import);
                OAuthUtil.GetServiceAccountAccessToken(
                    parameters,
                    tokenHelper.OAuth2TokenIssued);
            }
        }

        public void TestEmailGMailApi(
            string emailAddress,
            bool export)
        {
            // The second argument is the name part of the address, taken from the email address
            // itself.
            GoogleMailService googleMailService =
                new GoogleMailService(this._configuration, emailAddress, StringUtil.GetEmailNamePart(emailAddress));

            googleMailService.TestGMailApi(export);
        }

        /// <summary>
        /// Same token check as TestEmailIndividual, but with the group settings scope.
        /// </summary>
        public void TestEmailGroups(string emailAddress)
        {
            // Setup Google API access
            OAuth2Parameters parameters =
                ServiceBase.BuildAuthParameters(
                    this._configuration, emailAddress, false, global::Google.Apis.Groupssettings.v1.GroupssettingsService.Scope.AppsGroupsSettings);

            if (String.IsNullOrEmpty(parameters.AccessToken)
                || DateTime.UtcNow >= parameters.TokenExpiry)
            {
                GoogleTokenHelper tokenHelper =
                    new GoogleTokenHelper(
                        this._configuration, Direction.Import);
                OAuthUtil.GetServiceAccountAccessToken(
                    parameters,
                    tokenHelper.OAuth2TokenIssued);
            }
        }

        /// <summary>
        /// Signs in to the user's Gmail over IMAP (XOAUTH2, as the IMAP export does) and lists the
        /// folders; a failed sign-in throws.
        /// </summary>
        public void TestImapConnection()
        {
            // A fresh statistics object is passed because the connection test records nothing the
            // caller reads.
            var imapExporter = new GMailImapExporter(this._configuration, this.GetUser(), new UserStatistics(), null);
            imapExporter.TestConnection();
        }

        public void TestSpacesService(bool export)
        {
            UserConfiguration user = this.GetUser();
            // GetUser sets only ExportName, so the spaces exporter gets the same address as
            // ImportName when none is present.
            if (String.IsNullOrEmpty(user.ImportName))
            {
                user.ImportName = user.ExportName;
            }
            GoogleSpacesExporter spacesExporter =
                 new GoogleSpacesExporter(this._configuration, user, export);

            spacesExporter.TestConnection();
        }
    }
}
