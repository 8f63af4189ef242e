/*
 * Empty marker attribute; it stores nothing and has no behaviour.
 */
using PoweredBy.Localization;

namespace PoweredBy.Localization.Attributes
{
	public class IntegerOnlyAttribute : System.Attribute
	{
		public IntegerOnlyAttribute() 
		{
        }
    }
}
