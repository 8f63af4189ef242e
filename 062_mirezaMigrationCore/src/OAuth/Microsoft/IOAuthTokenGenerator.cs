/*
 * Declares the Microsoft token kinds and a generator that fetches Exchange tokens, builds a key
 * from a configuration and an optional resource, and resolves a domain's token endpoint.
 */
using System;
using System.Threading.Tasks;

namespace mireza.Migration.Core.OAuth.Microsoft
{
   public enum MicrosoftAccessTokenType
   {
      ExchangeWebServices,
      Sharepoint,
      Graph
   }

   public interface IOAuthTokenGenerator
   {
      Task<MicrosoftAccessTokenData> GetExchangeTokenAsync(
         AuthenticatedServiceConfiguration configuration);

      string TokenKey(AuthenticatedServiceConfiguration configuration, string resource = null);

      Task<Uri> GetTokenEndpoint(string domain);
   }
}
