using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google.GData.AccessControl;
using Google.GData.Client;
using Google.GData.Extensions;
using NLog;

/// <summary>
/// Base for requests against the provider's GData feeds. Each retrying call passes its own retry
/// count into HandleError, which either sleeps and widens the service timeout or throws, and every
/// successful call resets the timeout to the configured value.
/// </summary>
internal class GMailRequestBase
{
	protected IGMailService GMailService;
	protected Configuration AppConfig;
	/// <summary>
	/// Only WaitBeforeRetry changes this; HandleError sleeps a flat BaseDelay instead.
	/// </summary>
	protected int CurrentDelay = BaseDelay; //max backoff 600'000ms = 10minutes

	// backoff retry config
	protected int CurrentTimeout;
	/// <summary>
	/// Counts calls to WaitBeforeRetry across the whole instance and is never reset here, so later
	/// waits keep growing.
	/// </summary>
	protected int Attempt = 1; //number of time call is tried
	protected bool RetryEnabled = true;   //refers to backoff-retry for GMail requests (True => this option is used)

	protected string Domain;
	protected Authenticator GoogleAuth;

	public static int BaseDelay = 5000;

	private static Logger logger = LogManager.GetLogger(AppDomain.CurrentDomain.FriendlyName);

	protected List<string> PendingIds = new List<string>();

	public GMailRequestBase(Configuration config)
	{
		this.AppConfig = config;
	}

	public IGMailService GetGMailService()
	{
		return GMailService;
	}

	public void SetGMailService(IGMailService value)
	{
		GMailService = value;
	}

	public bool GetRetryEnabled()
	{
		return RetryEnabled;
	}

	public void SetRetryEnabled(bool value)
	{
		RetryEnabled = value;
	}

	/// <summary>
	/// Calculates next backoff timeout
	/// </summary>
	protected void WaitBeforeRetry()
	{
		// Delay is BaseDelay on the first attempt and BaseDelay * 2^Attempt afterwards, so attempt
		// 2 waits 20000 ms, not 10000 ms. With BaseDelay 5000, attempt 7 gives 640000 and is
		// capped to 600000.
		if (Attempt == 1)
			CurrentDelay = BaseDelay; //initial delay = 5sec
		else
			CurrentDelay = BaseDelay * (int) Math.Pow(2, Attempt); //double the delay

		if (CurrentDelay > 600000)
			CurrentDelay = 600000; //At the latest after 10 minutes, retry request

		// After the cap above, only a non-positive delay (for example a negative BaseDelay) skips
		// the sleep.
		if (CurrentDelay > 0 && CurrentDelay < 6000001) //just make sure...
			Thread.Sleep(CurrentDelay);

		Attempt += 1;

	}

	/// <summary>
	/// Timeout doubles with each retry: with GMailTimeout 100000, try 0 gives 100000, try 1 gives
	/// 200000, and try 3 gives 800000.
	/// </summary>
	protected void SetTimeoutForAttempt(int httpTryCount)
	{
		if (httpTryCount == 0)
		{
			CurrentTimeout = AppConfig.GMailTimeout;
			if (CurrentTimeout > int.MaxValue)
				CurrentTimeout = int.MaxValue;
		}
		else
		{
			// The product is int arithmetic, so the int.MaxValue check cannot catch overflow; a
			// large timeout or try count wraps instead of clamping.
			CurrentTimeout = AppConfig.GMailTimeout * (int) Math.Pow(2, httpTryCount);
			if (CurrentTimeout > int.MaxValue)
				CurrentTimeout = int.MaxValue;
		}
	}

