/*
 * Wraps a GData service with retry, back-off and timeout handling for queries, inserts, updates,
 * deletes and batch calls, and adds helpers for ACL feeds and batch results. Each public-facing
 * operation calls a private overload with an attempt index starting at 0. On failure it calls
 * HandleError, which either throws or sleeps and raises the service timeout, and then it calls
 * itself with index + 1. A successful call always resets GMailService.Timeout to
 * Config.GMailTimeout. GMailService must be set through SetGMailService before any service call,
 * because the constructor only stores the configuration. Paged feeds are followed through their
 * next links by recursion.
 */
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using System.Xml;
using System.Linq;

/// <summary>
/// Handles common GData tasks for Google worker.
/// </summary>
internal class GMailServiceBase
{
    /// <summary>
    /// Base delay in milliseconds shared by every instance, since it is static. HandleError sleeps
    /// this flat amount before each retry, and WaitBeforeRetry scales it.
    /// </summary>
    public static int BaseDelayMs = 5000;
    /// <summary>
    /// Timeout last computed by ComputeTimeout; HandleError copies it onto the service before the
    /// next attempt.
    /// </summary>
    protected int RetryTimeout = 0;
    /// <summary>
    /// Attempt counter used only by WaitBeforeRetry, which starts at 1 and advances it after each
    /// sleep.
    /// </summary>
    protected int RetryAttempt = 1;
    /// <summary>
    /// When false, HandleError throws on the first failure instead of retrying.
    /// </summary>
    protected bool RetryEnabled = true;
    /// <summary>
    /// Initialised from BaseDelayMs when the instance is created, so a later change to the static
    /// value shows up only after WaitBeforeRetry recomputes it.
    /// </summary>
    protected int CurrentDelay = BaseDelayMs;
    protected string ContextName;
    protected Authenticator Authenticator;
    protected List<string> AddressList = new List<string>();
    protected IGMailService GMailService;
    protected Configuration Config;

    public GMailServiceBase(Configuration configuration)
    {
        Config = configuration;
    }

    /// <summary>
    /// Logger name comes from StringResolver rather than a literal.
    /// </summary>
    private static NLog.Logger log = NLog.LogManager.GetLogger(StringResolver.GetString(1460002943));

    /// <summary>
    /// Gets the mail service.
    /// </summary>
    /// <returns>The mail service.</returns>
    public IGMailService GetGMailService()
    {
        return GMailService;
    }

    /// <summary>
    /// Sets the mail service.
    /// </summary>
    /// <param name="svc">The mail service.</param>
    public void SetGMailService(IGMailService svc)
    {
        GMailService = svc;
    }

    public bool IsRetryEnabled()
    {
        // Reports the flag HandleError checks before allowing another attempt.
        return RetryEnabled;
    }

    public void SetRetryEnabled(bool doAbortOnError)
    {
        // The value is stored directly as RetryEnabled, so passing true allows retries.
        RetryEnabled = doAbortOnError;
    }

    /// <summary>
    /// Sleeps the progressively based on CurrentDelay.
    /// </summary>
    protected void WaitBeforeRetry()
    {
        // Computes the delay from RetryAttempt and then advances it. Attempt 1 sleeps 5000 ms,
        // attempt 2 sleeps 5000 × 4 = 20000, attempt 3 sleeps 40000, and attempt 7 gives 640000,
        // which is capped at 600000.
        if (RetryAttempt == 1)
        {
            CurrentDelay = BaseDelayMs;
        }
        else
        {
            // The cast to int truncates the double returned by Math.Pow; for these small exponents
            // the result is exact.
            CurrentDelay = BaseDelayMs * (int)Math.Pow(2, RetryAttempt);
        }
        if (CurrentDelay > 600000)
        {
            CurrentDelay = 600000; // Max 10 Minutess
        }
        // A zero or negative delay, which is possible because BaseDelayMs is public, skips the
        // sleep but still advances the counter.
        if (CurrentDelay > 0 && CurrentDelay < 600001)
        {
            Thread.Sleep(CurrentDelay);
        }
        RetryAttempt++;
    }

