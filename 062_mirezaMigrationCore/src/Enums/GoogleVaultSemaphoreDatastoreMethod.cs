/*
 * Chooses the backing store for the Google Vault semaphore, or None.
 */
namespace mireza.Migration.Core.Enums
{
   public enum GoogleVaultSemaphoreDatastoreMethod
   {
      None,
      Redis,
      SQLServer,
      WaitHandle
   }
}
