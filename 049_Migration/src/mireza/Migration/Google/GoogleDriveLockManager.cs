using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using Google.Apis.Requests;
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Google.Apis.Auth.OAuth2;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Serialises imports of the same document across machines by creating a file named after the
    /// lock in a user's Drive root and keeping it only while it is the single file with that title.
    /// </summary>
    public class GoogleDriveLockManager : GlobalLockManager
    {
        private static readonly Logger Logger = LogManager.GetLogger("GoogleDriveLockManager");

        private readonly GoogleServiceFactory serviceFactory;

        private readonly string userId;

        private readonly bool supports_teamdrives;
        private readonly Configuration configuration;

        /// <summary>
        /// Sorted list of all User that could be selected as singleton lock owner.
        /// </summary>
        private List<string> userAddressMap;

        private readonly IUserDriveChecker userDriveChecker;

        /// <summary>
        /// List of all User that could be selected as singleton lock owner.
        /// </summary>
        private HashSet<string> lockOwnerAdresses;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleDriveLockManager" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="serviceFactory">The service factory.</param>
        /// <param name="userAddressMap"></param>
        /// <param name="userId">The user id used for the lock documents.</param>
        /// <param name="supportsTeamDrives"></param>
        /// <param name="userDriveChecker"></param>
        public GoogleDriveLockManager(Configuration configuration, GoogleServiceFactory serviceFactory, HashSet<string> userAddressMap,
            string userId, bool supportsTeamDrives, IUserDriveChecker userDriveChecker)
        {
            this.userId = userId;
            this.configuration = configuration;

            this.serviceFactory = serviceFactory;

            this.supports_teamdrives = supportsTeamDrives;
            this.userDriveChecker = userDriveChecker;

            UpdateAddresses(userAddressMap);
        }

        /// <summary>
        /// Updates the list of user that are allowed to be lock Leader.
        /// E.g. only update the list with all user, after all user has application permissions to write in google drive in the
        /// domain.
        /// </summary>
        /// <param name="userAddressMap">A list of user objects containing the user mail user.</param>
        public void UpdateAddresses(HashSet<string> userAddressMap)
        {
            this.lockOwnerAdresses = userAddressMap;
            this.userAddressMap = new List<string>(userAddressMap);
            this.userAddressMap.Sort(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the platform lock for a specific document.
        /// This version creates a new service just for the lock and deletes it afterwards.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="lockTitle">The lock title.</param>
        /// <param name="mutex">The semaphor used for local locking.</param>
        /// <param name="userEmail"></param>
        /// <param name="start">The creation date of the lock.</param>
        /// <param name="forceDistributedLock"></param>
        /// <returns>A lock object with informations about the lock.</returns>
        public override GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock = false)
        {
            // Distributed locking is needed only for file-system exports imported through the
            // Google API without shared drives; otherwise the lock holds just the local mutex,
            // with no service and no file id.
            if (!forceDistributedLock && !IsDistributedLockRequired())
            {
                return new DriveGlobalLock(configuration, null, null, lockTitle, mutex);
            }

            try
            {
                // Works on a copy so the caller's document keeps its owner; the copy carries only
                // the location and an owner that can be reached with the user key.
                document = CreateInternalDocumentCopyWithUsableOwner(document, userEmail);
                string currentUser = document.OwnerEmail;
                string fileId = null;
                int retryCount = 0;
                int ownerIndex = 0;
                // Falls through the sorted address list until a user with Drive enabled is found;
                // GetUserFromList throws once every index has been tried.
                while(!userDriveChecker.ValidateUserHasDriveEnabled(currentUser))
                {
                    Logger.Trace("User of file {0} has no drive use {1} instead.",document.OriginalLocation,currentUser);
                    currentUser = GetUserFromList(document, ownerIndex++);
                }
                Logger.Trace("Creating drive service to use for global locks for document {0} using user {1}.", document.OriginalLocation, currentUser);

                DriveService service = serviceFactory.Drive(currentUser);

                while ((fileId = CreateLockFile(service, document, userEmail, lockTitle)) == null)
                {
                    // Waits 600 to 2500 ms in 100 ms steps, so competing machines do not retry in
                    // lockstep.
                    Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 21) * 100);
                    // The post-increment means the create is attempted GMailLockRetryCount + 2
                    // times before giving up.
                    if (retryCount++ > configuration.GMailLockRetryCount)
                    {
                        throw new GoogleImporterException(string.Format(GoogleResources.GoogleCalendarLocktManager_GetPlatformLock_Unable_to_create_calendar_event_using_mail_service_account___0___after__1__retries, currentUser, retryCount));
                    }

                    Logger.Trace("Locking retry {0} for document {1} after {2}", retryCount, document.OriginalLocation, (DateTime.Now - start).TotalMilliseconds);
                }




                Logger.Trace("Lock file created for {0} after {1}", document.OriginalLocation, (DateTime.Now - start).TotalMilliseconds);

                return new DriveGlobalLock(configuration, service, fileId, lockTitle, mutex);
            }
            catch (GoogleImporterException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Unable to create Event in Google Calendar for {document.OriginalLocation}");
                throw new GoogleImporterException(GoogleResources.GoogleCalendarLocktManager_GetPlatformLock_Error_creating_google_calendar_lock_ + document.OriginalLocation, exception);
            }
        }

        private bool IsDistributedLockRequired()
        {
            return configuration.MigrationPlatform == MigrationPlatformExport.FileSystem && configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps && supports_teamdrives == false ;
        }

        /// <summary>
        /// Maps the document location to a fixed slot in the sorted list, so every machine picks
        /// the same lock owner for the same document. With 4 users, assignCount is 536870911, and a
        /// hash of 1200000000 gives slot 2; ownerIndex 3 moves it to 5, which wraps to 1.
        /// </summary>
        private string GetUserFromList(InternalDocument document, int ownerIndex)
        {
            if (ownerIndex >= userAddressMap.Count)
            {
                string message = string.Format("None of the {0} domain users is available to create a lock for document {1}.", userAddressMap.Count, document.OriginalLocation);
                Logger.Warn(message);
                throw new GoogleImporterException(message);
            }
            // Assign uniformly based on owner's email address
            int assignCount = int.MaxValue / userAddressMap.Count;
            int hashResult = Math.Abs(document.OriginalLocation.SpookyHash32()) / assignCount;
            // prevent always starting on the first user
            hashResult += ownerIndex;

            // A single subtraction is enough because the hash slot is at most Count and ownerIndex
            // is below Count here.
            if (hashResult > (userAddressMap.Count - 1))
            {
                hashResult = hashResult - userAddressMap.Count;
            }

            string currentUser = userAddressMap[hashResult];

            Logger.Trace("Selected User {0} for lock file.", currentUser);
            return currentUser;
        }

        /// <summary>
        /// The owner must be one of the lock-owner addresses after the import domain replacement;
        /// own documents use the importing user instead.
        /// </summary>
        private InternalDocument CreateInternalDocumentCopyWithUsableOwner(InternalDocument document, string userEmail)
        {
            string ownerEmail = null;
            if (!string.IsNullOrEmpty(document.OwnerEmail))
            {
                ownerEmail = document.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.IMPORT, configuration);
                // owner has to be a user that is reachable with the user key later on
                if (document.IsOwnDocument)
                {
                    ownerEmail = userEmail;
                }
                else if (!lockOwnerAdresses.Contains(ownerEmail))
                {
                    ownerEmail = GetUserFromList(document, 0);
                }
            }
            else
            {
                ownerEmail = GetUserFromList(document, 0);
            }

            return new InternalDocument(configuration, userId)
            {
                OriginalLocation = document.OriginalLocation,
                OwnerEmail = ownerEmail
            };
        }

        /// <summary>
        /// Create an empty global lock file.
        /// This type of lock could have only one full lock owner,
        /// because google drive does not have locking or versioning features.
        /// To still have an id we create an empty file and use the fileid as lock id.
        /// Then we store this id inside the filename.
        /// After creating the file, we roll back and check if no file with the same id exists.
        /// That should also ensures that no concurrent delete happens, but its hard to check that delete right after create.
        /// The worst case after that would be a non lock file but that should not happen anyway.
        /// </summary>
        /// <param name="service"></param>
        /// <param name="document"></param>
        /// <param name="userEmail"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        private string CreateLockFile(DriveService service, InternalDocument document, string userEmail, string title)
        {
            try
            {
                Logger.Trace("Creating empty file {0} {1} {2}", title, document.OriginalLocation, userEmail);

                // The importing user's email goes into the description, so competing lock files
                // can be told apart by their creator.
                var insertRequest = service.Files.Insert(new global::Google.Apis.Drive.v2.Data.File { Title = title, Parents = new List<ParentReference> { new ParentReference { Id = "root" } }, Description = userEmail });
                insertRequest.Fields = "id,title,labels,description,modifiedDate,owners(displayName,emailAddress)";

                File file = insertRequest.ExecuteWithRetry(configuration);

                if (file == null)
                {
                    return null;
                }

                // equals query (=) means either file as child of folder (which we will never use) or file contains word.
                FileList list = GetExistingFilesWithNameAndLockid(service, title);

                if (ValidateCreateLock(file, list, userEmail))
                {
                    Logger.Trace("File {0} with id {1} created sucessfull for citem {2} and user {3}", title, file.Id, document.OriginalLocation, userEmail);
                    return file.Id;
                }

                Logger.Trace("File created {0} for {1} by user {2} is not valid, list contains {3} files", title, document.OriginalLocation, userEmail, list.Items.Count);

                // searching for old files with the same name
                foreach (File entry in list.Items)
                {
                    // assuming no machine lasts 3 minutes late since file creation
                    if (ValidateDeleteOldLocks(file, entry, userEmail))
                    {
                        // delete an old file lock
                        Logger.Trace("Deleting file {0} {1} modified {2} description {3}.", title, entry.Id, entry.ModifiedDateDateTimeOffset?.UtcDateTime, entry.Description);

                        // NotFound is accepted, because another machine may already have removed
                        // the same stale lock.
                        service.Files.Delete(entry.Id).ExecuteWithRetry(configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, entry.Id);
                    }
                    else
                    {
                        // we cannot expect all servers to be online so we cannot wait for them but we need to detect dead file locks
                        Logger.Trace("Non matching file {0} {1} modified {2} description {3} blocking.", title, entry.Id, entry.ModifiedDateDateTimeOffset?.UtcDateTime, entry.Description);
                    }
                }

                // assume we should retry so we have to delete our new file lock because its not usable
                return null;
            }
            catch (Exception ex)
            {
                // Every failure returns null, so the caller waits and retries up to its limit
                // instead of failing at once.
                Logger.Warn(ex, string.Format("Google drive lock file could not be created for Item {0} using user {1} because {2}", document.OriginalLocation, document.OwnerEmail, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Returns true for our own file; any other file, with the same description too, counts as
        /// stale only when it was last modified more than 180000 ms (3 minutes) ago.
        /// </summary>
        private bool ValidateDeleteOldLocks(File currentFile, File candidateFile, string userEmail)
        {
            if ((candidateFile.Id == currentFile.Id) == false || candidateFile.Description.Equals(userEmail) == false)
            {
                // A missing modified date makes the lifted comparison false, so such a file is
                // kept as blocking.
                return candidateFile.ModifiedDateDateTimeOffset?.UtcDateTime.AddMilliseconds(180000) < DateTime.UtcNow;
            }

            return true;
        }

        private bool ValidateCreateLock(File @file, FileList list, string userEmail)
        {
            return list.Items.Count == 1 &&
                   list.Items[0].Id == file.Id &&
                   list.Items[0].Description.Equals(userEmail);
        }

        /// <summary>
        /// Repeats until the search returns at least one item, since a file just inserted may not
        /// show up in search yet; after GMailRetryCount + 1 empty searches it gives up.
        /// </summary>
        private FileList GetExistingFilesWithNameAndLockid(DriveService service, string title)
        {
            FileList file = null;
            int count = 0;
            int attempts = 0;
            do
            {
                if (attempts++ > 0)
                {
                    Thread.CurrentThread.Join(500 + SafeRandom.Next(1, 21) * 100);
                }

                file = ListFilesWithTitle(service, title);

                count = file.Items.Count;

            } while (count == 0 && attempts <= configuration.GMailRetryCount);

            return file;
        }

        private FileList ListFilesWithTitle(DriveService service, string title)
        {
            var listRequest = service.Files.List();
            // Backslashes are escaped before quotes, so the escape added for a quote is not
            // doubled again.
            listRequest.Q = string.Format("title = '{0}'", title?.Replace("\\", "\\\\").Replace("'", "\\'"));
            listRequest.Fields = "items(description,id,modifiedDate,title,owners(displayName,emailAddress))";
            return listRequest.ExecuteWithRetry(configuration);
        }
    }
}
