using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using File = Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    internal class GoogleDriveLockManager : DriveLockManager
    {
        private readonly GoogleServiceFactory _services;
        private readonly string _userPasswordKey;
        private readonly bool _isDryRun;

        private static Random _random = new Random();
        private static Logger log = LogManager.GetLogger("GoogleDriveLockManager");

        private List<string> lockingAccountAddresses;
        private HashSet<string> lockingAccountAddressSet;

        private readonly Configuration _cfg;
        private readonly IUserDriveChecker _userDriveChecker;

        public GoogleDriveLockManager(Configuration cfg, GoogleServiceFactory services,
            HashSet<string> userAddresses, string userPasswordKey, bool isDryRun, IUserDriveChecker userDriveChecker)
        {
            _userPasswordKey = userPasswordKey;
            _cfg = cfg;
            _services = services;
            _isDryRun = isDryRun;
            _userDriveChecker = userDriveChecker;
            UpdateAddresses(userAddresses);
        }

        /// <summary>
        /// The set keeps the caller's casing rules for membership tests; the sorted list fixes the
        /// order that GetLockerEmail indexes into.
        /// </summary>
        public void UpdateAddresses(HashSet<string> userAddresses)
        {
            lockingAccountAddressSet = userAddresses;

            // create simple case insensitive list once and store it
            lockingAccountAddresses = new List<string>(userAddresses);
            lockingAccountAddresses.Sort(StringComparer.OrdinalIgnoreCase);
        }

        public override DriveLock GetPlatformLock(InternalDocument item, string googleUserId, string originId, Mutex mutex, DateTime started)
        {
            if (ApplyLocking)
            {
                try
                {
                    item = ReplaceLockUserAddress(item, googleUserId);
                    string lockerEmail = item.OwnerEmail;
                    DriveService driveService = null;

                    string folderId = null;
                    int retry = 0;
                    int attemptedAccounts = 0;

                    // we need to iterate if lock is being assigned to an account without google drive
                    while (!_userDriveChecker.ValidateUserHasDriveEnabled(lockerEmail))
                    {
                        log.Trace($"{item.OriginalLocation}: {lockerEmail} has failed Drive capability test, choose another");
                        lockerEmail = GetLockerEmail(item, attemptedAccounts++);
                    }

                    log.Trace($"using locking account for {item.OriginalLocation}: {lockerEmail}");
                    driveService = _services.Drive(lockerEmail, false);

                    while ((folderId = BeginLockRequest(driveService, item, googleUserId, originId)) == null)
                    {
                        // Random wait of 0.6 to 2.5 seconds so competing instances do not retry in
                        // step.
                        Thread.CurrentThread.Join(500 + _random.Next(1, 21) * 100);

                        // Post-increment lets the loop make GMailRetryCount + 2 attempts before
                        // giving up.
                        if (retry++ > _cfg.GMailRetryCount)
                        {
                            throw new GoogleImporterException($"{lockerEmail}: lock not approved after {retry} attempts");
                        }

                        log.Trace($"attempt {retry} for lock on {item.OriginalLocation} after {(DateTime.Now - started).TotalMilliseconds}ms.");
                    }

                    log.Trace($"[{item.OriginalLocation} lock acquired after {(DateTime.Now - started).TotalMilliseconds}ms.");

                    return new GoogleDriveLock(_cfg, driveService, folderId, originId, mutex);
                }
                catch (GoogleImporterException) // all error logging is done in methods based on return values
                {
                    throw;
                }
                catch (Exception ex)
                {
                    log.Error(ex, $"Unexpected error while getting lock for {item.OriginalLocation}");
                    throw new GoogleImporterException($"Unexpected error while getting lock for {item.OriginalLocation}", ex);
                }
            }
            else // conditions were not met to lock platform calls
            {
                // Without locking, a lock with no file id gives the caller the same dispose path
                // while no Drive calls are made.
                return new GoogleDriveLock(_cfg, null, null, originId, mutex);
            }
        }

        /// <summary>
        /// determines conditions under which we lock platform calls
        /// 
        /// this is needed to prevent collisions when making calls in a shared
        /// downstream platform where API's are rate limited per user
        /// in this case all user accounts are sharing the same API limit
        /// even in export runs
        /// 
        /// but allow concurrency if this is an import into the same server instance
        /// i.e. this is a faster multi-thread import run
        /// </summary>
        /// <returns>True = apply lock</returns>
        private bool ApplyLocking =>
            _cfg.MigrationPlatform == MigrationPlatformExport.GoogleMail
            && _cfg.MigrationPlatformImport == MigrationPlatformImport.GoogleApps
            && _cfg.DocumentsAllowMultiServer
            && _isDryRun == false;

        /// <summary>
        /// Picks a locking account that is stable for one document location, so parallel imports of
        /// the same document meet in the same app-data folder.
        /// </summary>
        private string GetLockerEmail(InternalDocument item, int retry)
        {
            int baseRange, targetIndex;
            string toDomain;

            if (retry >= lockingAccountAddresses.Count)
            {
                string error = $"User is not in any available domains ({lockingAccountAddresses.Count}): {item.OriginalLocation}";
                log.Warn(error);
                throw new GoogleImporterException(error);
            }

            // Splits the positive int range into Count buckets; with 4 accounts baseRange is
            // 536870911, and a hash of 1200000000 maps to index 2.
            baseRange = int.MaxValue / lockingAccountAddresses.Count;

            // create an index in the range from 0 - userCount that will be consistently the same for input
            // also include retry count to pick a new random user if locking fails

            targetIndex = (Math.Abs(StringUtil.SpookyHash32(item.OriginalLocation)) / baseRange) + retry;
            // A single subtraction wraps indexes up to 2*Count-2, which holds because retry stays
            // below Count.
            if (targetIndex > lockingAccountAddresses.Count - 1)
                targetIndex -= lockingAccountAddresses.Count;

            toDomain = lockingAccountAddresses[targetIndex];
            log.Trace($"Using locking identity of {toDomain}");
            return toDomain;
        }

        private InternalDocument ReplaceLockUserAddress(InternalDocument original, string googleMasterUserId)
        {
            string newOwner = null;
            if (!string.IsNullOrEmpty(original.OwnerEmail))
            {
                newOwner = original.OwnerEmail;
                DomainReplacer.ReplaceDomainAddreses(ref newOwner, DomainReplacementType.ForFolderPost,
                    _cfg, null);

                // Own documents lock in the master user's folder, regardless of the owner address.
                if (original.IsOwnDocument)
                {
                    newOwner = googleMasterUserId;
                }
                else if (!lockingAccountAddressSet.Contains(newOwner))
                {
                    newOwner = GetLockerEmail(original, 0);
                    // user is not in the locking account list, so pick one of the locking accounts
                }
            }
            else
            {
                newOwner = GetLockerEmail(original, 0);
            }

            return new InternalDocument(_cfg, _userPasswordKey)
            {
                OriginalLocation = original.OriginalLocation,
                OwnerEmail = newOwner
            };
        }

        /// <summary>
        /// Returns the new lock file id when ours is the only file with this title, otherwise null
        /// so the caller waits and retries.
        /// </summary>
        private string BeginLockRequest(DriveService driveService, InternalDocument item, string name, string originId)
        {
            File fileResult;
            string lockId;

            try
            {
                File file = new File()
                {
                    Title = originId,
                    Parents = new List<ParentReference> { new ParentReference { Id = "appDataFolder" } },
                    Description = name
                };

                FilesResource.InsertRequest insertRequest = driveService.Files.Insert(file);
                insertRequest.Fields = "id,title,description,modifiedDate";

                // The file is inserted before searching, so two racing instances each see the
                // other's file and both back off instead of both winning.
                fileResult = insertRequest.ExecuteWithRetry(_cfg);
                if (fileResult == null)
                {
                    return null;
                }

                FileList files = GetSearchResults(driveService, originId);
                if (CheckFileResult(fileResult, files, name))
                {
                    log.Trace($"OriginId {fileResult.Id}: locking succeeded for {item.OriginalLocation}");
                    return fileResult.Id;
                }

                log.Trace($"====> conflicting lock files exist for {item.OriginalLocation}");
                // Deletes our own file along with stale ones, so the retry starts from a clean
                // folder.
                foreach (File conflictFile in files.Items)
                {
                    if (IsOwnFile(fileResult, conflictFile))
                    {
                        log.Trace("conflict file for " + originId + " is " + conflictFile.Id + " dated " + conflictFile.ModifiedDate);
                        driveService.Files.Delete(conflictFile.Id).ExecuteWithRetry(_cfg, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, conflictFile.Id);
                    }
                }
                lockId = null;
            }
            catch (Exception ex) // all errors are sniced to be suppressed
            {
                log.Warn(ex, $"Platform: Failed to create locking file for {item.OriginalLocation}@{item.OwnerEmail}: {ex.Message} ");
                lockId = null;
            }

            return lockId;
        }

        /// <summary>
        /// A file counts as removable when it is ours or was last touched more than
        /// ExpiryMilliseconds ago.
        /// </summary>
        private bool IsOwnFile(File ourFile, File file)
        {
            return file.Id == ourFile.Id
                || file.ModifiedDate.Value.AddMilliseconds(GoogleDriveLock.ExpiryMilliseconds) < DateTime.Now;
        }

        private bool CheckFileResult(File fileresult, FileList files, string name)
        {
            // Succeeds only when the search shows our file alone, the same id, and our requester
            // name.
            if (files.Items.Count == 1
                && files.Items[0].Id == fileresult.Id
                && files.Items[0].Description.Equals(name))
                return true;

            return false;
        }

        private FileList GetSearchResults(DriveService service, string originId)
        {
            FileList filelist = null;
            int counter = 0;
            int attempts = 0;
            do
            {
                if (attempts++ > 0)
                {
                    Thread.CurrentThread.Join(500 + _random.Next(1, 21) * 100);
                }
                // the search may not show the new file yet, repeat until it does
                filelist = GetSearchResult(service, originId);
                // Stops once our own insert shows up, or after GMailRetryCount + 1 searches with
                // no files.
                counter = filelist.Items.Count;

            } while (counter == 0 && attempts <= _cfg.GMailRetryCount);

            return filelist;
        }

        private FileList GetSearchResult(DriveService service, string originId)
        {
            var request = service.Files.List();
            // Backslashes are escaped before quotes so the added escape characters are not escaped
            // twice inside the query literal.
            string escapedOriginId = originId?.Replace("\\", "\\\\").Replace("'", "\\'");
            request.Q = String.Format("appDataFolder in parents and title = '{0}'", escapedOriginId);
            request.Fields = "items(description,id,modifiedDate)";
            return request.ExecuteWithRetry(_cfg);
        }
    }
}
