/*
 * Declares token retrieval for Exchange Web Services, SharePoint and Microsoft Graph. The
 * SharePoint and Graph methods take a function that obtains a token from the caller, along with
 * the parameters to pass to it.
 */
using System;

namespace mireza.Migration.Core.OAuth.Microsoft
{
   public interface IMicrosoftTokenManager
   {
      string GetExchangeWebServicesAccessToken(AuthenticatedServiceConfiguration serviceConfig);

      MicrosoftAccessTokenData GetSharePointAccessToken(Func<ObtainSharePointAccessTokenParameters,
         MicrosoftAccessTokenData> obtainAccessTokenFunc,
         ObtainSharePointAccessTokenParameters parameters);

      MicrosoftAccessTokenData GetGraphAccessTokenApplication(
         Func<ObtainGraphAccessTokenParametersApplication, MicrosoftAccessTokenData> obtainAccessTokenFunc,
         ObtainGraphAccessTokenParametersApplication parameters);
      /// <summary>
      /// The supplied function returns MicrosoftGraphToken, but the method returns
      /// MicrosoftAccessTokenData, so the two result types differ.
      /// </summary>
      MicrosoftAccessTokenData GetGraphAccessTokenDelegated(
         Func<ObtainGraphAccessTokenParametersDelegated, MicrosoftGraphToken> obtainAccessTokenFunc,
         ObtainGraphAccessTokenParametersDelegated parameters);
   }
}