	/// <summary>
	/// Builds a map from key to entry across this feed page and every following page. Without
	/// extProp the key is the last path segment of the entry id, turned into an outbound address
	/// and lowercased; with extProp it is that extended property's value, and entries lacking it
	/// are skipped.
	/// </summary>
	protected Dictionary<string, AbstractEntry> CollectEntriesById(AbstractFeed feed, string extProp)
	{
		var entryList = new Dictionary<string, AbstractEntry>();


		foreach (AbstractEntry entry in feed.Entries)
		{
			if (extProp == null)
			{
				var itemId = entry.Id.AbsoluteUri;
				var index = itemId.LastIndexOf('/');
				if (index == -1)
				{
					// An id with no slash is used as it is, without address conversion or
					// lowercasing.
					entryList[itemId] = entry;
				}
				else
				{
					var exportEmail = GoogleAddressUtil
						.GetEmail(itemId.Substring(index + 1), AppConfig, Direction.Export)
						.ToLowerInvariant();
					// Within one page a repeated key overwrites the earlier entry.
					entryList[exportEmail] = entry;
				}

			}
			else
			{
				var extPropValue = GetExtendedPropertyValue(extProp, entry);
				if (extPropValue != null) entryList[extPropValue] = entry;
			}
		}

		// Paging follows the feed's next link recursively, so each further page adds a request and
		// a stack frame.
		var nextFeed = feed.Links.FindService(AtomService.Relations.NextService, null);
		if (nextFeed != null)
		{
			var link = nextFeed.HRef.ToString();
			// The next link may come back as plain http; swapping the scheme keeps paging on the
			// configured scheme.
			link = link.Replace("http:", AppConfig.HttpScheme);

			// get the next feed
			var query = new FeedQuery {Uri = new Uri(link)};

			// Only a next link carrying a positive start-index is followed. Without that, the
			// whole feed would be fetched again and recursion would not end.
			if (query.StartIndex > 0)
			{
				var subfeed = QueryFeed(query);
				var extPropList = CollectEntriesById(subfeed, extProp);

				// A later page repeating a key that an earlier page already holds overwrites it,
				// like the overwrite within one page.
				foreach (var gdId in extPropList.Keys)
					entryList[gdId] = extPropList[gdId];
			}
		}

		return entryList;
	}

	/// <summary>
	/// Returns the first extended property whose name matches exactly with case, or null if none
	/// does.
	/// </summary>
	private static string GetExtendedPropertyValue(string name, AbstractEntry entry)
	{
		if (entry.ExtensionElements.Count > 0)
		{
			foreach (IExtensionElementFactory element in entry.ExtensionElements)
			{
				var extProp = element as ExtendedProperty;

				if (extProp != null)
					if (extProp.Name.Equals(name))
						return extProp.Value;
			}
		}

		return null;
	}

	protected AclFeed QueryAclByUri(string feedUri)
	{
		var query = new AclQuery {Uri = new Uri(feedUri)};
		// Single request with no paging: only the first page of ACL entries comes back. The cast
		// yields null if the feed is not an AclFeed.
		return QueryFeedOnce(query) as AclFeed;
	}

	protected AclFeed QueryAclFromService(Service service, string feedUri)
	{
		var query = new AclQuery {Uri = new Uri(feedUri)};
		return QueryFeedOnce(service, query) as AclFeed;
	}

	protected void InsertAclEntry(string aclFeedUri, string groupId, string scopeType, string role)
	{
		InsertAclEntry(aclFeedUri, groupId, scopeType, role, false);
	}

	/// <summary>
	/// Member-already-present errors are ignored by InsertEntry. Any other failure is logged and
	/// swallowed unless trow is true, in which case the original exception is rethrown.
	/// </summary>
	protected void InsertAclEntry(string aclFeedUri, string groupId, string scopeType, string role, bool trow)
	{
		try
		{
			var aclEntry = new AclEntry {Scope = new AclScope {Value = groupId, Type = scopeType}, Role = new AclRole(role)};

			InsertEntry(new Uri(aclFeedUri), aclEntry, new[] {"already an ACL entry", "Adding member again not possible"});
		}
		catch (Exception e)
		{
			var error = e.Message;
			if (e is GDataRequestException)
				error += ((GDataRequestException) e).ResponseString;

			logger.Warn("Trying to add member {0} failed with {1}", groupId, error);

			if (trow)
				throw;
		}
	}

