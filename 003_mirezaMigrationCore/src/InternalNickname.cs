/*
 * Holds a nickname as a value item with no user id; each new instance gets a fresh GUID id.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalNickname : InternalValueBase, IBasicInternalItem
  {

    public InternalNickname(Configuration configuration)
      : base(configuration, null)
    {
      _id = Guid.NewGuid().ToString();
    }

    [NotPersistable]
    public string ExtraInfo { get { return string.Empty; } set {} }
  }
}
