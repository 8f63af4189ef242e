/*
 * Holds POP settings as a value item. Each new instance gets a new GUID id, and ExtraInfo always
 * reads empty and ignores writes.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
  public class InternalPopSettings : InternalValueBase, IBasicInternalItem
  {

    public InternalPopSettings(Configuration configuration)
      : base(configuration, null)
    {
      _id = Guid.NewGuid().ToString();
    }

    [NotPersistable]
    public string ExtraInfo { get { return string.Empty; } set {} }
  }
}
