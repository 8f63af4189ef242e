/*
 * Contract for the migration's remote calls: creating a policy with a default policy owner passed
 * alongside, fetching the search key and an email's organization keys, posting a public key for an
 * email, and uploading raw bytes to a URL.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.TransientFaultHandling;
using Newtonsoft.Json;
using Torletra.MailMigration.Exceptions;
using Torletra.MailMigration.Log;
using Torletra.MailMigration.Models;
using Torletra.Pipelines;
using TorletraAcm.v2.Data;
using log4net;

namespace Torletra.MailMigration
{
    public interface ITorletraHttpClient
    {
		Task<TorletraAcm.v2.Data.Policy> CreatePolicyAsync(TorletraAcm.v2.Data.Policy policy, CancellationToken cancelToken, string defaultPolicyOwner);
        Task<string> GetSearchKey(CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other members, this takes no cancellation token and returns the raw response,
        /// not a parsed result.
        /// </summary>
        Task<HttpResponseMessage> UploadDataAsync(string url, byte[] data);
        Task<OrginizationKeys> GetOrganizationKeys(string email, CancellationToken cancellationToken);
        Task PostPublicKeyToAccounts(string email, string publicKey, CancellationToken cancellationToken);
    }
}
