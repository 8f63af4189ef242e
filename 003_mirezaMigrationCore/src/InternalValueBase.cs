/*
 * Base for items that carry one string Value, starting empty, on top of InternalBase. Save(bool)
 * passes the synchronous flag through to the accessor. Reload reads the record stored under the
 * item's current Id back into this instance.
 */
using System.Runtime.Serialization;
using mireza.Common;
using mireza.Miscellaneous;
using NLog;

namespace mireza.Migration.Core
{
  [DataContract]
  public class InternalValueBase : InternalBase, IBasicInternalItem
  {
    #region protected (definition)
    protected string _value = string.Empty;
    
    #endregion

    #region constructor

    protected InternalValueBase(Configuration configuration, string userId)
      : base(configuration, userId)
    {
    }

    #endregion
    #region Properties

    [LongText(false)]
    public string Value { get { return _value; } set { _value = value; } }

 

    #endregion

    public virtual bool Save(bool synchronous)
    {
      return _dbAccess.Save(this,synchronous);
    }

    /// <summary>
    /// Uses this.Id, so an Id changed after loading reloads a different record.
    /// </summary>
    public virtual bool Reload()
    {
      return _dbAccess.Load(this, this.Id);
    }

  }
}
