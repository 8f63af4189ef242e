/*
 * Wraps an authenticated Exchange Web Services client so that each call is counted in a shared
 * statistics table and most calls are retried with exponential backoff. A failing call lands in a
 * catch block. That block gives up through ThrowPermanentUserError once the attempt number passes
 * _retryCount. Otherwise it calls RetryWait, which sorts the error into wait-and-retry,
 * re-impersonate-and-retry or permanent failure, and the method then calls itself with the attempt
 * number raised by one. The counters, the time zone cache and the backoff helper are static and
 * shared by every instance, while the mailbox address, retry limit, wait cap and export flag come
 * from the configuration given to the constructor.
 */
using Independentsoft.Exchange;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Folder = Independentsoft.Exchange.Folder;
using mireza.Common;
using mireza.Migration.ExchangeWS.ServiceResolver;
using System.Collections.Concurrent;
using mireza.Common.Extensions;
using System.Net;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

namespace mireza.Migration.ExchangeWS
{
    public partial class ExchangeService
    {
        /// <summary>
        /// Response codes that RetryWait recognises; its switch matches the same strings as
        /// literals, so changing a constant here does not change that behaviour.
        /// </summary>
        public const string ErrorServerBusy = "ErrorServerBusy";
        public const string ErrorNoRespondingCASInDestinationSite = "ErrorNoRespondingCASInDestinationSite";
        public const string ErrorNameResolutionNoResults = "ErrorNameResolutionNoResults";
        public const string ErrorFolderExists = "ErrorFolderExists";
        public const string ErrorFolderNotFound = "ErrorFolderNotFound";
        public const string ErrorNonPrimarySmtpAddress = "ErrorNonPrimarySmtpAddress";
        public const string ErrorADUnavailable = "ErrorADUnavailable";
        public const string ErrorMailboxStoreUnavailable = "ErrorMailboxStoreUnavailable";
        public const string ErrorInvalidUserInfo = "ErrorInvalidUserInfo";
        public const string ErrorNonExistentMailbox = "ErrorNonExistentMailbox";
        public const string ErrorSchemaValidation = "ErrorSchemaValidation";
        public const string ErrorAccessDenied = "ErrorAccessDenied";

        /// <summary>
        /// Shared by all instances and keyed by the zone string passed to GetTimeZoneDefinition; it
        /// is read and written only while _timezoneLock is held.
        /// </summary>
        private static readonly Dictionary<string, TimeZoneDefinition> _timezones = new Dictionary<string, TimeZoneDefinition>();
        private static readonly Dictionary<string, ResolveNamesResponse> _resolutions = new Dictionary<string, ResolveNamesResponse>();
        private static readonly object _timezoneLock = new object();
        private static readonly object _resolveLock = new object();

        private static readonly NLog.ILogger _log = NLog.LogManager.GetLogger("ExchangeWS");
        private readonly string _impersonatedUserId;
        private readonly bool _export;
        private string _userEmail;

        /// <summary>
        /// Call counters keyed by names built in IncrementClassCount; the setter replaces the table
        /// for every instance at once.
        /// </summary>
        private static ConcurrentDictionary<string, long> _apiStats = new ConcurrentDictionary<string, long>();

        public static ConcurrentDictionary<string, long> ApiStats
        {
            get { return ExchangeService._apiStats; }
            set { ExchangeService._apiStats = value; }
        }

        public string UserEmail { get => _userEmail; set => _userEmail = value; }
        public IAuthenticatedService Service => _service;

        private readonly IAuthenticatedService _service;

        /// <summary>
        /// Highest attempt number that may still be retried, overwritten by the constructor.
        /// Because the test is retryCount &gt; _retryCount, a limit of 4 allows attempts numbered 0
        /// to 5, which is six in all with five waits between them.
        /// </summary>
        private readonly int _retryCount = 4;
        //Maximum wait for 2 minutes
        public long _maxWaitTime = 120000;

