/*
 * Records one message id per user as a value item whose id is the user id. The static Save, Delete
 * and Get helpers each build a fresh instance for that user and run one operation. Get returns
 * null when Exists reports no record.
 */
using mireza.Common;
using mireza.Miscellaneous;

using NLog;

namespace mireza.Migration.Core
{
  public class InternalProcessingItem : InternalValueBase
  {
    public InternalProcessingItem(Configuration configuration, string userId) :
      base(configuration, userId)
    {
      // Keying the record by user id lets the static helpers find it again from the user id alone.
      _id = userId;
    }

    public override bool Save()
    {
      // Always saves synchronously.
      return base.Save(true);
    }

    /// <summary>
    /// delete the processing item for a user
    /// </summary>
    public void Delete()
    {
      _dbAccess.Delete(this._id);
    }


    public static void Save(Configuration configuration, string userId, string messageId)
    {
      var processingItem = new InternalProcessingItem(configuration, userId)
      {
        Value = messageId
      };
      processingItem.Save();
    }

    public static void Delete(Configuration configuration, string userId)
    {
      var processingItem = new InternalProcessingItem(configuration, userId);
      processingItem.Delete();
    }

    public static string Get(Configuration configuration, string userId)
    {
      var processingItem = new InternalProcessingItem(configuration, userId);

      // Checks Exists first, so a missing record returns null rather than Load's result on an
      // absent id.
      if (!processingItem.Exists()) return null;
      processingItem.Load(userId);
      return processingItem.Value;
    }

  }
}