    /// <summary>
    /// Progressives the timeout.
    /// </summary>
    /// <param name="i">The index.</param>
    protected void ComputeTimeout(int i)
    {
        // Doubles the configured timeout per retry index. With a GMailTimeout of 30000, index 0
        // gives 30000, index 1 gives 60000 and index 3 gives 240000.
        if (i == 0)
        {
            RetryTimeout = Config.GMailTimeout;
            if (RetryTimeout > Int32.MaxValue)
            {
                RetryTimeout = Int32.MaxValue;
            }
            return;
        }

        RetryTimeout = Config.GMailTimeout * (int)Math.Pow(2, i);
        if (RetryTimeout > Int32.MaxValue)
        {
            RetryTimeout = Int32.MaxValue;
        }
    }

    /// <summary>
    /// Builds a key-to-entry map across all pages of a feed. With no extension name, the key is the
    /// lower-cased address resolved from the last path segment of the entry id. Otherwise the key
    /// is the value of the named extended property, and entries without that property are left out.
    /// </summary>
    protected Dictionary<string, AbstractEntry> GetEntriesByKey(AbstractFeed feed, string extensionName)
    {
        var result = new Dictionary<string, AbstractEntry>();
        foreach (AbstractEntry entry in feed.Entries)
        {
            if (extensionName == null)
            {
                // An id with no slash is used whole as the key, with no address resolution and no
                // lower-casing.
                var uri = entry.Id.AbsoluteUri;
                var l = uri.LastIndexOf('/');
                if (l == -1)
                {
                    result[uri] = entry;
                }
                else
                {
                    // Lower-casing means ids that differ only in case land on the same key, and
                    // the later entry wins.
                    string email = GoogleAddressUtil.GetEmail(uri.Substring(l + 1), Config, false).ToLowerInvariant();
                    result[email] = entry;
                }
            }
            else
            {
                var entryKey = GetEntryValue(extensionName, entry);
                if (entryKey != null)
                {
                    result[entryKey] = entry;
                }
            }
        }

        // Looks for the feed's next-page link; when there is none, the recursion stops and only
        // this page's entries are returned.
        var link = feed.Links.FindService(mireza.Migration.Google.GDataParserSource.Next, null);
        if (link != null)
        {
            string next = link.HRef.ToString();
            // Every occurrence of "https" in the link is replaced with the configured scheme, not
            // just the prefix.
            next = next.Replace("https", Config.HttpScheme);
            FeedQuery query = new FeedQuery();
            query.Uri = new Uri(next);
            // The next page is fetched only when the parsed query carries a positive start index.
            if (query.StartIndex > 0)
            {
                // QueryFeed asks for Int32.MaxValue entries and retries on failure, and each
                // further page recurses once more.
                var nextFeed = QueryFeed(query);

                foreach (KeyValuePair<string, AbstractEntry> kvp in GetEntriesByKey(nextFeed, extensionName))
                {
                    // The indexer: a key already taken on an earlier page is replaced.
                    result[kvp.Key] = kvp.Value;
                }

            }
        }

        return result;
    }