        /// <summary>
        /// Timeout is applied to the service before any call goes through this wrapper, and the
        /// retry limit and wait cap set here replace the field defaults.
        /// </summary>
        public ExchangeService(ExchangeServiceConfiguration configuration)
        {
            _service = configuration.Service;
            Service.Timeout = configuration.Timeout;
            UserEmail = configuration.UserEmail;
            _impersonatedUserId = configuration.UserId;
            _retryCount = configuration.RetryCount;
            _maxWaitTime = configuration.MaxWait;
            _export = configuration.Export;
        }

        /// <summary>
        /// On each failure below the limit, RetryWait sleeps and the method calls itself with
        /// retryCount + 1, so with a limit of 4 the sixth failure is thrown. RetryWait can also
        /// throw at once for errors it treats as permanent, such as an existing folder.
        /// </summary>
        public FolderId CreateFolder(Folder folder, FolderId parentFolder, int retryCount = 0)
        {
            try
            {
                IncrementCount(folder, "CreateFolder");
                return Service.CreateFolder(folder, parentFolder);
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemoryLow();
                if (retryCount > _retryCount)
                {
                    ThrowPermanentUserError(ex);
                }

                RetryWait(retryCount, ex);
                return CreateFolder(folder, parentFolder, retryCount + 1);
            }

        }

        /// <summary>
        /// The public folders root is addressed without a mailbox, and every other standard folder
        /// inside UserEmail's mailbox. The StandardFolderId argument binds this call to the private
        /// overload below, not the public FolderId one.
        /// </summary>
        public FolderId CreateFolderInStandardFolder(Folder folder, StandardFolder parentFolder)
        {
            return CreateFolder(folder,
                    parentFolder == StandardFolder.PublicFoldersRoot
                    ? new StandardFolderId(parentFolder)
                    : new StandardFolderId(parentFolder, new Mailbox(UserEmail)),
                    0
                );
        }

        /// <summary>
        /// Uses the same retry loop as the public overload but passes the StandardFolderId to the
        /// service's matching overload.
        /// </summary>
        private FolderId CreateFolder(Folder folder, StandardFolderId parentFolderId, int retryCount)
        {
            try
            {
                IncrementCount(folder, "CreateFolder");
                return Service.CreateFolder(folder, parentFolderId);
            }
            catch (Exception ex)
            {
                MemoryUtils.FlushMemoryLow();
                if (retryCount > _retryCount)
                {
                    ThrowPermanentUserError(ex);
                }

                RetryWait(retryCount, ex);
                return CreateFolder(folder, parentFolderId, retryCount + 1);
            }

        }

        /// <summary>
        /// Checks the static cache first; on a miss it asks the server and caches the first
        /// definition returned. The server call runs inside the lock, so concurrent misses are
        /// serialised and a zone is filled once. An empty response is not cached, so the next call
        /// for that zone asks the server again.
        /// </summary>
        public TimeZoneDefinition GetTimeZoneDefinition(string zone, int retryCount = 0)
        {
            try
            {
                lock (_timezoneLock)
                {
                    if (_timezones.ContainsKey(zone))
                    {
                        return _timezones[zone];
                    }
                    IncrementCount(null, "GetServerTimeZones");
                    var response = Service.GetServerTimeZones(zone);

                    if (response.TimeZoneDefinitions.Count > 0)
                    {
                        _timezones.Add(zone, response.TimeZoneDefinitions[0]);
                        return response.TimeZoneDefinitions[0];

                    }

                }
                // Reached only when the server returned no definitions.
                return null;

            }
            catch (Exception ex)
            {

                // Unlike most calls here, running out of retries yields null instead of an
                // exception, though RetryWait can still throw for codes it treats as permanent.
                // The lock was released when the exception left the lock block, so this wait does
                // not hold up other zone lookups.
                if (retryCount > _retryCount)
                {
                    return null;
                }

                RetryWait(retryCount, ex);
                return GetTimeZoneDefinition(zone, retryCount + 1);
            }
        }

