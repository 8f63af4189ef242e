using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

/// <summary>
/// Implementierung von DriveLock mittles Google-Drive Resourcen.
/// </summary>
internal sealed class DriveLockProvider : DriveLockManager
{

    private readonly GoogleServiceFactory googleServiceFactory;
    private readonly string AccountForMutexes;
    private readonly bool AllowMultiAccounts;
    private readonly Configuration config;

    private readonly IUserDriveChecker UserDriveChecker;

    private List<string> validServiceAccounts;
    private HashSet<string> service_account_list;

    /// <summary>
    /// A single static Random is shared, so instances created close together do not produce the
    /// same wait sequence.
    /// </summary>
    private static readonly Random random = new Random();
    private static readonly Logger logger = LogManager.GetLogger(StringResolver.GetString(1459963641));

    /// <summary>
    /// Constructor, keeps config for later use.
    /// </summary>
    /// <param name="c"></param>
    public DriveLockProvider(Configuration c, GoogleServiceFactory gsf, HashSet<string> all_account_list, string AccountsTable, bool otherMigrationRunning, IUserDriveChecker userDriveChecker)
    {
        this.AccountForMutexes = AccountsTable;
        this.config = c;
        this.googleServiceFactory = gsf;
        this.AllowMultiAccounts = otherMigrationRunning;
        this.UserDriveChecker = userDriveChecker;

        SetUserEmails(all_account_list);
    }

