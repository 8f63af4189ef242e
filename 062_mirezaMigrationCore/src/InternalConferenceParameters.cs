/*
 * Wraps one add-on parameter object in a virtual read/write property, null until assigned because
 * the constructor sets nothing.
 */
namespace mireza.Migration.Core
{
  public class InternalConferenceParameters
  {

    private InternalConferenceParametersAddOnParameters addOnParameters;

    public InternalConferenceParameters ()
    {
    }

    public virtual InternalConferenceParametersAddOnParameters AddOnParameters
    {
      get {
        return addOnParameters;
      }
      set {
        addOnParameters = value;
      }
    }
  }
}
