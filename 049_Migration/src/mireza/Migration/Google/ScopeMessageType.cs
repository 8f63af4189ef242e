/*
 * Classifies a scope's message type as unknown or mail.
 */
namespace mireza.Migration.Google
{
  public enum ScopeMessageType
  {
    Unknown,
    Mail
  }
}
