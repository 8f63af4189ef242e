/*
 * Builds a BaseClientService.Initializer from service-account credential arguments and an
 * application name.
 */
using Google.Apis.Services;

namespace mireza.Migration.Google.Auth
{
  public interface IBaseClientServiceInitializer
  {
    BaseClientService.Initializer GetInitializer(ServiceAccountCredentialArguments arguments, string applicationName);
  }
}
