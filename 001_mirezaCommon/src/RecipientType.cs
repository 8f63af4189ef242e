/*
 * Recipient roles, with All covering the To, Cc, Bcc and From roles.
 */
namespace mireza.Common {
  public enum RecipientType {
    All,
    To,
    Cc,
    Bcc,
    From
  }
}