        public Folder GetPublicFolderRoot()
        {
            // The public folders root has no owning mailbox; the overloads below bind to
            // UserEmail's mailbox, and a null shape is passed when none is given.
            return GetFolder(new StandardFolderId(StandardFolder.PublicFoldersRoot), retryCount: 0, folderShape: null);
        }

        public Folder GetFolder(StandardFolder standardFolder)
        {
            return GetFolder(new StandardFolderId(standardFolder, new Mailbox(UserEmail)), retryCount: 0, folderShape: null);
        }

        public Folder GetFolder(StandardFolder standardFolder, FolderShape folderShape)
        {

            return GetFolder(new StandardFolderId(standardFolder, new Mailbox(UserEmail)), retryCount: 0, folderShape: folderShape);
        }

        /// <summary>
        /// Callers must supply the starting attempt number, normally 0.
        /// </summary>
        public void DeleteItem(ItemId itemId, int retryCount)
        {
            try
            {
                IncrementCount(null, "DeleteItem");
                Service.DeleteItem(itemId);
            }
            catch (Exception ex)
            {
                RetryOrThrow(new Action(() => DeleteItem(itemId, retryCount + 1)), ex, retryCount);
            }
        }

        /// <summary>
        /// Makes one attempt with no retry; any failure is logged and turned into null so callers
        /// such as ProcessTeamsPrivateChatMessages can skip the item.
        /// </summary>
        public Message GetMessageOrNull(ItemId itemId, List<PropertyPath> ppc)
        {
            try
            {
                IncrementCount(null, "GetMessage");
                return Service.GetMessage(itemId, ppc);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "GetMessage.Failed");
            }
            return null;
        }


        public void SetOutOfOffice(OutOfOffice outOfOffice, string email, int retryCount = 0)
        {
            // The retry lambda captures these locals, but oof still refers to the caller's object,
            // so the Language values cleared below remain cleared on it after the call.
            var oof = outOfOffice;
            var emailx = email;
            var retryCountx = retryCount;

            try
            {
                oof.ExternalReply.Language = null;
                oof.InternalReply.Language = null;
                IncrementCount(null, "SetOutOfOffice");
                Service.SetOutOfOffice(oof, emailx);
            }
            catch (Exception ex)
            {
                RetryOrThrow(new Action(() => SetOutOfOffice(oof, emailx, retryCountx + 1)),
                    ex, retryCountx);
            }
        }

