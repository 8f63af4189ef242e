/*
 * Impersonation levels whose implicit values 0 to 3 follow the Windows security impersonation
 * level order.
 */
namespace mireza.Common
{
  public enum ImpersonationLevel {
    SecurityAnonymous,
    SecurityIdentification,
    SecurityImpersonation,
    SecurityDelegation,
  }
}
