/*
 * Stores one named long text value. The named constructor gives each instance a new GUID id; the
 * parameterless one assigns no id here.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalObjectCache : InternalBase
  {
    private string _value = string.Empty;
    public InternalObjectCache()
    {
    }
    public InternalObjectCache(Configuration configuration, string name)
      : base(configuration, name)
    {
      _id =  Guid.NewGuid().ToString();
    }



    [LongText(true)]
    public string Value { get { return _value; } set { _value = value; } }

  }
}
