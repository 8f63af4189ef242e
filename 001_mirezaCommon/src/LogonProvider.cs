/*
 * Windows logon provider identifiers with implicit values from 0 to 3.
 */
namespace mireza.Common
{
  public enum LogonProvider {
    LOGON32_PROVIDER_DEFAULT,
    LOGON32_PROVIDER_WINNT35,
    LOGON32_PROVIDER_WINNT40,
    LOGON32_PROVIDER_WINNT50
  }
}