	public void DeleteAclEntry(string aclFeedUri, string aclScopeId)
	{
		var uri = new Uri(aclFeedUri);
		// The query string is dropped here and appended after the user segment instead.
		var schemeHostPath = uri.GetLeftPart(UriPartial.Path);
		var qs = uri.Query;
		// Uri.Query already starts with "?" when present, so appending another "?interrupt=false"
		// only yields a plain query when the URI had none.
		qs += "?interrupt=false";

		// Edit URI has the form {feed path}/user:{scope id}{query}.
		var editUri = $"{schemeHostPath}/user:{aclScopeId}{qs}";

		var entry = new AclEntry {EditUri = new AtomUri(editUri)};

		try
		{
			// Delete failures, including exhausted retries, are logged and not rethrown.
			DeleteEntry(entry);
		}
		catch (Exception e)
		{
			logger.Warn("Could not delete Acl {0} for {1}: {2}", aclFeedUri, aclScopeId, e.Message);
		}
	}

	/// <summary>
	/// Collects every matching extended property value over all pages, duplicates included, in page
	/// order.
	/// </summary>
	protected List<string> CollectExtensionValues(AbstractFeed feed, string name)
	{
		var extPropList = new List<string>();

		foreach (AbstractEntry entry in feed.Entries)
		{
			if (entry.ExtensionElements.Count > 0)
			{
				foreach (IExtensionElementFactory element in entry.ExtensionElements)
				{
					var extProp = element as ExtendedProperty;

					if (extProp != null)
						if (extProp.Name.Equals(name))
							extPropList.Add(extProp.Value);
				}
			}
		}

		var nextFeed = feed.Links.FindService(AtomService.Relations.NextService, null);
		if (nextFeed != null)
		{
			var link = nextFeed.HRef.ToString();
			link = link.Replace("http:", AppConfig.HttpScheme);

			// get the next feed
			var query = new FeedQuery {Uri = new Uri(link)};

			if (query.StartIndex > 0)
			{
				var subfeed = QueryFeed(query);
				var forceSendList = CollectExtensionValues(subfeed, name);
				foreach (var forceSendUser in forceSendList) extPropList.Add(forceSendUser);
			}
		}

		return extPropList;
	}

	/// <summary>
	/// tries to delete a given entry, also handles retries in case of failure
	/// </summary>
	/// <param name="entry">the AtomEntry to be deleted</param>
	protected void DeleteEntry(AbstractEntry entry)
	{
		DeleteEntry(entry, 0);
	}

	/// <summary>
	/// Retries by recursion until HandleError throws, so the number of attempts is bounded by
	/// GMailRetryCount or by RetryEnabled being false.
	/// </summary>
	private void DeleteEntry(AbstractEntry entry, int retry)
	{
		try
		{
			GMailService.Service.Delete(entry);
		}
		catch (Exception e)
		{
			HandleError(e, "deleteObject", retry);
			DeleteEntry(entry, retry + 1);
		}

		GMailService.Timeout = AppConfig.GMailTimeout;
	}

	/// <summary>
	/// updates an AtomEntry, also handles retries in case of failure
	/// </summary>
	/// <param name="entry">the AtomEntry object to be updated</param>
	/// <returns>the updated entry</returns>
	protected AtomEntry UpdateEntry(AbstractEntry entry)
	{
		return UpdateEntry(entry, 0);
	}

	private AtomEntry UpdateEntry(AbstractEntry entry, int retry)
	{
		AbstractEntry aclEntryUpdated = null;

		try
		{
			aclEntryUpdated = GMailService.Service.Update(entry);
		}
		catch (Exception e)
		{
			HandleError(e, "updateObject", retry);
			return UpdateEntry(entry, retry + 1);
		}

		GMailService.Timeout = AppConfig.GMailTimeout;
		return aclEntryUpdated;
	}

	/// <summary>
	/// inserts an AtomEntry, also handles retries in case of failure
	/// single attempt will set gmailservice timeout to maximum as some insert are realized in a batch an space will be freed based on batch limits
	/// </summary>
	/// <param name="entry">the AtomEntry object to be inserted</param>
	/// <returns>the inserted entry</returns>
	protected AtomEntry InsertEntry(Uri targetUri, AbstractEntry entry, ref bool saveAsLabel)
	{
		return InsertEntry(targetUri, entry, null, 0, ref saveAsLabel);
	}