        /// <summary>
        /// Adds item as a delegate of the mailbox at email, using the shared retry path.
        /// </summary>
        public void SetDelegate(DelegateUser item, string email, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "AddDelegate");
                Service.AddDelegate(new Mailbox(email), item);
            }
            catch (Exception ex)
            {
                RetryOrThrow(new Action(() => SetDelegate(item, email, retryCount + 1)), ex, retryCount);
            }
        }

        public void UpdateUserConfiguration(UserConfiguration config, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "UpdateUserConfiguration");
                Service.UpdateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                RetryOrThrow(new Action(() => UpdateUserConfiguration(config, retryCount + 1)), ex, retryCount);
            }
        }

        public void CreateUserConfiguration(UserConfiguration config, int retryCount = 0)
        {
            try
            {
                IncrementCount(null, "CreateUserConfiguration");
                Service.CreateUserConfiguration(config);
            }
            catch (Exception ex)
            {
                RetryOrThrow(new Action(() => CreateUserConfiguration(config, retryCount + 1)), ex, retryCount);
            }
        }

        /// <summary>
        /// Makes a single attempt; exceptions from the service propagate unchanged, with no backoff
        /// or wrapping.
        /// </summary>
        public void CreateRule(Rule rule)
        {
            IncrementCount(null, "CreateRule");
            Service.CreateRule(rule);
        }

        /// <summary>
        /// Shared catch-path helper. Above the limit the error is thrown; otherwise RetryWait
        /// sleeps, re-impersonates or throws, and then action runs the next attempt, usually the
        /// calling method with retryCount + 1. Errors in that nested attempt are handled by its own
        /// catch, so the stack grows by one call per retry.
        /// </summary>
        private T RetryOrThrow<T>(Func<T> action, Exception ex, int retryCount)
        {
            MemoryUtils.FlushMemoryLow();

            if (retryCount > _retryCount)
            {
                ThrowPermanentUserError(ex);
            }

            RetryWait(retryCount, ex);

            return action();
        }
        /// <summary>
        /// Void form of the helper above, used by the delete, out-of-office, delegate and user
        /// configuration calls.
        /// </summary>
        private void RetryOrThrow(Action action, Exception ex, int retryCount)
        {
            MemoryUtils.FlushMemoryLow();

            if (retryCount > _retryCount)
            {
                ThrowPermanentUserError(ex);
            }

            RetryWait(retryCount, ex);

            action();
        }

        /// <summary>
        /// Decides what happens between attempts: it returns after waiting, returns without
        /// waiting, or throws. Unlisted service codes and web errors other than 429 and 503 with a
        /// response return without sleeping, so the next attempt starts immediately.
        /// </summary>
        private void RetryWait(int retryCount, Exception ex)
        {
            if (ex is ServiceRequestException sre)
            {
                _log.Debug("Error.Service.Call {code} {message} ", sre.ResponseCode, sre.Message);

                switch (sre.ResponseCode)
                {
                    case "ErrorServerBusy":
                    case "ErrorNoRespondingCASInDestinationSite":
                    case "ErrorNameResolutionNoResults":
                        Sleep(retryCount, sre.ResponseCode, sre.Message, _maxWaitTime);
                        break;
                    case "ErrorADUnavailable":
                        // Fresh cookies are installed before waiting, so the retried request does
                        // not reuse cookies from the failed one.
                        Service.CookieContainer = new CookieContainer();
                        Sleep(retryCount, sre.ResponseCode, sre.Message, _maxWaitTime);
                        break;
                    //Known permanent errors
                    case "ErrorFolderExists":
                    case "ErrorFolderNotFound":
                    case "ErrorMailboxStoreUnavailable":
                    case "ErrorInvalidUserInfo":
                    case "ErrorNonExistentMailbox":
                    case "ErrorSchemaValidation":
                    case "ErrorAccessDenied":
                        ThrowPermanentUserError(sre);
                        break;
                    // When the server reports a non-primary address, the service is
                    // re-impersonated with the address the server supplied, and RetryWait returns
                    // without sleeping. If that fails, the error becomes permanent.
                    case "ErrorNonPrimarySmtpAddress":
                        if (ApplyImpersonation(sre))
                        {
                            break;
                        }
                        else
                        {
                            ThrowPermanentUserError(sre);
                        }


                        break;

                }
                return;
            }

            if (ex is System.Net.WebException wex)
            {
                _log.Debug("Error.Web.Call {message}", wex.Message);
                // Response is null when no HTTP reply was received, for example on a connection
                // failure; that case still backs off, but with no server hint.
                var webResponse = (HttpWebResponse)wex.Response;

                if (webResponse != null)
                {
                    // Quota exceeded
                    if (webResponse.StatusCode == (HttpStatusCode)507)
                    {
                        throw ex;
                    }
                    // Throttling and service-unavailable replies back off for at least the
                    // server's Retry-After time when one is given; other status codes fall through
                    // without any wait.
                    if (webResponse.StatusCode == (HttpStatusCode)429 ||
                         webResponse.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        Sleep(retryCount, webResponse.StatusCode.ToString(), wex.Message, _maxWaitTime, GetRetryAfter(webResponse));
                        return;
                    }
                }
                else
                {
                    Sleep(retryCount, null, wex.Message, _maxWaitTime, -1);
                }
            }

            // Reached by exceptions that are neither service nor web errors, by web errors other
            // than 429 or 503, and by the null-response case after its sleep.
            _log.Debug("Error.Event.Call, {message}, {retryCount}", ex.Message, retryCount);


        }

        /// <summary>
        /// Converts a Retry-After value in seconds to milliseconds; for example, "30" gives 30000.
        /// A missing header gives -1, meaning no hint. A value that is present but not a whole
        /// number makes TryParse set retryAfter to 0, which never lengthens the wait in Sleep.
        /// </summary>
        public static long GetRetryAfter(HttpWebResponse ws)
        {
            long retryAfter = -1;
            if (ws.Headers != null)
            {
                var retryA = ws.Headers.Get("Retry-After");
                if (!string.IsNullOrEmpty(retryA) && long.TryParse(retryA, out retryAfter))
                {
                    retryAfter = retryAfter * 1000;
                }
            }
            return retryAfter;
        }

        /// <summary>
        /// Backoff starts at 500 ms and doubles per attempt up to maxWaitTime, so attempts 0 to 4
        /// wait 500, 1000, 2000, 4000 and 8000 ms. With a 120000 ms cap, attempt 8 would need
        /// 128000 ms and is held to 120000. A server hint replaces the computed wait only when it
        /// is longer, and the hint is not capped.
        /// </summary>
        public static void Sleep(int retryCount, string code, string message, long maxWaitTime = 10000, long suggestedRetry = -1)
        {
            long waitFor = Math.Min(maxWaitTime, (long)(500 * Math.Pow(2, retryCount)));
            if (suggestedRetry != -1)
            {
                waitFor = Math.Max(waitFor, suggestedRetry);
            }
            _log.Debug("Response.Wait {code} {message} {retry} {wait} ", code, message, retryCount, waitFor);
            // Joining the current thread cannot complete, so this simply blocks until the timeout
            // passes; the milliseconds are multiplied by 10000 because TimeSpan counts 100 ns
            // ticks.
            System.Threading.Thread.CurrentThread.Join(new TimeSpan(waitFor * 10000));
        }

        /// <summary>
        /// Looks below folderId for a subfolder named TeamsMeetingRecordingItems and does nothing
        /// unless exactly one is found. Its items are listed in pages of batchSize with base
        /// properties only. Each item is then fetched again with the migration property set and
        /// passed to messageProcessor, and items that cannot be fetched are skipped.
        /// </summary>
        public void ProcessTeamsPrivateChatMessages(Configuration configuration, StandardFolderId folderId, Action<Message> messageProcessor, int batchSize = 1000)
        {
            _log.Trace("TPC.Read");
            List<PropertyPath> ppc = PropertyPathSets.GetItemBaseProperties();
            var resp = FindFolder(folderId, new FolderShape(ppc), new IndexedPageView(), new IsEqualTo(ItemPropertyPath.DisplayName, "TeamsMeetingRecordingItems"));

            if (resp.Folders?.Count == 1)
            {
                var teamsRecordingFolder = resp.Folders[0];
                var ppsl = PropertyPathSets.GetMigrationProperties(configuration);
                int indexSoFar = 0;
                FindItemResponse fir;
                do
                {
                    _log.Trace("TPC.Read.Batch {batch} {offset}", batchSize, indexSoFar);

                    // Both branches build a view that starts at indexSoFar, counted from the
                    // beginning of the folder.
                    var ip = indexSoFar > 0 ? new Independentsoft.Exchange.IndexedPageView(indexSoFar, IndexBasePoint.Beginning) :
                               new Independentsoft.Exchange.IndexedPageView(0, IndexBasePoint.Beginning);
                    ip.MaxEntriesReturned = batchSize;

                    fir = FindItem(teamsRecordingFolder.FolderId, ppc, ip);

                    // An empty or missing page ends the loop even when the server has not flagged
                    // the last item.
                    if (fir == null || fir.Items == null || !fir.Items.Any())
                    {
                        _log.Trace("TPC.Stop");
                        break;
                    }
                    var remaingItems = fir.IncludesLastItemInRange;
                    // The next page starts at the offset the server reports, not at indexSoFar
                    // plus the number of items seen.
                    indexSoFar = fir.IndexedPagingOffset;

                    foreach (var item in fir.Items)
                    {

                        var msg = GetMessageOrNull(item.ItemId, ppsl);
                        if (msg != null)
                        {
                            messageProcessor(msg);
                        }


                    }
                } while (!fir.IncludesLastItemInRange);


            }

        }
        /// <summary>
        /// Returns true only when the error carries a well-formed primary address and
        /// re-impersonation does not throw. Otherwise it logs and returns false, and RetryWait then
        /// makes the error permanent.
        /// </summary>
        private bool ApplyImpersonation(ServiceRequestException sre)
        {

            try
            {
                if (!string.IsNullOrEmpty(sre.PrimarySmtpAddress) && StringUtil.IsValidEmail(sre.PrimarySmtpAddress))
                {
                    IncrementCount(null, "ApplyImpersonation");
                    Service.ApplyImpersonation(_impersonatedUserId, sre.PrimarySmtpAddress);

                    _log.Debug("PrimarySmtpAddress.Replaced {oldEmail}", sre.PrimarySmtpAddress);

                    return true;

                }
            }
            catch (Exception ex)
            {

                _log.Warn("PrimarySmtpAddress.Replace.Failed {message}", ex.Message);
            }
            _log.Warn("PrimarySmtpAddress.Replace.Failed.ItemDropped");
            return false;
        }

        /// <summary>
        /// Exceptions that are not service errors are rethrown as they are. Service errors are
        /// wrapped in ExchangeServerException with the code appended; for example, the message
        /// "Folder exists" with code ErrorFolderExists becomes "Folder exists. Exception.Code :
        /// ErrorFolderExists".
        /// </summary>
        private static void ThrowPermanentUserError(Exception exception, String message = null)
        {
            if (!(exception is ServiceRequestException sre))
            {
                throw exception;
            }

            var rvm = message ?? sre.Message;
            if (rvm != null && !rvm.EndsWith("."))
            {
                rvm += ".";
            }
            throw new ExchangeServerException($"{rvm} Exception.Code : {sre.ResponseCode}", sre);
        }

        /// <summary>
        /// Builds the counter key from tag, then a dot and className when both are present, under
        /// an Export or Import prefix chosen by _export. For tag CreateFolder, class IPF.Note and
        /// an import, this gives ExchangeWS.Call.Import.CreateFolder.IPF.Note. If both parts are
        /// empty, nothing is counted.
        /// </summary>
        private void IncrementClassCount(string className, string tag)
        {
            string name = string.Empty;
            if (!string.IsNullOrEmpty(tag))
            {
                name = tag;
            }
            if (!string.IsNullOrEmpty(className))
            {
                if (name.Length > 0)
                {
                    name += ".";
                }
                name += className;
            }
            if (!string.IsNullOrEmpty(name))
            {
                ApiStats.IncrementApiLogCount($"ExchangeWS.Call.{(_export ? "Export" : "Import")}.{name}");
            }
        }

        /// <summary>
        /// Item counterpart of IncrementCount, keyed by ItemClass instead of FolderClass.
        /// </summary>
        private void IncrementItemCount(Item item, string tag)
        {
            string className = string.Empty;
            if (item != null && item.ItemClass != null)
            {
                className = item.ItemClass;
            }
            IncrementClassCount(className, tag);
        }

        /// <summary>
        /// A null folder or a null FolderClass counts under the tag alone, which is how every call
        /// here that does not create a folder is recorded.
        /// </summary>
        private void IncrementCount(Folder folder, string tag)
        {
            string className = string.Empty;
            if (folder != null && folder.FolderClass != null)
            {
                className = folder.FolderClass;
            }
            IncrementClassCount(className, tag);
        }
    }
}