    /// <summary>
    /// Ändert die Liste an Benutzerkonten.
    /// </summary>
    /// <param name="all_account_list"></param>
    public void SetUserEmails(HashSet<string> all_account_list)
    {
        this.service_account_list = all_account_list;

        // The list is sorted ordinal and case-insensitive so that servers with the same account
        // set index it in the same order. Without this, GetLockingAccountFor would choose
        // different owners on different servers.
        validServiceAccounts = new List<string>(all_account_list);
        validServiceAccounts.Sort(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Liefert eine drive-Lock Implementierung für ein bestimmtes Dokument zurück.
    /// </summary>
    /// <param name="doc">Das Dokuement</param>
    /// <param name="impersonationAccount">Das Adminkonto unter dem der Vorgang ausgeführt wird</param>
    /// <param name="pMutexName"></param>
    /// <param name="LocalHub"></param>
    /// <param name="BeginOfLock"></param>
    /// <returns></returns>
    public override DriveLock GetPlatformLock(InternalDocument doc, string impersonationAccount, string pMutexName, Mutex LocalHub, DateTime BeginOfLock, bool forceDistributedLock)
    {
        // Wenn mehrer Sub-Accounts verwendet weren geht's los ...
        if (!IsMultiUserScenario())
        {
            // Es wird nur die local Synchroniserung verwednet
            return new DriveFileLock(this.config, null, null, pMutexName, LocalHub);
        }

        try
        {
            DriveService service;

            // Hier soll eine Datei angelegt werden -> auf das Systemlaufwerk (welches?) -> 
            doc = NormalizeDocument(doc, impersonationAccount);

            string owner = doc.OwnerEmail;

            string query_id = null;
            int tried = 0;
            int loops = 0;

            // Steps through the accounts in hash order until one has Drive enabled.
            // GetLockingAccountFor throws once all accounts are used up.
            while (!this.UserDriveChecker.ValidateUserHasDriveEnabled(owner))
            {
                logger.Trace("    Skipping unlicenced/disabled user-account for doc: " + doc.OriginalLocation + " - Account: <" + owner + "> -> retrying on a different account ...");
                // loops starts at 0, so the first fallback is the document's hashed account.
                owner = GetLockingAccountFor(doc, loops++);
            }

            logger.Trace("Ausgewähltes Google Konto für Synchronisierung via Drive-Lock: " + doc.OriginalLocation + " - Account: <" + owner);

            service = googleServiceFactory.Drive(owner, false);

            while ((query_id = TryCreateDriveLock(service, doc, impersonationAccount, pMutexName)) == null)
            {
                // Mehrere hundert JobServer sind möglich - daher 
                // muss die Wartezeit fix 500-2500ms variiert werden (Wenn die Wartezeit dynamisch 
                // über MigrationJob::GetRetryTime() ermittelt wird INCL der anzahl
                // der Jobserver dann kann es bei Spezialfällen dazu kommen das die Wartezeit 
                // aufgrund einer hohen Anzahl an Jobservern und dem Zufallsprinzip ungünstig
                // (zu viel) wird.
                Thread.CurrentThread.Join(500 + (random.Next(1, 21) * 100));

                // Wenn der Vorgang aus irgenneinem Grund nicht fertig wird dann exceptionen
                if (tried++ > this.config.GMailRetryCount)
                {
                    throw new BatchException(string.Format("Die Synchronisierung via Shared-Drive-Lock ist für Account=<{0}> nach {1} versuchen nicht erfolgreich abgeschlossen worden.", owner, tried));
                }


                logger.Trace(string.Format("Unsucccesfull after {0} retries. Total Runtime of Drivelock operation: {2}ms - doc.OriginalLocation: {1}  ...", tried, doc.OriginalLocation, (DateTime.Now - BeginOfLock).TotalMilliseconds));

            }

            logger.Trace(string.Format("Drive-Lock obtained after. Total Runtime of Drivelock operation: {1}ms - doc.OriginalLocation: {0}", doc.OriginalLocation, (DateTime.Now - BeginOfLock).TotalMilliseconds));

            return new DriveFileLock(this.config, service, query_id, pMutexName, LocalHub);
        }
        catch (BatchException)
        {
            throw;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Fehler beim Erstellen eines Netzweiten Sperre für Dokument=<" + doc.OriginalLocation + ">");
            throw new BatchException("Fehler beim Erstellen eines Netzweiten Sperre für Dokument=<" + doc.OriginalLocation, ex);
        }
    }

    private bool IsMultiUserScenario()
    {
        // Drive locking is used only for a plain document migration with multi-server enabled and
        // AllowMultiAccounts false. Every other case falls back to the local mutex alone.
        return this.config.MigrationPlatform == MigrationPlatformExport.None
            && this.config.MigrationPlatformImport == MigrationPlatformImport.None
            && this.config.MultiServerMigration == true
            && this.AllowMultiAccounts == false;
    }

    private string GetLockingAccountFor(InternalDocument doc, int i)
    {
        // i counts the accounts already tried, so each account is tried at most once before the
        // lock attempt fails.
        if (i >= validServiceAccounts.Count)
        {
            string msg = string.Format("Die Synchronisation via Drive-Lock von Dok: <{0}> auf Basis von {1} verfügbarer Accounts ist nicht erfolgreich abgeschlossen worden.", validServiceAccounts.Count, doc.OriginalLocation);
            logger.Warn(msg);
            throw new BatchException(msg);
        }

        // Maps the document to a fixed start account, so every server picks the same lock account
        // for the same document. With 4 accounts, range = 2147483647 / 4 = 536870911, and a hash
        // of 1500000000 gives bucket 2.
        int range = int.MaxValue / validServiceAccounts.Count;
        int begin = Math.Abs(StringUtil.SpookyHash32(doc.OriginalLocation)) / range;

        // i moves on to the next account. With 4 accounts, start 2 and i = 3 give 5, which wraps
        // to 1.
        begin += i; // erhöhen

        if (begin > (validServiceAccounts.Count - 1))
        {
            begin -= validServiceAccounts.Count;
        }

        string owner = validServiceAccounts[begin];

        logger.Trace("    GetLockingAccountFor select acount (2) =<" + owner);

        return owner;
    }

    private InternalDocument NormalizeDocument(InternalDocument doc, string impersonationAccount)
    {
        string owner = null;

        if (!string.IsNullOrEmpty(doc.OwnerEmail))
        {
            owner = doc.OwnerEmail;

            // wir simulert einen Aufruf der noch nicht synchronisiert wurde.
            DomainReplacer.ReplaceDomainAddreses(ref owner, DomainReplacementType.Email, config, null);

            // For an own document, the lock lives in the impersonation account's drive.
            if (doc.IsOwnDocument)
            {
                owner = impersonationAccount;
            }
            else
                 if (!this.service_account_list.Contains(owner))
            {
                // Hier wird ein anderer MigrationJob dasselbe Dokument synchronisieren.
                owner = GetLockingAccountFor(doc, 0);
            }
        }
        else
        {
            // Falls wir die Owner-Information nicht gelesen haben, dann würden wir 
            // in die Drive-Sync Funktion dasselbe Dokument in mehrere Räume laden und dann
            // wieder löschen. Daher verwenden wir für eine konsitente Datenstruktur (pro Dok nur 1 Sync-Bereich) die selbe Berechnungsmethode wie beim Prozess der Source-Authentifizerung
            owner = GetLockingAccountFor(doc, 0);
        }

        // Returns a new object, so the caller's document keeps its original OwnerEmail.
        return new InternalDocument(this.config, this.AccountForMutexes)
        {
            OriginalLocation = doc.OriginalLocation,
            OwnerEmail = owner,
        };
    }

    private string TryCreateDriveLock(DriveService driveService, InternalDocument doc, string sharepointAccount, string pLockName)
    {
        File myLockFile;

        try
        {
            // Multi User Scenario - Drive                
            FilesResource.InsertRequest refreshLockFile = driveService.Files.Insert(
            new global::Google.Apis.Drive.v2.Data.File()
            {
                Title = pLockName,
                Parents = new List<ParentReference>() { new ParentReference() { Id = "root" } },
                Description = sharepointAccount,

            });

            // Only id, title and modifiedDate come back from the insert. The description check
            // therefore relies on the listed files.
            refreshLockFile.Fields = "id,title,modifiedDate";

            myLockFile = refreshLockFile.ExecuteWithRetry(config);

            if (myLockFile == null)
            {
                return null;
            }

            // After inserting our file, lists every lock file with this name. The lock counts as
            // held only if exactly our file, with our description, is found.
            FileList mutexfiles = FindFileMutexes(driveService, pLockName);

            if (IsMyDriveMutexMatch(myLockFile, mutexfiles, sharepointAccount))
            {
                logger.Trace(string.Format("    ... Lock <{0}> successful erstellt - no older/double entries => stop here", myLockFile.Id, doc.OriginalLocation));

                return myLockFile.Id;
            }

            logger.Trace("    ... Duplicate Shared-Drive-Lock found (multiple times - older ones) => check third ... " + doc.OriginalLocation);

            // Remove possible older entries of the same program ...
            foreach (File mutex in mutexfiles.Items)
            {
                // Time :180000 =3 min 
                if (IsOlderDriveMutex(myLockFile, mutex, sharepointAccount))
                {
                    logger.Trace(string.Format("       ... delete older Shared-Drive-Lock-File <{0}> ({1}) with modified date <{2}> ", pLockName, mutex.Id, mutex.ModifiedDate));

                    // Lock löschen.
                    driveService.Files.Delete(mutex.Id)
                        .ExecuteWithRetry(this.config, new List<HttpStatusCode>() { HttpStatusCode.NotFound }, ReturnBehaviour.Null, mutex.Id);
                }

            }
            // Null tells the caller to wait and insert a new lock file.
            return null; // nicht erstellt

        }
        catch (Exception ex)
        {
            logger.Warn(ex, string.Format("Fehler beim Prüfen oder Erstellen des Shared-Drive-Lock für <{0} / {1}> - Nachricht: {2}", doc.OriginalLocation, doc.OwnerEmail, ex.Message));
            // Any Drive error is logged and turned into a failed attempt, so the retry loop in
            // GetPlatformLock handles it.
            return null;
        }
    }

    private bool IsOlderDriveMutex(File myLockFile, File remotLockFile, string sharepointAccount)
    {
        if (remotLockFile.Id != myLockFile.Id || !remotLockFile.Description.Equals(sharepointAccount))
        {
            return ((DateTime)remotLockFile.ModifiedDate).AddMilliseconds(180000) < DateTime.Now;
        }

        return true;
    }

    private bool IsMyDriveMutexMatch(File myLockFile, FileList remoteLockFile, string sharepointAccount) => remoteLockFile.Items.Count == 1 && remoteLockFile.Items[0].Id == myLockFile.Id && remoteLockFile.Items[0].Description.Equals(sharepointAccount);

    /// <summary>
    /// Abragen der Google-Drive nach Mutex Datei ...
    /// </summary>
    /// <param name="service"></param>
    /// <param name="pMutexName"></param>
    /// <returns></returns>
    private FileList FindFileMutexes(DriveService service, string pMutexName)
    {
        FileList result = null;
        int count = 0;
        int tries = 0;

        // Sometimes we receveice an empty list => do more ...
        do
        {
            result = DoFindFileMutex(service, pMutexName);
            count = result.Items.Count;

            if (count == 0)
            {
                if (tries++ >= this.config.GMailRetryCount)
                {
                    break;
                }

                Thread.CurrentThread.Join(500 + (random.Next(1, 21) * 100));
            }

        } while (count == 0);

        return result;
    }

    private FileList DoFindFileMutex(DriveService driveService, string pMutexName)
    {
        FilesResource.ListRequest request = driveService.Files.List();

        // Escapes backslash first and then the single quote, so the name cannot end the quoted
        // literal in the Drive query.
        string escapedName = (pMutexName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

        // "contains" also matches longer titles that include the lock name. IsMyDriveMutexMatch
        // requires a single item, so such files also block the lock.
        request.Q = string.Format("title contains '{0}' and trashed=false and 'root' in parents", escapedName);
        request.Fields = "items(id,title, description, lastViewedByMeDate, labels/hidden,labels/trashed, modifiedDate)";

        return request.ExecuteWithRetry(config);
    }
}
