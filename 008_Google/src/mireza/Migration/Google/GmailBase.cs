/*
 * Wraps a GData service so that inserts, updates, deletes, queries and batches are retried, and
 * reads paged feeds into lists or maps. Each request method calls _service.Service, and any
 * exception goes to HandleException. HandleException either throws (a 409 conflict, retries used
 * up, or ProcessExceptions turned off) or sleeps, widens the service timeout through SetTimeout
 * and returns, after which the caller calls itself again with retryCount + 1. After a success the
 * service timeout goes back to the configured GMailTimeout. Error text is parsed by
 * ProcessExceptionMessage into a BatchResult code and reason, and batch responses are turned into
 * BatchResult arrays.
 */
using Google.GData.Client;
using Google.GData.AccessControl;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using mireza.Migration.Core;
using System.Xml;
using Google.GData.Extensions;

namespace mireza.Migration.Google
{
    partial class GMailBase
    {
        /// <summary>
        /// Timeout computed by SetTimeout for the next attempt; HandleException copies it onto the
        /// service before the caller retries.
        /// </summary>
        protected int _timeoutMilliseconds;
        protected string _userId;
        protected global::Google.GData.Client.Authenticator authenticator;

        /// <summary>
        /// Every request method dereferences this, so it must be assigned through GMailService
        /// before any of them runs.
        /// </summary>
        protected IGMailService _service;
        protected mireza.Migration.Core.Configuration _configuration;
        /// <summary>
        /// Public and static, so a change affects every instance: it is the base of BackoffWait and
        /// the fixed pause in HandleException.
        /// </summary>
        public static int BASE_BACKOFF_TIME = 5000;
        /// <summary>
        /// State kept between BackoffWait calls; the retry count starts at 1 and is only ever
        /// incremented here, never reset.
        /// </summary>
        protected int _backoffMilliseconds = BASE_BACKOFF_TIME;
        protected int _backoffRetryCount = 1;

        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(Globalization.Gsm.REPLACE_IN_SOURCE);

        /// <summary>
        /// When false, HandleException throws on the first failure instead of allowing a retry.
        /// </summary>
        protected bool _processExceptions = true;

        public GMailBase(Configuration config)
        {
            this._configuration = config;
        }

        public IGMailService GMailService
        {
            get { return this._service; }
            set { this._service = value; }
        }

        public bool ProcessExceptions
        {
            get { return this._processExceptions; }
            set { this._processExceptions = value; }
        }

        protected List<string> _ids = new List<string>();

        /// <summary>
        /// Exponential delay from the stored retry count: count 1 gives 5000 ms, count 2 gives
        /// 5000*2^2 = 20000, count 3 gives 40000, and count 7 gives 640000, which is capped. The
        /// count grows after every call, so repeated calls wait longer each time.
        /// </summary>
        protected void BackoffWait()
        {
            // wait before retrying the request.
            if (_backoffRetryCount == 1)
            {
                _backoffMilliseconds = BASE_BACKOFF_TIME;
            }
            else
            {
                _backoffMilliseconds = BASE_BACKOFF_TIME * (int)Math.Pow(2, _backoffRetryCount);
            }

            // Ten-minute ceiling on a single wait.
            if (_backoffMilliseconds > 600000)
            {
                _backoffMilliseconds = 600000;
            }

            if (_backoffMilliseconds > 0 && _backoffMilliseconds < 6000001)
            {
                Thread.Sleep(_backoffMilliseconds);
            }
            _backoffRetryCount++;
        }


        /// <summary>
        /// Retry 0 uses the configured timeout as it is; later retries double it each time, so
        /// GMailTimeout 30000 with retry 2 gives 30000*4 = 120000 ms.
        /// </summary>
        protected void SetTimeout(int retryCount)
        {
            if (retryCount == 0)
            {
                this._timeoutMilliseconds = _configuration.GMailTimeout;
                if (_timeoutMilliseconds > Int32.MaxValue)
                {
                    _timeoutMilliseconds = Int32.MaxValue;
                }
            }
            else
            {
                _timeoutMilliseconds = _configuration.GMailTimeout * (int)Math.Pow(2, retryCount);
                if (_timeoutMilliseconds > Int32.MaxValue)
                {
                    _timeoutMilliseconds = Int32.MaxValue;
                }
            }
        }

