/*
 * Regular-expression check whose failure message comes from a Validation resource entry,
 * InvalidFormat unless a name is passed. As with RegularExpressionAttribute, null or empty values
 * pass and a match must cover the whole string.
 */
using PoweredBy.Localization;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Localization.Attributes
{
    public class LocalizedRegularExpressionAttribute : RegularExpressionAttribute
    {

        public LocalizedRegularExpressionAttribute(string pattern) : base(pattern) 
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "InvalidFormat";
        }


        public LocalizedRegularExpressionAttribute(string pattern, string errorMessageResourceName) : base(pattern) 
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = errorMessageResourceName;
		}
    }
}
