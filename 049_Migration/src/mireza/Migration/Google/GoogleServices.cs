/*
 * Static creators that turn a service account email, a credential file path and the user to act as
 * into ready Google API client objects. Each one builds the OAuth scope string for its API,
 * joining several scopes with spaces. It passes that string and the other values to
 * GetInitializer, inherited from GoogleBaseService, and wraps the returned initializer in the
 * matching client class. The creators take certificatePath before userEmail, but GetInitializer
 * receives userEmail before certificatePath, so the argument order differs between the two.
 * GoogleServiceFactory calls these creators and caches what they return; nothing here keeps state
 * between calls.
 */
using Google.Apis.Calendar.v3;
using Google.Apis.Drive.v2;
using Google.Apis.Gmail.v1;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Storage.v1;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Tasks.v1;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth;
using Google.Apis.Vault.v1;
using Google.Apis.Licensing.v1;
using Google.Apis.PeopleService.v1;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.Forms.v1;
using NLog;
using Google.Cloud.Storage.V1;
using mireza.Migration.Core.MaaS;
using StorageClient = Google.Cloud.Storage.V1.StorageClient;
using mireza.Common;
using Google.GData.Client;
using System.IO;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Creates standard Google API service clients for impersonated users using
    /// a service account.
    /// </summary>
    public class GoogleServices : GoogleBaseService
    {
        /// <summary>
        /// Google Servcies Configuration.
        /// </summary>
        /// <param name="configuration"></param>
        public GoogleServices(Configuration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Get a DriveService for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/drive and https://www.googleapis.com/auth/drive.appdata</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <param name="adminPermission"></param>
        /// <returns></returns>
        public static DriveService GetDriveService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail,
            bool isExport,
            AdminPermissionType adminPermission)
        {
            // Drive and DriveAppdata are joined with a space. Drive passes true as the extra flag
            // and is the only creator that forwards the caller's AdminPermissionType.
            return new DriveService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              $"{DriveService.Scope.Drive} {DriveService.Scope.DriveAppdata}", // for app data
              isExport, true,adminPermission));
        }

        /// <summary>
        /// Get a Calendar Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/calendar</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static CalendarService GetCalendarService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Single calendar scope. The extra flag is true, as for Drive, Tasks, Directory and
            // CalendarResource, and no admin permission argument is passed.
            return new CalendarService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              CalendarService.Scope.Calendar,
              isExport, true));
        }

        /// <summary>
        /// Get a Tasks Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/tasks</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static TasksService GetTasksService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Single tasks scope, with the same argument shape as the calendar creator.
            return new TasksService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              TasksService.Scope.Tasks,
              isExport, true));
        }

        /// <summary>
        /// Get a Directory Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/admin.directory.user and https://www.googleapis.com/auth/admin.directory.group</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static DirectoryService GetDirectoryService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // we require Admin Permissions for Directory user/group calls
            return new DirectoryService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
             $"{DirectoryService.Scope.AdminDirectoryUser} {DirectoryService.Scope.AdminDirectoryGroup}",
              isExport, true, AdminPermissionType.Full));
        }

        /// <summary>
        /// Get a Directory Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/admin.directory.resource.calendar</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static DirectoryService GetCalendarResourceService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Only the calendar resource scope is requested and no admin permission is passed.
            // GetDirectoryService, by contrast, asks for AdminPermissionType.Full together with
            // the user and group scopes.
            return new DirectoryService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              DirectoryService.Scope.AdminDirectoryResourceCalendar,
              isExport, true));
        }

        /// <summary>
        /// Get a Gmail Service for a given Service user.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static GmailService GetGmailService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Scopes come from GetMailScopes, so they depend on the configuration and on the
            // direction. The argument list stops after isExport, leaving every later
            // GetInitializer parameter at its default.
            return new GmailService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              GetMailScopes(configuration, isExport), isExport));
        }


        /// <summary>
        /// Get a Gmail Settings Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/gmail.settings.basic</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <param name="useGmailSettingsSharingScope">Use the GmailSettingsSharing Scope, which is applicable for Forwarding-Settings</param>
        /// <returns></returns>
        public static GmailService GetGmailSettingsService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail,
            bool isExport, bool useGmailSettingsSharingScope)
        {
            // Exactly one settings scope is requested: GmailSettingsSharing when the flag is true,
            // otherwise GmailSettingsBasic.
            string scope = useGmailSettingsSharingScope ? GmailService.Scope.GmailSettingsSharing :
                GmailService.Scope.GmailSettingsBasic;

            // Same short argument list as GetGmailService, with no extra flag.
            return new GmailService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              scope, isExport));
        }

        /// <summary>
        /// Returns a Storage Service.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/devstorage.read_write</c>
        /// </para>
        /// </summary>
        /// <param name="isExport"></param>
        /// <param name="accessStorageAsUser">If True, then the Google Account is used as Account to access the Google Storage.</param>
        /// <returns></returns>
        public static StorageService GetStorageService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport,
            bool accessStorageAsUser)
        {
            // The flag chooses the scope: DevstorageReadWrite for true, CloudPlatform for false.
            // GoogleServiceFactory.Storage passes true; TakeoutStorage and GoogleCloudStorage pass
            // false.
            string scope = accessStorageAsUser ? StorageService.Scope.DevstorageReadWrite : StorageService.Scope.CloudPlatform;

            // accessStorageAsUser also goes to GetInitializer in the slot where most other
            // creators pass true, so one flag affects both the scope and that argument. The
            // initializer is kept in a variable because the next statement may prepare it further
            // before the StorageService is built.
            var initializer = GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath, scope,
              isExport, accessStorageAsUser);
            // GOOGLE_STANDIN_ROOT (or the app setting GoogleStandInRoot) points Cloud Storage at the stand-in's folder on this machine.
            return new StorageService(global::Google.Apis.LocalStandIn.StandInStorage.Configured ? global::Google.Apis.LocalStandIn.StandInStorage.Prepare(initializer) : initializer);
        }

        /// <summary>
        /// Get a Google Vault service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/ediscovery and https://www.googleapis.com/auth/ediscovery.readonly</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static VaultService GetVaultService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Both eDiscovery scopes, joined with a space; nothing is passed after isExport.
            return new VaultService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              $"{VaultService.Scope.Ediscovery} {VaultService.Scope.EdiscoveryReadonly}",
              isExport));
        }


        /// <summary>
        /// Get a Google Licensing service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/apps.licensing</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static LicensingService GetLicensingService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // A single licensing scope inside an interpolated string, which yields the same text
            // as the constant itself.
            return new LicensingService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              $"{LicensingService.Scope.AppsLicensing}",
              isExport));
        }


        /// <summary>
        /// Get a Google People service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/directory.readonly
        ///  otherContacts      
        ///  otherContacts.readonly
        ///  contacts
        ///  contacts.readonly
        ///  userinfo.email
        ///  userinfo.profile
        ///  user.emails.read `,
        ///  'user.addresses.read`,
        ///  '`user.organization.read`,
        ///  '`user.phonenumbers.read`,"
        ///  '`user.emails.write`,
        ///  '`user.addresses.write`,
        ///  '`user.organization.write`,
        ///  '`user.phonenumbers.write`"</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static PeopleServiceService GetPeopleService(
            Configuration configuration,
            string serviceEmail, string certificatePath, string userEmail, bool isExport)
        {
            // Twelve People API scopes: read-only contacts, directory and other contacts, then
            // full contacts, then read and write for emails, addresses, organization and phone
            // numbers. Each piece ends with a space, so the joined string also ends with one.
            return new PeopleServiceService(GetInitializer(configuration,
                serviceEmail, userEmail, certificatePath,
                $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.ContactsReadonly)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.DirectoryReadonly)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.ContactsOtherReadonly)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.Contacts)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserEmailsRead)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserAddressesRead)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserOrganizationRead)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserPhonenumbersRead)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserEmailsWrite)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserAddressesWrite)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserOrganizationWrite)} " +
                    $"{(global::Google.Apis.PeopleService.v1.PeopleServiceService.Scope.UserPhonenumbersWrite)} "
                    ,
              isExport));
        }

        /// <summary>
        /// Get a Google Hangouts Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/chat.spaces, https://www.googleapis.com/auth/chat.messages</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <param name="isBot"></param>
        /// <returns></returns>
        public static HangoutsChatService GetHangoutsService(
            Configuration configuration, string serviceEmail,
            string certificatePath, string userEmail, bool isExport, bool isBot = false)
        {
            // Both branches share ChatBot, ChatSpaces, ChatAdminSpaces and ChatAdminMemberships.
            // The bot branch adds ChatDelete and the other adds ChatMessagesReadonly. Example:
            // isBot false yields five scopes, the last being ChatMessagesReadonly.
            string scope = isBot ? $"{HangoutsChatService.Scope.ChatBot} {HangoutsChatService.Scope.ChatSpaces} " +
                    $"{HangoutsChatService.Scope.ChatAdminSpaces} {HangoutsChatService.Scope.ChatAdminMemberships}" +
                    $" {HangoutsChatService.Scope.ChatDelete}" : $"{HangoutsChatService.Scope.ChatBot} {HangoutsChatService.Scope.ChatSpaces} " +
                    $"{HangoutsChatService.Scope.ChatAdminSpaces} {HangoutsChatService.Scope.ChatAdminMemberships}" +
                    $" {HangoutsChatService.Scope.ChatMessagesReadonly}";
            // isBot affects only the scope string; GetInitializer gets the same remaining
            // arguments either way.
            return new HangoutsChatService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              scope,
              isExport));
        }

        /// <summary>
        /// Get a Google Forms Service for a given Service user.
        /// <para>Note: Service Account must have these DWD
        /// <c>https://www.googleapis.com/auth/forms.body, https://www.googleapis.com/auth/forms.responses.readonly,
        /// https://www.googleapis.com/auth/drive.readonly, https://www.googleapis.com/auth/drive.file</c>
        /// </para>
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="serviceEmail"></param>
        /// <param name="certificatePath"></param>
        /// <param name="userEmail"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public static FormsService GetFormsService(
          Configuration configuration, string serviceEmail,
          string certificatePath, string userEmail, bool isExport)
        {
            // Four scopes written as literal strings instead of FormsService.Scope constants: form
            // body, read-only form responses, read-only Drive and per-file Drive access. The $@
            // prefix changes nothing, since the string has no placeholders or escapes.
            string scope = $@"https://www.googleapis.com/auth/forms.body https://www.googleapis.com/auth/forms.responses.readonly https://www.googleapis.com/auth/drive.readonly https://www.googleapis.com/auth/drive.file";
            // Same argument shape as the Vault, Licensing, People and Chat creators, with nothing
            // after isExport.
            return new FormsService(GetInitializer(configuration,
              serviceEmail, userEmail, certificatePath,
              scope,
              isExport));
        }
    }
}
