namespace mireza.Migration.Core.OAuth.Microsoft
{
   public interface IMicrosoftTokenManagerFactory
   {
      /// <summary>
      /// Creates a token manager bound to one configuration.
      /// </summary>
      IMicrosoftTokenManager CreateTokenManger(Configuration configuration);
   }
}
