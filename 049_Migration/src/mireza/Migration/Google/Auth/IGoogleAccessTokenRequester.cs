/*
 * Asynchronously obtains an OAuth2 TokenResponse for service-account credential arguments, taking
 * a CancellationToken for the task.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2.Responses;

namespace mireza.Migration.Google.Auth
{
  public interface IGoogleAccessTokenRequester
  {
    Task<TokenResponse> GetAccessToken(ServiceAccountCredentialArguments credentialArguments, CancellationToken taskCancellationToken);
  }
}
