/*
 * Sorts Teams private chats by kind, with Unknown as the fallback.
 */
namespace mireza.Migration.Core.Enums
{
   public enum TeamsPrivateChatType
   {
      OneOnOne,
      Group,
      Meeting,
      Unknown
   }
}
