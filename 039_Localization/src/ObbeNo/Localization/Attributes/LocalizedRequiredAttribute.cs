/*
 * Required check whose failure message comes from the Validation resource entry ValueRequired.
 * RequiredAttribute's handling of null and empty strings is unchanged.
 */
using PoweredBy.Localization;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Localization.Attributes
{
    public class LocalizedRequiredAttribute : RequiredAttribute
    {

        public LocalizedRequiredAttribute()
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRequired";
        }
    }
}