    /// <summary>
    /// Returns the value of the first extended property whose name matches exactly, using a
    /// case-sensitive comparison, or null when none matches.
    /// </summary>
    private static string GetEntryValue(string extensionName, AbstractEntry entry)
    {
        if (entry.ExtensionElements.Count > 0)
        {
            foreach (IExtensionElementFactory factory in entry.ExtensionElements)
            {
                ExtendedProperty prop = factory as ExtendedProperty;
                if (prop != null && prop.Name.Equals(extensionName))
                {
                    return prop.Value;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets as list of ACL's on a specific URI
    /// </summary>
    /// <returns>The ACL.</returns>
    /// <param name="link">link to the acl feed</param>
    protected AclFeed GetAclFeed(string link)
    {
        var query = new AclQuery();
        query.Uri = new Uri(link);
        // Fetches the feed once, with no page-size override but with retries through HandleError.
        // The as-cast yields null if the result is not an AclFeed.
        return QueryFeedOnce(query) as AclFeed;
    }

    /// <summary>
    /// Gets as list of ACL's on a specific URI
    /// </summary>
    /// <returns>The ACL.</returns>
    /// <param name="svc">service to query</param>
    /// <param name="link">link to the acl feed</param>
    protected AclFeed GetAclFeed(Service svc, string link)
    {
        var query = new AclQuery();
        query.Uri = new Uri(link);
        // Same as the overload above, but queries the given service instead of
        // GMailService.Service. The timeout reset after success still targets GMailService.
        return QueryFeedOnce(svc, query) as AclFeed;
    }

    /// <summary>
    /// Inserts the acl entry for a specific entity(calendar or mail) and scope
    /// </summary>
    /// <param name="link">link to the acl feed</param>
    /// <param name="scopeValue">Scope Value</param>
    /// <param name="scopeType">Scopde Type</param>
    /// <param name="roleValue">Role Value</param>
    protected void AddAclEntry(string link, string scopeValue, string scopeType, string roleValue)
    {
        AddAclEntry(link, scopeValue, scopeType, roleValue, false);
    }

    /// <summary>
    /// Inserts the acl entry for a specific entity(calendar or mail) and scope
    /// </summary>
    /// <param name="link">link to the acl feed</param>
    /// <param name="scopeValue">Scope Value</param>
    /// <param name="scopeType">Scopde Type</param>
    /// <param name="roleValue">Role Value</param>
    /// <param name="doThrow">
    /// If true error will be rethrow, 
    /// otherwise an warning will logged.
    /// </param>
    protected void AddAclEntry(string link, string scopeValue, string scopeType, string roleValue, bool doThrow)
    {
        try
        {
            // The entry carries only scope and role; the link decides which object it is attached
            // to.
            AclEntry entry = new AclEntry()
            {
                Scope = new AclScope()
                {
                    Value = scopeValue,
                    Type = scopeType
                },
                Role = new AclRole(roleValue)
            };



            // The two messages make InsertEntry return null without retrying when the response
            // names an unknown user or group. That case is neither logged as a warning nor thrown
            // here.
            InsertEntry(
                new Uri(link),
                entry,
                new[] { "Not a valid user or group email address", "getMember failed" });

        }
        catch (Exception ex)
        {
            string responseString = ex.Message;

            // The server response body, when present, is appended to the message so the warning
            // shows the reason given by the server.
            if (ex is GDataRequestException)
            {
                responseString += ((GDataRequestException)ex).ResponseString;
            }


            log.Warn("AddAclEntry failed: Entry: " + scopeValue + " Msg:" + responseString);
            if (doThrow)
            {
                // Rethrows the original exception after logging, which happens only when the
                // caller asked for it.
                throw;
            }
        }
    }

    /// <summary>
    /// Deletes  the acl entry for a specific entity(calendar or mail) and scope
    /// </summary>
    /// <param name="objectAclFeed">link to the acl feed</param>
    /// <param name="jsonObjectId">Id of the user whose entry is deleted</param>
    public void DeleteAcl(string objectAclFeed, string jsonObjectId)
    {
        Uri aclFeed = new Uri(objectAclFeed);

        // delete root uri 
        String rootUri = aclFeed.GetLeftPart(UriPartial.Path);

        // delete query
        String deleteQuery = aclFeed.Query.TrimStart('?');
        deleteQuery += "&alt=atom&v=2";

        // create edit url for delete
        String deleteUrl = string.Format("{0}/user/{1}?{2}", rootUri, jsonObjectId, deleteQuery);

        AclEntry entry = new AclEntry();
        // Delete only needs the edit URI, so a bare entry carrying that URI is enough.
        entry.EditUri = deleteUrl;

        try
        {
            // DeleteEntry retries through HandleError; once retries run out, the exception it
            // throws is caught below and logged as a warning only.
            DeleteEntry(entry);
        }
        catch (Exception ex)
        {
            log.Warn("RemoveRemmovedCalendars: DeleteAclEntry :{0} email {1}{2}", objectAclFeed,
                jsonObjectId, ex.Message);
        }
    }

    /// <summary>
    /// Collects every matching extended-property value across all pages. Unlike GetEntryValue, it
    /// keeps every match in an entry, keeps duplicates, and preserves page order.
    /// </summary>
    protected List<string> GetExtensionValues(AbstractFeed feed, string extensionName)
    {
        List<string> values = new List<string>();

        foreach (AbstractEntry entry in feed.Entries)
        {
            if (entry.ExtensionElements.Count > 0)
            {
                foreach (IExtensionElementFactory factory in entry.ExtensionElements)
                {
                    ExtendedProperty prop = factory as ExtendedProperty;
                    if (prop != null && prop.Name.Equals(extensionName))
                    {
                        values.Add(prop.Value);
                    }
                }
            }
        }

        var link = feed.Links.FindService(mireza.Migration.Google.GDataParserSource.Next, null);
        if (link != null)
        {
            string next = link.HRef.ToString();
            next = next.Replace("https", Config.HttpScheme);
            FeedQuery query = new FeedQuery();
            query.Uri = new Uri(next);
            if (query.StartIndex > 0)
            {
                var nextFeed = QueryFeed(query);

                // The values from later pages are appended after this page's values.
                foreach (string value in GetExtensionValues(nextFeed, extensionName))
                {
                    values.Add(value);
                }

            }
        }

        return values;
    }


    protected void DeleteEntry(AbstractEntry entry)
    {
        DeleteEntry(entry, 0);
    }

    /// <summary>
    /// Retries by recursion until HandleError throws. The timeout reset below runs once per
    /// successful frame, and each outer frame then runs it again as it unwinds.
    /// </summary>
    private void DeleteEntry(AbstractEntry entry, int index)
    {
        try
        {
            GMailService.Service.Delete(entry);
        }
        catch (Exception ex)
        {
            HandleError(ex, "Delete", index);
            // The retry's result is not returned, so control falls through to the timeout reset
            // after the recursive call succeeds.
            DeleteEntry(entry, index + 1);
        }

        GMailService.Timeout = Config.GMailTimeout;
    }

    protected AtomEntry UpdateEntry(AbstractEntry entry)
    {
        return UpdateEntry(entry, 0);
    }

    private AtomEntry UpdateEntry(AbstractEntry entry, int index)
    {
        AbstractEntry updatedEntry = null;
        try
        {
            updatedEntry = GMailService.Service.Update(entry);
        }
        catch (Exception ex)
        {
            HandleError(ex, "Update", index);
            // Returns the retry's result, so only the innermost successful call actually performs
            // the update.
            return UpdateEntry(entry, index + 1);
        }
        GMailService.Timeout = Config.GMailTimeout;
        return updatedEntry;
    }

    protected AtomEntry InsertEntry(Uri uri, AbstractEntry entry)
    {
        bool endProcess = false;
        // The end-process flag is a local that the caller never sees.
        return InsertEntry(uri, entry, ref endProcess);
    }

    protected AtomEntry InsertEntry(Uri uri, AbstractEntry entry, ref bool endProcess)
    {
        return InsertEntry(uri, entry, null, 0, ref endProcess);
    }

    protected AtomEntry InsertEntry(Uri uri, AbstractEntry entry, string[] retryOnErrorMsgs)
    {
        bool endProcess = false;
        return InsertEntry(uri, entry, retryOnErrorMsgs, 0, ref endProcess);
    }

    /// <summary>
    /// The ref flag is set to true by RetryIfFailed on any exception, even when a later retry
    /// succeeds, so callers can tell that at least one attempt failed. A null return means a listed
    /// message matched and no retry was made.
    /// </summary>
    protected AtomEntry InsertEntry(Uri uri, AbstractEntry entry, string[] retryOnErrorMsgs, int index, ref bool inSeExitsException)
    {
        // Logs the attempt index with the batch id, or with the target URI when the entry has no
        // batch data.
        log.Debug($"{index},{(entry.BatchData != null ? entry.BatchData.Id : uri.ToString())}");
        AbstractEntry result = null;
        try
        {
            result = GMailService.Service.Insert(uri, entry);
        }
        catch (Exception ex)
        {

            // Asked before HandleError, so a matching message ends the insert without any sleep or
            // timeout change.
            if (!RetryIfFailed(retryOnErrorMsgs, ref inSeExitsException, ex)){
                return null;
            }
            HandleError(ex, "Insert", index);
            return InsertEntry(uri, entry, retryOnErrorMsgs, index + 1, ref inSeExitsException);
        }

        GMailService.Timeout = Config.GMailTimeout;
        return result;
    }

    /// <summary>
    /// Returns false, meaning do not retry, only when a message list is given, the exception is a
    /// GDataRequestException with a response, and the exception has an inner exception. In that
    /// case a listed message must appear in the inner message or in the response text. Every other
    /// case returns true.
    /// </summary>
    private bool RetryIfFailed(string[] retryOnErrorMsgs, ref bool inSeExitsException, Exception ex)
    {
        // Set before any check, so the flag reports that an exception happened, not whether it
        // matched.
        inSeExitsException = true; 
        
        string responseString = null;

        if (ex is GDataRequestException)
        {
            responseString = ((GDataRequestException)ex).ResponseString;
        }

        if (retryOnErrorMsgs != null && responseString != null && ex.InnerException != null)
        {
            foreach (string retryOnErrorMsg in retryOnErrorMsgs)
            {
                if (ex.InnerException != null && ex.InnerException.Message.Contains(retryOnErrorMsg))
                {
                    // The timeout is restored here because the insert path returns without
                    // reaching its own reset.
                    GMailService.Timeout = Config.GMailTimeout;
                    log.Debug("Exists service exception:" + responseString);
                    return false;
                }

                if (!string.IsNullOrEmpty(responseString) && responseString.Contains(retryOnErrorMsg))
                {
                    GMailService.Timeout = Config.GMailTimeout;
                    log.Debug("Exists service exception:" + responseString);
                    return false;
                }
            }
        }
        return true;
    }

    protected AbstractFeed QueryFeed(FeedQuery query)
    {
        return QueryFeed(query, true, 0);
    }

    protected AbstractFeed QueryFeed(FeedQuery query, bool retrieveAllByDefault)
    {
        return QueryFeed(query, retrieveAllByDefault, 0);
    }


    protected AbstractFeed QueryFeedOnce(FeedQuery query)
    {
        return QueryFeed(query, false, 0);
    }

    protected AbstractFeed QueryFeedOnce(Service service, FeedQuery query)
    {
        return QueryFeed(service, query, false, 0);
    }

    /// <summary>
    /// Uses the main service. The retrieve-all flag sets the page size to Int32.MaxValue so a
    /// single request returns as many entries as the server allows.
    /// </summary>
    protected AbstractFeed QueryFeed(FeedQuery query, bool retrieveAllByDefault, int index)
    {
        return QueryFeed(GMailService.Service, query, retrieveAllByDefault, index);
    }

    protected AbstractFeed QueryFeed(Service service, FeedQuery query, bool retrieveAllByDefault, int index)
    {
        if (retrieveAllByDefault)
        {
            query.NumberToRetrieve = Int32.MaxValue;
        }

        AbstractFeed resultsFeed = null;
        try
        {
            // The cast assumes the service returns a feed type derived from AbstractFeed; any
            // other type would throw here and be retried like a service error.
            resultsFeed = (AbstractFeed)service.Query(query);
        }
        catch (Exception ex)
        {
            HandleError(ex, "DoQuery", index);
            // The same query object is reused, so the NumberToRetrieve value set above carries
            // over to the retry.
            return QueryFeed(service, query, retrieveAllByDefault, index + 1);
        }

        GMailService.Timeout = Config.GMailTimeout;
        return resultsFeed;
    }


    protected System.IO.Stream QueryStream(Uri uri)
    {
        return QueryStream(uri, 0);
    }
    private System.IO.Stream QueryStream(Uri uri, int index)
    {
        System.IO.Stream result = null;

        try
        {
            // Returns the raw response stream; the caller owns it and must dispose it.
            result = GMailService.Service.Query(uri);
        }
        catch (Exception ex)
        {
            HandleError(ex, "DoQuery", index);
            return QueryStream(uri, index + 1);
        }

        GMailService.Timeout = Config.GMailTimeout;

        return result;
    }

    protected AbstractFeed ExecuteBatch(AbstractFeed feed, AtomFeed batchFeed)
    {
        return ExecuteBatch(feed, batchFeed, 0);
    }

    /// <summary>
    /// No try/catch here, so a batch failure propagates immediately without retry; the index is
    /// only logged.
    /// </summary>
    private AbstractFeed ExecuteBatch(AbstractFeed feed, AtomFeed batchFeed, int index)
    {
        log.Debug(string.Format("Batch:{0}", index));
        Uri batchUri = new Uri(feed.Batch);
        return (AbstractFeed)GMailService.Service.Batch(batchFeed, batchUri);
    }

    protected AbstractFeed ExecuteBatchWithRetry(Uri uri, AtomFeed batchFeed, int index)
    {
        log.Debug(string.Format("Batch:{0}", index));
        AbstractFeed d = null;
        try
        {
            // The URI is used as given, so a caller that needs extra query parameters must add
            // them first, as BatchFromFeedUri does.
            d = (AbstractFeed)GMailService.Service.Batch(batchFeed, uri);
        }
        catch (Exception ex)
        {
            // Once the controller is stopping, the error is passed on without a retry.
            if (!Controller.Stop)
            {
                HandleError(ex, "BatchProcess", index);
                return ExecuteBatchWithRetry(uri, batchFeed, index + 1);
            }
            throw;
        }

        GMailService.Timeout = Config.GMailTimeout;
        return d;
    }

    /// <summary>
    /// Decides whether a failed call may be retried. A GDataRequestException whose inner message
    /// parses to status 409 is thrown at once. Once retries are exhausted or disabled, a
    /// GDataRequestException is rethrown and any other exception is wrapped in a BatchException.
    /// Otherwise the method sleeps and sets a larger timeout for the next attempt.
    /// </summary>
    protected void HandleError(Exception ChilkatDotNet4Exception, string callingMethodName, int index)
    {
        String exceptionMessage = ChilkatDotNet4Exception.Message;
        bool isMyException = false;
        if (ChilkatDotNet4Exception.InnerException != null)
        {
            // Joins the outer and inner messages with a colon and a newline, so both appear in
            // logs and in the wrapped exception.
            if (!exceptionMessage.EndsWith(":"))
            {
                exceptionMessage += ":";
            }

            exceptionMessage = exceptionMessage + Environment.NewLine +
                ChilkatDotNet4Exception.InnerException.Message;
        }

        // An exact type check, so subclasses of GDataRequestException are treated like any other
        // exception here.
        if (ChilkatDotNet4Exception.GetType() == typeof(GDataRequestException))
        {
            isMyException = true;

            if (ChilkatDotNet4Exception.InnerException != null)
            {
                BatchResult result =
                    ParseBatchResult(ChilkatDotNet4Exception.InnerException.Message,
                    ((GDataRequestException)ChilkatDotNet4Exception).ResponseString);
                // A 409 is never retried, whatever the remaining retry count.
                if (result != null && result.Code == 409)
                {
                    log.Warn("ManageExeception {0}{1}", exceptionMessage,
                        ((GDataRequestException)ChilkatDotNet4Exception).ResponseString);

                    throw ChilkatDotNet4Exception;
                }
            }
        }

        // Index counts completed attempts from 0. With GMailRetryCount = 3, indexes 0 to 2 retry
        // and index 3 throws, which allows four attempts in total.
        if (!this.RetryEnabled || index > Config.GMailRetryCount - 1)
        {
            // The timeout is restored before throwing, so the next operation does not inherit a
            // raised timeout.
            GMailService.Timeout = Config.GMailTimeout;

            if (isMyException)
            {
                log.Warn("ManageExeception {0}{1}", exceptionMessage,
                    ((GDataRequestException)ChilkatDotNet4Exception).ResponseString);
            }

            if (isMyException)
            {
                throw ChilkatDotNet4Exception;
            }
            else
            {
                throw new BatchException(
                    string.Format("ManageExeception {0} Exception {1}",
                    callingMethodName, exceptionMessage));
            }
        }

        log.Debug("Retry" + callingMethodName + " Worker. " + exceptionMessage);

        // The sleep is always BaseDelayMs; only the timeout grows with the index.
        Thread.Sleep(BaseDelayMs);
        // Uses the index of the attempt that just failed, so the first retry runs with the plain
        // configured timeout.
        ComputeTimeout(index);
        GMailService.Timeout = RetryTimeout;
    }

    /// <summary>
    /// Builds a readable message. When the inner message parses as a batch result, its reason and
    /// code are appended; otherwise the raw response is appended for a GDataRequestException, and
    /// any other exception gives just its own message.
    /// </summary>
    public static string GetBatchErrorMessage(Exception ChilkatDotNet4Exception)
    {
        if (ChilkatDotNet4Exception is GDataRequestException)
        {
            if (ChilkatDotNet4Exception.InnerException != null)
            {
                BatchResult result =
                    ParseBatchResult(ChilkatDotNet4Exception.InnerException.Message,
                    ((GDataRequestException)ChilkatDotNet4Exception).ResponseString);
                if (result != null)
                {
                    return ChilkatDotNet4Exception.Message +
                        StringResolver.GetString(1460004016) + result.Reason +
                        StringResolver.GetString(1460002292) + result.Code +
                        StringResolver.GetString(1460002287);
                }
            }
            return ChilkatDotNet4Exception.Message + Environment.NewLine + ((GDataRequestException)ChilkatDotNet4Exception).ResponseString;
        }

        return ChilkatDotNet4Exception.Message;
    }

    /// <summary>
    /// Always returns a result carrying the given id. The code and reason come from parsing the
    /// inner message when that succeeds; otherwise the code is 500 and the reason is the
    /// exception's message.
    /// </summary>
    protected static BatchResult CreateBatchResult(string id, GDataRequestException exception)
    {
        // This default object is replaced by the parsed one, or by a fresh 500 result, whenever
        // there is an inner exception.
        BatchResult result = new BatchResult();

        if (exception.InnerException != null)
        {
            result = ParseBatchResult(exception.InnerException.Message,
               exception.ResponseString);
            if (result == null)
            {
                result = new BatchResult();
                result.Code = 500;
                result.Reason = exception.Message;
            }

            result.Id = id;
        }
        else
        {
            result.Id = id;
            result.Code = 500;
            result.Reason = exception.Message;
        }


        return result;
    }

    /// <summary>
    /// Expects text after the first colon that starts with a status code, followed by a newline and
    /// a reason. For example, "failed: 409" followed by a newline and "Conflict" gives code 409.
    /// Null is returned when there is no colon, no newline, or no parseable number.
    /// </summary>
    public static BatchResult ParseBatchResult(String exceptionMessage, String responseString)
    {
        BatchResult result = new BatchResult();

        int messagePos = exceptionMessage.IndexOf(':');

        if (messagePos == -1)
        {
            return null;
        }

        if (exceptionMessage.Length < messagePos + 1)
        {
            return null;
        }

        string excepcionMessagePart = exceptionMessage.Substring(messagePos + 1);

        // Strips closing HTML tags that could otherwise end up in the reason text.
        excepcionMessagePart = excepcionMessagePart.Replace("</HTML>", string.Empty);
        excepcionMessagePart = excepcionMessagePart.Replace("</BODY>", string.Empty);

        excepcionMessagePart = excepcionMessagePart.Trim();
        int reasonPos = excepcionMessagePart.IndexOf(Environment.NewLine);

        if (reasonPos == -1)
        {
            return null;
        }

        if (excepcionMessagePart.Length < reasonPos + 1)
        {
            return null;
        }

        int codeValue;

        // The substring reaches one character past the code; Int32.TryParse accepts surrounding
        // white space, so a trailing line-break character does not stop the parse.
        if (!Int32.TryParse(excepcionMessagePart.Substring(0, reasonPos + 1), out codeValue))
        {
            return null;
        }

        result.Code = codeValue;

        result.Reason = excepcionMessagePart.Substring(reasonPos + 1);

        // Adds any message and reason pulled from the response body to the reason text.
        if (responseString != null)
        {
            result.Reason = result.Reason + Environment.NewLine + ExtractReasonFromResponse(responseString);
        }
        return result;
    }

    /// <summary>
    /// Returns non-XML text unchanged. For XML, it collects the text of each message and reason
    /// element in document order, for example a newline, then "Message:Not found", then a tab and
    /// "Reason:notFound". Any read error gives an empty string.
    /// </summary>
    private static string ExtractReasonFromResponse(string responseString)
    {
        try
        {
            string result = string.Empty;

            if (!responseString.StartsWith("<?xml"))
            {
                return responseString;
            }
            // Has no resolver and ignores DTDs, so the reader follows no external references while
            // scanning the response.
            using (XmlReader reader = new XmlTextReader(new StringReader(responseString)) { XmlResolver = null, DtdProcessing = DtdProcessing.Ignore })
            {
                while (!reader.EOF)
                {
                    reader.Read();
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.Name)
                    {
                        case "message":
                            // The first item is preceded by a newline and every later one by a
                            // tab.
                            if (string.IsNullOrEmpty(result))
                            {
                                result += Environment.NewLine;
                            }
                            else
                            {
                                result += "\t";
                            }
                            // ReadString moves the reader past the element's text, so the loop
                            // continues from after it.
                            result = result + "Message:" + reader.ReadString();
                            break;
                        case "reason":
                            if (string.IsNullOrEmpty(result))
                            {
                                result += Environment.NewLine;
                            }
                            else
                            {
                                result += "\t";
                            }
                            result = result + "Reason:" + reader.ReadString();
                            break;
                    }
                }
            }
            return result;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Loads the feed with full retrieval and retries, then posts the batch to the feed's own batch
    /// link without retrying.
    /// </summary>
    protected BatchResult[] BatchByUri(IEntryHolder[] entries, string feedUri)
    {
        FeedQuery query = new FeedQuery();
        query.Uri = new Uri(feedUri);
        AbstractFeed feed = QueryFeed(query);
        return BatchEntries(entries, feed);
    }

    /// <summary>
    /// Loads the feed once and posts the batch with retries. The version suffix is appended as
    /// plain text, so the batch link needs an existing query string for the result to be well
    /// formed.
    /// </summary>
    protected BatchResult[] BatchFromFeedUri(IEntryHolder[] entries, string feedUri, bool appendAtomVersion)
    {
        FeedQuery query = new FeedQuery();
        query.Uri = new Uri(feedUri);
        AbstractFeed feed = QueryFeedOnce(query);
        string batchUri = feed.Batch;
        if (appendAtomVersion)
        {
            batchUri += "&alt=atom&v=2";
        }
        return BatchEntries(entries, feed, new Uri(batchUri));
    }

    private BatchResult[] BatchEntries(IEntryHolder[] entries, AbstractFeed feed)
    {
        List<BatchResult> results = new List<BatchResult>();
        // The batch feed is built from the source feed, and each holder adds one entry in array
        // order.
        AtomFeed batchFeed = new AtomFeed(feed);
        for (int i = 0; i < entries.Length; i++)
        {
            batchFeed.Entries.Add(entries[i].GetEntry());
        }
        AbstractFeed resultFeed = ExecuteBatch(feed, batchFeed);
        return CollectBatchResults(results, resultFeed);
    }

    private BatchResult[] BatchEntries(IEntryHolder[] entries, AbstractFeed feed, Uri batchUri)
    {
        List<BatchResult> results = new List<BatchResult>();
        AtomFeed batchFeed = new AtomFeed(feed);
        for (int i = 0; i < entries.Length; i++)
        {
            batchFeed.Entries.Add(entries[i].GetEntry());
        }
        AbstractFeed resultFeed = ExecuteBatchWithRetry(batchUri, batchFeed, 0);
        return CollectBatchResults(results, resultFeed);
    }

    /// <summary>
    /// Turns each returned entry into a result with its id, status code and reason. A status of -1
    /// throws a BatchException for the whole batch, and the results already collected are
    /// discarded.
    /// </summary>
    private BatchResult[] CollectBatchResults(List<BatchResult> results, AbstractFeed resultFeed)
    {
        foreach (AtomEntry entry in resultFeed.Entries)
        {
            BatchResult result = new BatchResult();
            result.Id = entry.BatchData.Id;
            result.Code = entry.BatchData.Status.Code;
            if (result.Code == -1)
            {
                string reason = StringResolver.GetString(1460002138);
                // An interrupt reason, when present, replaces the default text.
                if (entry.BatchData.Interrupt != null)
                {
                    reason = entry.BatchData.Interrupt.Reason;
                }
                if (reason.Contains(StringResolver.GetString(1460002120)))
                {
                    reason += StringResolver.GetString(1460002114);
                }
                log.Error(StringResolver.GetString(1460002088) + result.Id + StringResolver.GetString(1460001985) + reason);
                throw new BatchException(string.Format(StringResolver.GetString(1460002019), reason, result.Id));
            }
            result.Reason = entry.BatchData.Status.Reason;
            results.Add(result);
        }
        return results.ToArray();
    }

    /// <summary>
    /// Matches the user name exactly, using a case-sensitive comparison. A null role matches any
    /// role the user holds, and an ACL list with no matching item returns false.
    /// </summary>
    protected bool HasAclForUser(IContainsAcls g, string userName, string acl)
    {
        foreach (AclItem item in g.AclList)
        {
            if (item.User != null && item.User.Equals(userName))
            {
                if (acl == null || acl.Equals(item.Role))
                {
                    return true;
                }
            }
        }
        return false;

    }
}
