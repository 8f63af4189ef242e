/*
 * Validation attribute that checks a DateTime value is not later than another DateTime property of
 * the same object, named by EndDateName. Equal dates pass. The message template comes from the
 * Validation resource entry ValueRangeInvalid, and LocalizedErrorMessage exposes that template.
 */
using PoweredBy.Localization;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Localization.Attributes
{
    public class LocalizedDateRangeAttribute : ValidationAttribute
    {

        public LocalizedDateRangeAttribute()
        {
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRangeInvalid";
        }

        public LocalizedDateRangeAttribute(string endDateName)
        {
            this.EndDateName = endDateName;
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRangeInvalid";
        }

		public string EndDateName { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The value is unboxed directly, so null throws NullReferenceException and a
            // non-DateTime throws InvalidCastException.
            this.StartDate = (DateTime)value;
            // With no object instance, EndDate keeps its earlier value, which is DateTime.MinValue
            // on a fresh attribute. Any later start then fails.
            if (validationContext?.ObjectInstance != null)
            {
                // EndDateName must name a public property of the instance, so the parameterless
                // constructor needs it set before validation.
                this.EndDate = (DateTime)validationContext.ObjectInstance.GetType()
                                .GetProperty(this.EndDateName)
                                .GetValue(validationContext.ObjectInstance, null);
            }
            if (this.StartDate > this.EndDate)
            {
                // The result text is the literal resource name, not the resolved resource message.
                return new ValidationResult("ValueRangeInvalid");
            }
            return ValidationResult.Success;
        }

        public string LocalizedErrorMessage { get => this.ErrorMessageString; }
    }
}