	/// <summary>
	/// inserts an AtomEntry, also handles retries in case of failure
	/// </summary>
	/// <param name="entry">the AtomEntry object to be inserted</param>
	/// <returns>the inserted entry</returns>
	protected AtomEntry InsertEntry(Uri targetUri, AbstractEntry entry)
	{
		var saveAsLabel = false;
		return InsertEntry(targetUri, entry, ref saveAsLabel);
	}

	/// <summary>
	/// Inserts item. Does not throw error if exception string is in exceptionsNotToThrow array
	/// </summary>
	protected AtomEntry InsertEntry(Uri targetUri, AbstractEntry entry, string[] exceptionsNotToThrow)
	{
		var saveAsLabel = false; //dummy, value is not being used
		return InsertEntry(targetUri, entry, exceptionsNotToThrow, 0, ref saveAsLabel);
	}

	/// <summary>
	/// Inserts item. Does not throw error if exception string is in exceptionsNotToThrow array
	/// </summary>
	protected AtomEntry InsertEntry(Uri targetUri, AbstractEntry entry, string[] exceptionsNotToThrow, int retries, ref bool saveAsLabel)
	{
		// Assumes entry is an AtomEntry; any other AbstractEntry makes this line throw before the
		// insert.
		logger.Debug("{0}: BatchData.Id={1}", retries, (entry as AtomEntry).BatchData != null ? (entry as AtomEntry).BatchData.Id : targetUri.ToString());

		AbstractEntry inserted = null;

		try
		{
			inserted = GMailService.Service.Insert(targetUri, entry);
		}
		catch (Exception e)
		{
			// A false result means the error matched an expected text; the insert then returns
			// null instead of retrying or throwing.
			if (!HandleAddObjectException(exceptionsNotToThrow, ref saveAsLabel, e))
				return null;

			// error will throw exception i.e., bounceback or quota exceeded with or without backoff strategy
			HandleError(e, "addObject", retries);
			return InsertEntry(targetUri, entry, exceptionsNotToThrow, retries + 1, ref saveAsLabel);
		}

		//add object was a success, now set GMailService.Timeout to maximum
		GMailService.Timeout = AppConfig.GMailTimeout;
		return inserted as AtomEntry;
	}

