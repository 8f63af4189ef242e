/*
 * Lists the flag actions for mail rules: Any comes first, at 0, and None comes last.
 */
namespace mireza.Migration.Core.InternalObjects.MailboxRules
{
   public enum MailRuleFlaggedForAction
   {
      Any,
      Call,
      DoNotForward,
      FollowUp,
      FYI,
      Forward,
      NoResponseNecessary,
      Read,
      Reply,
      ReplyToAll,
      Review,
      None
   }
}
