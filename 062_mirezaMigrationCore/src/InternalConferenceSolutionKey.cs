/*
 * Holds one type string behind a virtual property, null until set because the constructor assigns
 * nothing.
 */
using System;

namespace mireza.Migration.Core
{
  public class InternalConferenceSolutionKey
  {

    private string type;

    public InternalConferenceSolutionKey ()
    {
    }

    public virtual string Type
    {
      get {
        return type;
      }
      set {
        type = value;
      }
    }
  }
}