	/// <summary>
	/// Sets saveAsLabel to true on every failure, ignored or not. A match is only tested when there
	/// is a GData response string and an inner exception; the inner message and the response body
	/// are both checked against each expected text.
	/// </summary>
	private bool HandleAddObjectException(string[] exceptionsNotToThrow, ref bool saveAsLabel, Exception e)
	{
		saveAsLabel = true;
		string responseString = null;
		if (e is GDataRequestException)
			responseString = ((GDataRequestException) e).ResponseString;

		if (exceptionsNotToThrow != null && responseString != null && e.InnerException != null)
		{
			foreach (var notToThrow in exceptionsNotToThrow)
			{
				if (e.InnerException.Message.Contains(notToThrow))
				{
					GMailService.Timeout = AppConfig.GMailTimeout;
					logger.Debug("Ignoring expected error {0}", responseString);
					return false;
				}

				if (!string.IsNullOrEmpty(responseString) && responseString.Contains(notToThrow))
				{
					GMailService.Timeout = AppConfig.GMailTimeout;
					logger.Debug("Ignoring expected error {0}", responseString);
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Performs a query and retries if required and changes GMailservice timeout to causionous setting
	/// </summary>
	protected AbstractFeed QueryFeed(FeedQuery query)
	{
		return QueryFeed(query, true, 0);
	}

	protected AbstractFeed QueryFeed(FeedQuery query, bool fetchEntireFeed)
	{
		return QueryFeed(query, fetchEntireFeed, 0);
	}

	protected AbstractFeed QueryFeedOnce(FeedQuery query)
	{
		return QueryFeed(query, false, 0);
	}

	protected AbstractFeed QueryFeedOnce(Service service, FeedQuery query)
	{
		return QueryFeed(service, query, false, 0);
	}

	//http://code.google.com/intl/de/apis/apps/faq.html#fetching_all_entries
	protected AbstractFeed QueryFeed(FeedQuery query, bool fetchEntireFeed, int retries)
	{
		return QueryFeed(GMailService.Service, query, fetchEntireFeed, retries);
	}

	/// <summary>
	/// fetchEntireFeed sets NumberToRetrieve to int.MaxValue so one request asks for all entries;
	/// the query object is changed in place.
	/// </summary>
	protected AbstractFeed QueryFeed(Service service, FeedQuery query, bool fetchEntireFeed, int retries)
	{
		if (fetchEntireFeed)
			query.NumberToRetrieve = int.MaxValue;

		AbstractFeed feed = null;

		try
		{
			feed = (AbstractFeed) service.Query(query);
		}
		catch (Exception e)
		{
			HandleError(e, "query", retries);
			return QueryFeed(service, query, fetchEntireFeed, retries + 1);
		}
		// Resets the timeout on GMailService even when a different service was passed in and
		// queried.
		GMailService.Timeout = AppConfig.GMailTimeout;

		return feed;
	}

	protected Stream QueryStream(Uri query)
	{
		return QueryStream(query, 0);
	}

	private Stream QueryStream(Uri query, int retries)
	{
		Stream stream = null;

		try
		{
			stream = GMailService.Service.Query(query);
		}
		catch (Exception e)
		{
			HandleError(e, "query", retries);
			return QueryStream(query, retries + 1);
		}

		GMailService.Timeout = AppConfig.GMailTimeout;

		return stream;
	}

	protected AbstractFeed SubmitBatch(AbstractFeed feed, AtomFeed batchFeed)
	{
		return SubmitBatch(feed, batchFeed, 0);
	}

	/// <summary>
	/// No retry and no exception handling here despite the retries parameter, which is only logged.
	/// </summary>
	private AbstractFeed SubmitBatch(AbstractFeed feed, AtomFeed batchFeed, int retries)
	{
		logger.Debug("start retry={0}", retries);

		var uri = new Uri(feed.Batch);
		return (AbstractFeed) GMailService.Service.Batch(batchFeed, uri);
	}

	protected AbstractFeed SubmitBatchWithRetry(Uri batchUri, AtomFeed batchFeed, int retries)
	{
		logger.Debug("start retry={0}", retries);

		AbstractFeed resultFeed = null;

		try
		{
			resultFeed = (AbstractFeed)GMailService.Service.Batch(batchFeed, batchUri);
		}
		catch (Exception e)
		{
			// While Controller.Stop is set, a failing batch is not retried and the exception is
			// passed on to the caller.
			if (!Controller.Stop)
			{	//When cancelling Batch for each entry, exception is thrown.
				HandleError(e, "executeBatch2", retries);
				return SubmitBatchWithRetry(batchUri, batchFeed, retries + 1);
			}
			throw;
		}

		GMailService.Timeout = AppConfig.GMailTimeout;
		return resultFeed;
	}

	// error handle
	protected void HandleError(Exception e, string action, int retries)
	{
		var error = e.Message;
		var is409Error = false;

		// network will always have remote host exception on backoff
		if (e.InnerException != null)
		{
			if (!error.EndsWith("."))
				error += ".";

			error += " Related: " + e.InnerException.Message;
		}

		// Exact type match, so subclasses of GDataRequestException take the generic path. The flag
		// marks any GData request error, not only 409.
		if (e.GetType() == typeof(GDataRequestException))
		{
			is409Error = true;

			if (e.InnerException != null)
			{
				var result = ParseBatchResult(e.InnerException.Message, (e as GDataRequestException).ResponseString);
				// A 409 is thrown at once without retry, and the stack trace is reset by "throw
				// e".
				if (result != null && result.Code == 409)
				{
					logger.Warn("Exception {1} on exception {0}", error, (e as GDataRequestException).ResponseString);

					throw e;
				}
			}
		}

		// Retries run from 0, so the last allowed retry is GMailRetryCount - 1; a count of 0 fails
		// on the first error.
		if (RetryEnabled == false || retries > AppConfig.GMailRetryCount - 1)
		{
			GMailService.Timeout = AppConfig.GMailTimeout;

			if (is409Error)
				logger.Warn("Exception {1} on exception {0}", error, (e as GDataRequestException).ResponseString);

			if (is409Error)
				throw e;

			throw new GoogleImporterException($"Failed {action} with: {error}");
		}
		else
		{
			logger.Debug("Retrying {0} after error {1}", action, error);
		}

		// Fixed wait before each retry, then the next attempt runs with a timeout doubled per
		// retry.
		Thread.Sleep(BaseDelay);
		SetTimeoutForAttempt(retries);
		GMailService.Timeout = CurrentTimeout;
	}

	/// <summary>
	/// Determines a result code and result message from the given GMail exception
	/// </summary>
	/// <param name="e"></param>
	/// <returns></returns>
	public static string DescribeError(Exception e)
	{
		if (e is GDataRequestException)
		{
			if (e.InnerException != null)
			{
				var result = ParseBatchResult(e.InnerException.Message, (e as GDataRequestException).ResponseString);
				if (result != null)
				{
					return e.Message + " Result: " + result.Reason + " (Error Code " + result.Code + ")";
				}
			}

			return e.Message + " Related: " + (e as GDataRequestException).ResponseString;
		}

		return e.Message;
	}

	/// <summary>
	/// Always returns a result carrying id. The code defaults to 500 with the exception message as
	/// reason when the inner message cannot be parsed.
	/// </summary>
	protected static BatchResult ToBatchResult(string id, GDataRequestException e)
	{
		var result = new BatchResult();
		if (e.InnerException != null)
		{
			result = ParseBatchResult(e.InnerException.Message, e.ResponseString);
			if (result == null)
			{
				result = new BatchResult();
				result.Code = 500;
				result.Reason = e.Message;

			}
			result.Id = id;
		}
		else
		{
			result.Id = id;
			result.Code = 500;
			result.Reason = e.Message;
		}

		return result;
	}

	/// <summary>
	/// Parses an GData batch exception message of the following format "[Code]:[Reason]"
	///
	/// When the response string is an errors document it is read as XML for the Tags
	/// ReasonProperty and AdditionalInfo.
	/// </summary>
	/// <param name="message"></param>
	/// <returns></returns>
	public static BatchResult ParseBatchResult(string message, string responseString)
	{
		var result = new BatchResult();
		var index = message.IndexOf(':');
		if (index == -1)
			return null;

		if (message.Length < index + 1)
			return null;

		var s = message.Substring(index + 1);
		s = s.Replace("\r\n", string.Empty);
		s = s.Replace("\n", string.Empty);
		s = s.Trim();
		int pos = s.IndexOf("[");
		if (pos == -1)
			return null;

		if (s.Length < pos + 1)
			return null;

		// The code is the text before the "[".
		if (!int.TryParse(s.Substring(0, pos), out int code))
			return null;

		result.Code = code;
		result.Reason = s.Substring(pos + 1);
		if (responseString != null)
		{
			// Adds "[" plus the parsed error details; a response that is not an errors document is
			// appended as raw text.
			result.Reason += "[" + ParseGoogRequestException(responseString);
		}
		return result;
	}

	/// <summary>
	/// Reads reason and internalReason elements into "[ ReasonProperty:…, AdditionalInfo:…" with no
	/// closing bracket. Malformed XML gives an empty string.
	/// </summary>
	private static string ParseGoogRequestException(string responseString)
	{
		string message;

		try
		{
			message = string.Empty;

			//default
			if (!responseString.StartsWith("<errors xmlns=\"http://schemas.google.com/g/2005\">"))
				return responseString;

			// DTD processing off and no resolver, so external entities in the response are not
			// fetched.
			using (var reader = new XmlTextReader(new StringReader(responseString)) {DtdProcessing = DtdProcessing.Ignore, XmlResolver = null})
			{
				while (!reader.EOF)
				{
					reader.Read();
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "reason":
								if (string.IsNullOrEmpty(message))
									message += "[";
								else
									message += ",";

								message += " ReasonProperty:" + reader.ReadString();
								break;
							case "internalReason":
								if (string.IsNullOrEmpty(message))
									message += "[";
								else
									message += ",";

								message += " AdditionalInfo:" + reader.ReadString();
								break;
						}

					}
				}
			}

		}
		catch (Exception)
		{
			message = string.Empty;
		}
		return message;
	}

	protected BatchResult[] ExecuteBatchFromUri(IEntryContainer[] batchItems, string feedLink)
	{
		var query = new FeedQuery {Uri = new Uri(feedLink)};
		var feed = QueryFeed(query);
		return DoInsertBatch(batchItems, feed);
	}

	protected BatchResult[] ExecuteBatchFromUriWithFlag(IEntryContainer[] batchItems, string feedLink, bool noInterrupt)
	{
		//get the batchUri and prepare query
		var query = new FeedQuery {Uri = new Uri(feedLink)};
		// Fetches only the first page, since only the batch link is needed from this feed.
		var feed = QueryFeedOnce(query);

		var batchUri = feed.Batch;
		if (noInterrupt)
			batchUri += "?interrupt=false";

		return DoInsertBatch(batchItems, feed, new Uri(batchUri));
	}

	private BatchResult[] DoInsertBatch(IEntryContainer[] batchItems, AbstractFeed feed, Uri batchUri)
	{
		var results = new List<BatchResult>();

		//create AtomFeed for Batching, fill contacts
		var batchFeed = new AtomFeed(feed as AtomFeed);
		for (var i = 0; i < batchItems.Length; i++)
		{
			batchFeed.Entries.Add((AtomEntry) batchItems[i].GetEntry());
		}

		//Query batch with first feed that contains DataEntry<ID>
		var batchResultFeed = SubmitBatchWithRetry(batchUri, batchFeed, 0);
		return ProcesBatchResult(results, batchResultFeed);
	}

	private BatchResult[] DoInsertBatch(IEntryContainer[] batchItems, AbstractFeed feed)
	{
		var results = new List<BatchResult>();

		//create AtomFeed for Batching, fill contacts
		var batchFeed = new AtomFeed(feed as AtomFeed);
		for (var i = 0; i < batchItems.Length; i++)
		{
			batchFeed.Entries.Add((AtomEntry) batchItems[i].GetEntry());
		}

		//Query batch with first feed that contains DataEntry<ID>
		var batchResultFeed = SubmitBatch(feed, batchFeed);
		return ProcesBatchResult(results, batchResultFeed);
	}

	private BatchResult[] ProcesBatchResult(List<BatchResult> results, AbstractFeed resultFeed)
	{
		foreach (AtomEntry resultEntry in resultFeed.Entries)
		{
			var result = new BatchResult
			{
				Id = resultEntry.BatchData.Id,
				Code = resultEntry.BatchData.Status.Code
			};

			// Status code -1 means the batch was interrupted. The whole call then throws, and
			// results for the other entries are lost.
			if (result.Code == -1)
			{
				var e = "Unknown error";
				if (resultEntry.BatchData.Interrupt != null)
					e = resultEntry.BatchData.Interrupt.Reason;
				//be more decriptive if api limit is reached
				if (e.Contains("at your account Transactions (API"))
					e += " (consider raising batch delay)";
				logger.Error("Batch {0} errored with {1}", result.Id, e);

				throw new GoogleImporterException("Batch operation failed: " + e + " " + result.Id);
			}

			result.Reason = resultEntry.BatchData.Status.Reason;

			results.Add(result);
		}

		return results.ToArray();
	}

	/// <summary>
	/// Matches the user with exact case; a null role accepts any role.
	/// </summary>
	protected bool HasAclForUser(IContainsAcls item, string userId, string role)
	{
		foreach (var aclItem in item.AclList)
		{
			if (aclItem.User != null && aclItem.User.Equals(userId))
			{
				if (role == null || role.Equals(aclItem.Role))
					return true;
			}
		}

		return false;
	}
}
