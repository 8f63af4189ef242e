/*
 * Carries add-on parameters as a string-to-string dictionary, returning the stored reference
 * itself, which stays null until assigned.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
  public class InternalConferenceParametersAddOnParameters
  {

    private IDictionary<string,string> parameters;

    public InternalConferenceParametersAddOnParameters ()
    {
    }

    public virtual IDictionary<string, string> Parameters
    {
      get {
        return parameters;
      }
      set {
        parameters = value;
      }
    }
  }
}
