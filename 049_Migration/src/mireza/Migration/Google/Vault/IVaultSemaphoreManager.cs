/*
 * Tracks semaphore lock names per Vault request type and named timers, with a wait on timers whose
 * timeout defaults to 62000.
 */
using System.Collections.Generic;

namespace mireza.Migration.Google.Vault
{
  public interface IVaultSemaphoreManager
  {
    List<string> GetSemaphoreLocks(VaultRequestType requestType);

    void StartTimer(string timerId);

    VaultSemaphoreTimer GetTimer(string timerId);

    void WaitOnTimersCompleting(int timeout = 62000);
  }
}
