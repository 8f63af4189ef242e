/*
 * Keeps one record per user holding the identifier of the message currently being processed. The
 * Id is set to the user identifier, so saving again for the same user targets the same key. The
 * static Save, Get and Delete helpers each build a fresh instance for a single call.
 */
namespace mireza.Migration.Core
{
    public class InternalProcessingItem : InternalValueBase
    {
        public InternalProcessingItem(Configuration configuration, string userId) : base(configuration, userId)
        {
            this.Id = userId;
        }

        public override bool Save()
        {
            return base.Save(true);
        }

        public void Delete()
        {
            _dbAccess.Delete(this.Id);
        }

        public static void Save(Configuration configuration, string userId, string messageId)
        {
            InternalProcessingItem p = new InternalProcessingItem(configuration, userId) { Value = messageId };
            p.Save();
        }

        public static void Delete(Configuration configuration, string userId)
        {
            InternalProcessingItem p = new InternalProcessingItem(configuration, userId);
            p.Delete();
        }

        /// <summary>
        /// Returns the messageId of the item that is being processed.
        /// </summary>
        public static string Get(Configuration configuration, string userId)
        {
            InternalProcessingItem p = new InternalProcessingItem(configuration, userId);
            // Existence is checked before Load, so a user with no record yields null without a
            // load attempt.
            if (p.Exists() == false)
            {
                return null;
            }
            else
            {
                p.Load(userId);
                return p.Value;
            }
        }
    }
}