        /// <summary>
        /// Builds a key-to-entry map across all pages of the feed. With a null property, the key is
        /// the last path segment of the entry Id, passed through GoogleAddressUtil.GetEmail for the
        /// import direction and lowercased; if the Id has no '/', the whole URI is the key. With a
        /// property, the key is that extended property's value, and entries without it are skipped.
        /// Within one page a repeated key overwrites the earlier entry, but keys repeated across
        /// pages make map.Add throw.
        /// </summary>
        protected Dictionary<string, AbstractEntry> ReadQueryWithEntry(AbstractFeed feed, string property)
        {

            Dictionary<string, AbstractEntry> map = new Dictionary<string, AbstractEntry>();

            foreach (AbstractEntry entry in feed.Entries)
            {
                if (property == null)
                {
                    //use the id so this corresponds to a user id
                    string uri = entry.Id.AbsoluteUri;
                    int lastIndex = uri.LastIndexOf('/');
                    if( lastIndex == -1 )
                    {
                        map[uri] = entry;
                    }
                    else
                    {

                        string extractedMail = uri.Substring(lastIndex + 1);
                        string actualEmail = GoogleAddressUtil.GetEmail(extractedMail
                                                , this._configuration
                                                , Core.Enums.Direction.Import);
                        map[actualEmail.ToLowerInvariant()] = entry;
                    }
                }
                else
                {
                    string key = GetMetadataPropertyValue(property, entry);
                    if (key != null)
                    {
                        map[key] = entry;
                    }
                }
            }

            // The next link is rewritten from the fixed host prefix to the configured HttpScheme,
            // then loaded into a FeedQuery only to read its start index. A later page is fetched
            // only when StartIndex > 0, and each page adds one level of recursion.
            AtomLink nextLink = feed.Links.FindService(GDataParserSource.Next, null);
            if (nextLink != null)
            {
                string nextHref = nextLink.HRef.ToString();
                nextHref = nextHref.Replace("https://apps-apis.google.com", _configuration.HttpScheme);
                FeedQuery query = new FeedQuery();
                query.Uri = new Uri(nextHref);
                if (query.StartIndex > 0)
                {
                    // MakeQuery's default overload sets NumberToRetrieve to Int32.MaxValue before
                    // sending.
                    AbstractFeed nextPage = MakeQuery(query);
                    Dictionary<string, AbstractEntry> nextPageMap = ReadQueryWithEntry(nextPage, property);
                    foreach (string key in nextPageMap.Keys)
                    {
                        map.Add(key, nextPageMap[key]);
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Returns the value of the first ExtendedProperty whose Name equals property
        /// (case-sensitive), or null when none matches or there are no extensions.
        /// </summary>
        private static string GetMetadataPropertyValue(string property, AbstractEntry entry)
        {
            if (entry.ExtensionElements.Count > 0)
            {
                foreach (IExtensionElementFactory o in entry.ExtensionElements)
                {
                    if (o is ExtendedProperty)
                    {
                        ExtendedProperty ep = (ExtendedProperty)o;
                        if (ep.Name.Equals(property))
                        {
                            return ep.Value;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Goes through MakeAclQuery, so the page size is not forced; the 'as' cast yields null if
        /// the result is not an AclFeed.
        /// </summary>
        protected AclFeed GetAclFeed(string uri)
        {
            // Send the request and receive the response:
            AclQuery query = new AclQuery();
            query.Uri = new Uri(uri);
            return MakeAclQuery(query) as AclFeed;
        }

        /// <summary>
        /// Queries the given service instead of _service.Service, but after a success MakeQuery
        /// still resets _service.Timeout, not the timeout of the service passed in.
        /// </summary>
        protected AclFeed GetAclFeed(Service service, string uri)
        {
            // Send the request and receive the response:
            AclQuery query = new AclQuery();
            query.Uri = new Uri(uri);

            return MakeAclQuery(service, query) as AclFeed;
        }


        /// <summary>
        /// Failures are only logged in this overload.
        /// </summary>
        protected void ShareItem(string uri, string with, string scopeType, string roleValue)
        {
            ShareItem(uri, with, scopeType, roleValue, false);
        }

        /// <summary>
        /// Inserts an ACL entry for the scope and role at uri. If the error contains
        /// AlreadyExistsText or NotFoundAlreadyExistsText, MakeInsert returns null and nothing is
        /// retried. Other failures that outlast the retries are logged with the response body and
        /// rethrown only when throwException is true.
        /// </summary>
        protected void ShareItem(string uri, string with, string scopeType, string roleValue, bool throwException)
        {
            try
            {
                AclEntry aclEntry = new AclEntry() { Scope = new AclScope() { Value = with, Type = scopeType }, Role = new AclRole(roleValue) };
                MakeInsert(new Uri(uri), aclEntry, new string[] { AlreadyExistsText, NotFoundAlreadyExistsText });
            }
            catch (Exception ex)
            {
                string moreInformation = ex.Message;
                if (ex is GDataRequestException)
                {
                    moreInformation += ((GDataRequestException)ex).ResponseString;
                }
                logger.Warn("|f|p|Error sharing item with " + with + " Message: " + moreInformation);
                if (throwException)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
        }



        /// <summary>
        /// Builds the ACL edit URI from the item link: path, then "/acl/", the user id, the
        /// original query and "&amp;scope=user". A path P with query "v=2" and user u gives
        /// "P/acl/u?v=2&amp;scope=user"; without a query the result ends in "?&amp;scope=user".
        /// </summary>
        public void UnShareItem(string itemUriSelfFileLink, string userId)
        {
            Uri aclBaseUri = new Uri(itemUriSelfFileLink);
            String requestUri = aclBaseUri.GetLeftPart(UriPartial.Path);
            String query = aclBaseUri.Query.TrimStart('?');
            query += "&scope=user";
            String aclUri = String.Format("{0}/acl/{1}?{2}", requestUri, userId, query);

            AclEntry entryToDelete = new AclEntry();
            entryToDelete.EditUri = aclUri;

            // Errors that remain after MakeDelete's retries are logged and not thrown, so callers
            // cannot tell a failed unshare from a successful one.
            try
            {
                MakeDelete(entryToDelete);
            }
            catch (Exception ex)
            {
                logger.Warn("|f|p|Could not delete acl = {0} userId ={1} , ex {2}", itemUriSelfFileLink, userId, ex.Message);
            }
        }


        /// <summary>
        /// Unlike GetMetadataPropertyValue, this collects every matching extended property in every
        /// entry, keeping duplicates and feed order. It then follows the next link the same way
        /// ReadQueryWithEntry does and appends the later pages' ids at the end.
        /// </summary>
        protected List<string> ReadQuery(AbstractFeed feed, string property)
        {
            List<string> ids = new List<string>();

            foreach (AtomEntry entry in feed.Entries)
            {
                if (entry.ExtensionElements.Count > 0)
                {
                    foreach (IExtensionElementFactory o in entry.ExtensionElements)
                    {
                        if (o is ExtendedProperty)
                        {
                            ExtendedProperty ep = (ExtendedProperty)o;
                            if (ep.Name.Equals(property))
                            {
                                ids.Add(ep.Value);
                            }
                        }
                    }
                }
            }

            //paginated read
            AtomLink nextLink = feed.Links.FindService(GDataParserSource.Next, null);
            if (nextLink != null)
            {
                string nextHref = nextLink.HRef.ToString();
                nextHref = nextHref.Replace("https://apps-apis.google.com", _configuration.HttpScheme);
                FeedQuery query = new FeedQuery();
                query.Uri = new Uri(nextHref);
                if (query.StartIndex > 0)
                {
                    AbstractFeed nextPage = MakeQuery(query);
                    foreach (string id in ReadQuery(nextPage, property))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }


        /// <summary>
        /// Starts the delete at retry 0; the private overload recurses until it succeeds or
        /// HandleException throws.
        /// </summary>
        protected void MakeDelete(AbstractEntry entry)
        {
            MakeDelete(entry, 0);
        }
        private void MakeDelete(AbstractEntry entry, int retryCount)
        {
            try
            {
                _service.Service.Delete(entry);
            }
            catch (Exception ex)
            {
                HandleException(ex, "DELETE", retryCount);   
                MakeDelete(entry, retryCount + 1);
            }
            // Runs after a success and again in each frame as the recursion unwinds, so the
            // timeout ends at the configured value.
            _service.Timeout = _configuration.GMailTimeout;
        }


        protected AtomEntry MakeUpdate(AbstractEntry entry)
        {
            return MakeUpdate(entry, 0);
        }

        /// <summary>
        /// Same retry pattern as MakeDelete; the result of the deepest successful attempt is
        /// returned through every frame.
        /// </summary>
        private AtomEntry MakeUpdate(AbstractEntry entry, int retryCount)
        {
            AbstractEntry result = null;
            try
            {
                result = _service.Service.Update(entry);
            }
            catch (Exception ex)
            {
                HandleException(ex, "UPDATE", retryCount);
                return MakeUpdate(entry, retryCount + 1);
            }

            _service.Timeout = _configuration.GMailTimeout;

            return result;
        }

        /// <summary>
        /// alreadyExists becomes true as soon as any attempt throws, whether or not the error
        /// matched an already-exists text.
        /// </summary>
        protected AtomEntry MakeInsert(Uri feed, AbstractEntry entry, ref bool alreadyExists)
        {
            return MakeInsert(feed, entry, null, 0, ref alreadyExists);
        }

        /// <summary>
        /// Passes no already-exists texts, so every failure goes through HandleException.
        /// </summary>
        protected AtomEntry MakeInsert(Uri feed, AbstractEntry entry)
        {
            bool notused = false;
            return MakeInsert(feed, entry, ref notused);
        }

        protected AtomEntry MakeInsert(Uri feed, AbstractEntry entry, string[] alreadyExistsTexts)
        {
            bool notused = false;
            return MakeInsert(feed, entry, alreadyExistsTexts, 0, ref notused);
        }

        /// <summary>
        /// Logs the batch id when the entry has one, otherwise the feed URI. When the error matches
        /// an already-exists text, null is returned at once; otherwise HandleException decides
        /// whether to throw or to retry with retryCount + 1.
        /// </summary>
        protected AtomEntry MakeInsert(Uri feed, AbstractEntry entry, string[] alreadyExistsTexts, int retryCount, ref bool alreadyExists)
        {

            logger.Debug(string.Format("|f|p|Insert retry={0} id={1}", retryCount, entry.BatchData != null ? entry.BatchData.Id : feed.ToString()));

            AbstractEntry result = null;
            try
            {
                result = _service.Service.Insert(feed, entry);
            }
            catch (Exception ex)
            {
                if (!ShouldRetryNotExist(alreadyExistsTexts, ref alreadyExists, ex))
                {
                    //handled
                    return null;
                }

                HandleException(ex, "INSERT", retryCount);
                return MakeInsert(feed, entry, alreadyExistsTexts, retryCount + 1, ref alreadyExists);
            }

            _service.Timeout = _configuration.GMailTimeout;
            return result;
        }

        /// <summary>
        /// Returns false (treat the item as existing and stop) only when texts are given, the
        /// exception is a GDataRequestException with a non-null response string, it has an inner
        /// exception, and either the inner message or the response contains one of the texts. The
        /// timeout is reset here because that return path skips MakeInsert's own reset.
        /// </summary>
        private bool ShouldRetryNotExist(string[] alreadyExistsTexts, ref bool alreadyExists, Exception ex)
        {
            alreadyExists = true;
            string extraInformation = null;
            if (ex is GDataRequestException)
            {
                extraInformation = ((GDataRequestException)ex).ResponseString;
            }
            if (alreadyExistsTexts != null && extraInformation != null && ex.InnerException != null)
            {
                foreach (string message in alreadyExistsTexts)
                {
                    if (ex.InnerException.Message.Contains(message) )
                    {
                        _service.Timeout = _configuration.GMailTimeout;
                        logger.Debug("|f|p|Marking as already exists =" + extraInformation);
                        return false;
                    }

                    if (!string.IsNullOrEmpty(extraInformation) && extraInformation.Contains(message))
                    {
                        _service.Timeout = _configuration.GMailTimeout;
                        logger.Debug("|f|p|Marking as already exists =" + extraInformation);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Default query path: the page size is forced and counting starts at retry 0.
        /// </summary>
        protected AbstractFeed MakeQuery(FeedQuery query)
        {
            return MakeQuery(query, true);
        }

        protected AbstractFeed MakeQuery(FeedQuery query, bool forcePageCount)
        {
            return MakeQuery(query, forcePageCount, 0);
        }

        /// <summary>
        /// ACL queries pass forcePageCount false, so the query's own NumberToRetrieve is kept.
        /// </summary>
        protected AbstractFeed MakeAclQuery(FeedQuery query)
        {
            return MakeQuery(query, false, 0);
        }

        protected AbstractFeed MakeAclQuery(Service service, FeedQuery query)
        {
            return MakeQuery(service, query, false, 0);
        }


        protected AbstractFeed MakeQuery(FeedQuery query, bool forcePageCount, int retryCount)
        {
            return MakeQuery(_service.Service, query, forcePageCount, retryCount);
        }


        /// <summary>
        /// Central feed query that the other feed overloads reach; the retries recurse with the
        /// same service and query object.
        /// </summary>
        protected AbstractFeed MakeQuery(Service service, FeedQuery query, bool forcePageCount, int retryCount)
        {
            if (forcePageCount)
            {
                // Asks for the largest page size the int range allows, so fewer next-link pages
                // are needed.
                query.NumberToRetrieve = Int32.MaxValue;
            }
            AbstractFeed result = null;
            try
            {
                result = (AbstractFeed)service.Query(query);
            }
            catch (Exception ex)
            {
                HandleException(ex, "QUERY", retryCount);
                return MakeQuery(service, query, forcePageCount, retryCount + 1);
            }

            _service.Timeout = _configuration.GMailTimeout;

            return result;

        }

        protected Stream MakeQuery(Uri uri)
        {
            return MakeQuery(uri, 0);
        }

        /// <summary>
        /// Returns the raw response stream for uri, using the same retry and timeout handling as
        /// the feed queries.
        /// </summary>
        private Stream MakeQuery(Uri uri, int retryCount)
        {
            Stream result = null;
            try
            {
                result = _service.Service.Query(uri);
            }
            catch (Exception ex)
            {
                HandleException(ex, "QUERY", retryCount);
                return MakeQuery(uri, retryCount + 1);
            }

            _service.Timeout = _configuration.GMailTimeout;

            return result;

        }

        protected AbstractFeed SendBatchEntries(AbstractFeed feed, AtomFeed batchFeed)
        {
            return SendBatchEntries(feed, batchFeed, 0);
        }

        /// <summary>
        /// There is no catch here, so batch errors go straight to the caller; retryCount only
        /// appears in the log and is always 0 from the public overload.
        /// </summary>
        private AbstractFeed SendBatchEntries(AbstractFeed feed, AtomFeed batchFeed, int retryCount)
        {
            logger.Debug(string.Format("|f|p|Sending batch request retry = {0}", retryCount));
            Uri feedUri = new Uri(feed.Batch);
            return (AbstractFeed)_service.Service.Batch(batchFeed, feedUri);
        }

        /// <summary>
        /// Posts to an explicit batch URI with retries. Once Controller.Stop is set, an exception
        /// is swallowed instead of retried, and null is returned after the timeout reset.
        /// </summary>
        protected AbstractFeed SendBatchEntriesRaw(Uri feed, AtomFeed batchFeed, int retryCount)
        {
            logger.Debug(string.Format("|f|p|Sending batch request retry = {0}", retryCount));
            AbstractFeed result = null;
            try
            {
                result = (AbstractFeed)_service.Service.Batch(batchFeed, feed);
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    HandleException(ex, "BATCH", retryCount);
                    return SendBatchEntriesRaw(feed, batchFeed, retryCount + 1);
                }
            }

            _service.Timeout = _configuration.GMailTimeout;
            return result;
        }

        /// <summary>
        /// Decides between throwing and retrying. With GMailRetryCount 3, calls with retryCount 0,
        /// 1 and 2 pause and return, and retryCount 3 throws, so one request makes at most four
        /// attempts.
        /// </summary>
        protected void HandleException(Exception ex, string actionPlace, int retryCount)
        {
            string message = ex.Message;
            bool isGDataRequstException = false;

            if (ex.InnerException != null)
            {
                // Adds a separator before the inner message unless the outer message already ends
                // with '|'.
                if (!message.EndsWith("|"))
                {
                    message += "|";
                }
                message += " Inner:" + ex.InnerException.Message;
            }

            // Exact type match, so subclasses of GDataRequestException skip the 409 check and the
            // raw rethrow below.
            if (ex.GetType() == typeof(GDataRequestException))
            {
                isGDataRequstException = true;
                if (ex.InnerException != null)
                {
                    var result = ProcessExceptionMessage(ex.InnerException.Message, ((GDataRequestException) ex).ResponseString);
                    // A 409 parsed from the inner message is thrown at once, whatever the retry
                    // count or ProcessExceptions setting.
                    if (result != null && result.Code == 409)
                    {
                        logger.Warn("|f|p|{0} ResponseString={1} ", message,
                            ((GDataRequestException) ex).ResponseString);
                        throw ex;

                    }


                }
            }

            if (!_processExceptions || retryCount > (_configuration.GMailRetryCount - 1))
            {
                _service.Timeout = _configuration.GMailTimeout; //just warranty
                if (isGDataRequstException)
                {
                    //NotFound is typical on deletes, preserve the info
                    logger.Warn("|f|p|{0} ResponseString={1} ", message, ((GDataRequestException)ex).ResponseString);
                }

                // GData exceptions are rethrown as they are, so callers can still read
                // ResponseString; any other exception is wrapped with the action name.
                if (isGDataRequstException)
                {
                    throw ex;
                }

                throw new GoogleImporterException(string.Format("|f|p|Error on {0}: {1}", actionPlace, message));
            }
            logger.Debug("|f|p|Exception ocurred retrying " + actionPlace + " " + message);
            //need to wait
            System.Threading.Thread.Sleep(BASE_BACKOFF_TIME);

            SetTimeout(retryCount);
            _service.Timeout = _timeoutMilliseconds;
        }

        /// <summary>
        /// For a GData exception with a parsable inner message, gives "message|reason(code)]"; when
        /// there is no inner exception or it cannot be parsed, gives the message plus " Inner:" and
        /// the response string; for any other exception, only the message.
        /// </summary>
        public static string ProcessExceptionMessage(Exception ex)
        {
            if (ex is GDataRequestException)
            {
                if (ex.InnerException != null)
                {
                    var processed = ProcessExceptionMessage(ex.InnerException.Message,
                        ((GDataRequestException) ex).ResponseString);
                    if (processed != null)
                    {
                        return ex.Message + "|" + processed.Reason + "(" + processed.Code + ")" + "]";
                    }
                }
                return ex.Message + " Inner:" + ((GDataRequestException) ex).ResponseString;
            }

            return ex.Message;
        }

        /// <summary>
        /// Always returns a non-null result carrying id; when the inner message cannot be parsed or
        /// is missing, it falls back to code 500 with the exception message as the reason.
        /// </summary>
        protected static BatchResult ProcessGDataRequestException(string id, GDataRequestException ex)
        {
            BatchResult processed = new BatchResult();
            if (ex.InnerException != null)
            {
                processed = ProcessExceptionMessage(ex.InnerException.Message, ex.ResponseString);


                if (processed == null)
                {
                    processed = new BatchResult();
                    processed.Code = 500;
                    processed.Reason = ex.Message;

                }

                processed.Id = id;
            }
            else
            {
                processed.Id = id;
                processed.Code = 500;
                processed.Reason = ex.Message;
            }

            return processed;
        }




        /// <summary>
        /// Reads a status code and reason from the text after the first ':' of the inner message,
        /// with the internalReason tags removed. The code is the text before the first ')', without
        /// a leading '('. Null is returned when there is no ':', no ')' or no integer, so callers must handle
        /// null.
        /// </summary>
        public static BatchResult ProcessExceptionMessage(string innerMessage, string responseString)
        {
            // Example: inner text "request failed: (409) Conflict" leaves "(409) Conflict" after
            // the ':'. ')' is at index 4, so "(409" trimmed of '(' parses to 409 and the reason is
            // " Conflict".
            BatchResult processed = new BatchResult();

            int dosPos = innerMessage.IndexOf(':');

            if (dosPos == -1)
            {
                return null;
            }

            if (innerMessage.Length < dosPos + 1)
            {
                return null;
            }

            string test = innerMessage.Substring(dosPos + 1);
            test = test.Replace("</" + GDataParserSource.Internalreason + ">", string.Empty);
            test = test.Replace("<" + GDataParserSource.Internalreason + ">", string.Empty);
            test = test.Trim();

            int parenthesisPos = test.IndexOf(')');

            if (parenthesisPos == -1)
            {
                return null;
            }

            if (test.Length < parenthesisPos + 1)
            {
                return null;
            }

            int code;

            if (!Int32.TryParse(test.Substring(0, parenthesisPos).TrimStart('('), out code))
            {
                return null;
            }

            processed.Code = code;
            processed.Reason = test.Substring(parenthesisPos + 1);

            if (responseString != null)
            {
                // With a response string the reason grows, for instance " Conflict)| " followed by
                // whatever ExceptionExtractReason returns.
                processed.Reason = processed.Reason + ")| " + ExceptionExtractReason(responseString);
            }

            return processed;
        }

        /// <summary>
        /// A response that does not start with ErrorOpen is returned whole. Otherwise the XML is
        /// walked, and each Error element adds "Code:" and each Internalreason element adds
        /// "internalReason:" with its text. The first is prefixed with ")| " and later ones are
        /// joined by the REPLACE_IN_SOURCE string. Any parse exception yields an empty string.
        /// </summary>
        private static string ExceptionExtractReason(string responseString)
        {
            try
            {
                string result = string.Empty;
                if (!responseString.StartsWith(GDataParserSource.ErrorOpen))
                {
                    return responseString;
                }
                // DTD processing is prohibited and no resolver is set, so no external resources
                // are loaded while the response is read.
                using (XmlTextReader loop = new XmlTextReader(new System.IO.StringReader(responseString)) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                {
                    while (!loop.EOF)
                    {
                        loop.Read();
                        string nodeName;
                        switch (loop.NodeType)
                        {
                            case XmlNodeType.Element:
                                nodeName = loop.Name;
                                switch (nodeName)
                                {
                                    case GDataParserSource.Error:
                                        {
                                            if (string.IsNullOrEmpty(result))
                                            {
                                                result += ")| ";
                                            }
                                            else
                                            {
                                                result += Globalization.Gsm.REPLACE_IN_SOURCE;
                                            }
                                            // ReadString moves the reader past the element's text,
                                            // and the loop goes on reading from that point.
                                            result += "Code:" + loop.ReadString();
                                            break;
                                        }
                                    case GDataParserSource.Internalreason:
                                        {
                                            if (string.IsNullOrEmpty(result))
                                            {
                                                result += ")| ";
                                            }
                                            else
                                            {
                                                result += Globalization.Gsm.REPLACE_IN_SOURCE;
                                            }
                                            result += "internalReason:" + loop.ReadString();
                                            break;
                                        }
                                }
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
        /// Fetches the feed first: DeliverBatch uses it as the template for the batch feed and
        /// takes its Batch URI as the target.
        /// </summary>
        protected BatchResult[] SendBatch(IGMailItem[] mailItems, string feedUri)
        {
            FeedQuery query = new FeedQuery();
            query.Uri = new Uri(feedUri);
            AbstractFeed feed = MakeQuery(query);
            return DeliverBatch(mailItems, feed);
        }


        /// <summary>
        /// onlyLast appends "&amp;scope=user" with '&amp;', which presumes the feed's batch URL
        /// already has a query string.
        /// </summary>
        protected BatchResult[] SendAclBatch(IGMailItem[] mailItems, string feedUri, bool onlyLast)
        {
            FeedQuery query = new FeedQuery();
            query.Uri = new Uri(feedUri);
            AbstractFeed feed = MakeAclQuery(query);

            string url = feed.Batch;
            if (onlyLast)
            {
                url += "&scope=user";
            }
            return DeliverBatch(mailItems, feed, new Uri(url));
        }

        /// <summary>
        /// Copies each item's Entry into a new batch feed and sends it through SendBatchEntries,
        /// which has no retry loop.
        /// </summary>
        private BatchResult[] DeliverBatch(IGMailItem[] mailItems, AbstractFeed feed)
        {
            List<BatchResult> result = new List<BatchResult>();
            AtomFeed batchFeed = new AtomFeed(feed);
            for (int i = 0; i < mailItems.Length; i++)
            {
                batchFeed.Entries.Add(mailItems[i].Entry);
            }
            AbstractFeed feedResult = SendBatchEntries(feed, batchFeed);
            return EvaluateBatch(result, feedResult);
        }

        /// <summary>
        /// Same as the other overload, except it sends to the given URI through
        /// SendBatchEntriesRaw, which retries.
        /// </summary>
        private BatchResult[] DeliverBatch(IGMailItem[] mailItems, AbstractFeed feed, Uri feedUri)
        {
            List<BatchResult> result = new List<BatchResult>();
            AtomFeed batchFeed = new AtomFeed(feed);
            for (int i = 0; i < mailItems.Length; i++)
            {
                batchFeed.Entries.Add(mailItems[i].Entry);
            }
            AbstractFeed feedResult = SendBatchEntriesRaw(feedUri, batchFeed, 0);

            return EvaluateBatch(result, feedResult);
        }

        /// <summary>
        /// Produces one result per response entry, in response order. A status code of -1 aborts
        /// the whole batch with an exception, using the interrupt reason when present and adding
        /// CHECK_GMAIL_API when the reason contains SERVICE_RUNNING. Any other code, error codes
        /// included, is returned for the caller to inspect.
        /// </summary>
        private BatchResult[] EvaluateBatch(List<BatchResult> result, AbstractFeed feedResult)
        {
            AtomFeed batchResultFeed = feedResult;
            foreach (AtomEntry entry in batchResultFeed.Entries)
            {
                BatchResult resultItem = new BatchResult();
                resultItem.Id = entry.BatchData.Id;
                resultItem.Code = entry.BatchData.Status.Code;

                if (resultItem.Code == -1)
                {
                    string reason = Globalization.Gsm.ERROR_PROCESSING;
                    if (entry.BatchData.Interrupt != null)
                    {
                        reason = entry.BatchData.Interrupt.Reason;
                    }

                    if (reason.Contains(Globalization.Gsm.SERVICE_RUNNING))
                    {
                        reason += Globalization.Gsm.CHECK_GMAIL_API;
                    }
                    logger.Error("|f|p|Batch processing error WITH resultItem.Code . [[-1]] " + resultItem.Id + Globalization.Gsm.REPLACE_IN_SOURCE + reason);
                    throw new GoogleImporterException(string.Format("|f|p|Batch processing error with [[-1]] Reason=[{0}]  FOR  {1}", reason, resultItem.Id));
                }

                resultItem.Reason = entry.BatchData.Status.Reason;

                result.Add(resultItem);
            }

            return result.ToArray();
        }

        /// <summary>
        /// True when any ACL item's User equals user (case-sensitive) and either role is null,
        /// which matches any role, or role equals that item's role.
        /// </summary>
        protected bool IsSharedWithUser(IContainsAcls item, string user, string role)
        {
            foreach (AclItem aci in item.AclList)
            {
                if (aci.User != null && aci.User.Equals(user))
                {
                    if (role == null || role.Equals(aci.Role))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


    }
}
