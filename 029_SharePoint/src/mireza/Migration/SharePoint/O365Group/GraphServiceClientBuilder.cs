/*
 * Builds Microsoft Graph clients whose requests carry an access token looked up by a token
 * identifier. The constructor fills a Context dictionary with the identifier and request info,
 * then copies in the caller's entries, which overwrite those two. RetryStatusCodes and
 * SafeStatusCodes also write into Context, but only the first time a key is missing. BuildContext
 * produces the same four keys for callers who want to fill a context ahead of time.
 * GetServiceClient creates a new client on each call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Common;
using Microsoft.Graph;
using AuthenticationManager = mireza.Migration.SharePoint.Common.Authentication.AuthenticationManager;

namespace mireza.Migration.SharePoint.O365Group
{
	/// <summary>
	/// Builds Microsoft Graph service clients using the modern authentication token
	/// </summary>
	public class GraphServiceClientBuilder
	{
		private readonly string _tokenIdentifier;
		private readonly string _scope;

		private List<HttpStatusCode> _retryStatusCodes;
		private List<HttpStatusCode> _safeStatusCodes;
		private string _requestInfo;

		/// <summary>
		/// Created once per builder and exposed by reference through Context, so callers can change
		/// it after construction.
		/// </summary>
		private readonly Dictionary<string, object> _context = new Dictionary<string, object>();

		/// <summary>
		/// Create a service client builder.
		/// </summary>
		/// <param name="tokenIdentifier"></param>
		/// <param name="azureEnvironment"></param>
		/// <param name="requestInfo"></param>
		/// <param name="context"></param>
		public GraphServiceClientBuilder(string tokenIdentifier, AzureEnvironment azureEnvironment, string requestInfo, Dictionary<string, object> context = null)
		{
			// An empty identifier is rejected before any field or Context entry is set.
			ThrowIf.Argument.IsEmpty(tokenIdentifier, ff.bpd(319009847));

			_tokenIdentifier = tokenIdentifier;

			// The scope is computed once here from the Azure environment, and every client built
			// later uses it.
			_scope = AuthenticationManager.MicrosoftGraphScopeVersion(azureEnvironment, false);

			RequestInfo = requestInfo;

			// Add is used because the dictionary is new. Caller entries copied below use the
			// indexer, so a caller key equal to one of these two replaces its value instead of
			// throwing.
			Context.Add(ff.bpd(319010199), tokenIdentifier);
			Context.Add(ff.bpd(318999130), requestInfo);

			if (context == null)
			{
				return;
			}

			foreach (var keyValuePair in context)
			{
				if (keyValuePair.Key != null)
				{
					Context[keyValuePair.Key] = keyValuePair.Value;
				}
			}
		}

		/// <summary>
		/// Status codes to attempt to retry 
		/// </summary>
		public List<HttpStatusCode> RetryStatusCodes
		{
			get => _retryStatusCodes;
			set
			{
				// Only the first value goes into Context. For example, after setting list A and
				// then list B, the property returns B but Context still holds A. If the caller's
				// context already had this key, Context never takes the property's value.
				_retryStatusCodes=value;

				if (!Context.ContainsKey(ff.bpd(318999156)))
				{
					Context.Add(ff.bpd(318999156), value);
				}
			}
		}

		/// <summary>
		/// Status code that are valid
		/// </summary>
		public List<HttpStatusCode> SafeStatusCodes
		{
			get => _safeStatusCodes;
			set
			{
				_safeStatusCodes = value;

				// Same first-write rule as RetryStatusCodes, for the safe-code key.
				if (!Context.ContainsKey(ff.bpd(318999151)))
				{
					Context.Add(ff.bpd(318999151), value);
				}
			}
		}

		/// <summary>
		/// Extra Logging
		/// </summary>
		public string RequestInfo
		{
			get => _requestInfo;
			set => _requestInfo = value;
		}

		/// <summary>
		/// Build a service client;
		/// </summary>
		/// <returns></returns>
		public GraphServiceClient GetServiceClient()
		{
			return BuildServiceClient(_tokenIdentifier, _scope);
		}

		/// <summary>
		/// Context
		/// </summary>
		public Dictionary<string,object> Context => _context;

		/// <summary>
		/// Create a context dictionary
		/// </summary>
		/// <param name="tokenIdentifier"></param>
		/// <param name="requestInfo"></param>
		/// <param name="safeStatusCode"></param>
		/// <param name="retryStatusCode"></param>
		/// <returns></returns>
		public static Dictionary<string, object> BuildContext(string tokenIdentifier, string requestInfo, List<HttpStatusCode> safeStatusCode, List<HttpStatusCode> retryStatusCode)
		{
			// The keys match the constructor and setter keys. A dictionary made here and passed as
			// context fills all four, and later property sets then leave them unchanged in
			// Context.
			return new Dictionary<string, object>
			{
				{ff.bpd(319010199), tokenIdentifier},
				{ff.bpd(318999130), requestInfo},
				{ff.bpd(318999151), safeStatusCode},
				{ff.bpd(318999156), retryStatusCode}
			};
		}

		private GraphServiceClient BuildServiceClient(string tokenIdentifier, string scope)
		{
			// Repeats the constructor's check on the identifier before building the client.
			ThrowIf.Argument.IsEmpty(tokenIdentifier, ff.bpd(319009847));
			// The delegate runs when a request is sent, so the token is fetched then, not when the
			// client is built.
			var graphClient = new GraphServiceClient(scope, new DelegateAuthenticationProvider(d =>
			{
				d.Headers.Authorization = new AuthenticationHeaderValue(ff.bpd(319009850), ExtendedAuthenticationManager.AccessToken(tokenIdentifier));
				d.Headers.Add(ff.bpd(318999073), VersionHelper.GetUserAgent());
				return Task.CompletedTask;
			}), null);

			// Sets the overall timeout to 120 minutes for all requests made through this client's
			// HTTP provider.
			graphClient.HttpProvider.OverallTimeout = TimeSpan.FromMinutes(120);

			return graphClient;
		}
	}
}
