/*
 * Declares the Azure application permission kinds and a requester that gets Microsoft tokens
 * asynchronously from MaaS settings.
 */
using System.Threading.Tasks;
using mireza.Migration.Core.ConfigSection;

namespace mireza.Migration.Core.OAuth.Microsoft
{
   public enum AzureApplicationPermissionType
   {
      None = 0,
      Application = 1,
      Delegated = 2
   }

   public interface IMicrosoftAccessTokenRequester
   {
      /// <summary>
      /// audience is optional and defaults to null.
      /// </summary>
      Task<MicrosoftAccessTokenData> GetAccessToken(
         MaasSettings maasSettings,
         MicrosoftAccessTokenType tokenType,
         string audience = null);
   }
}
