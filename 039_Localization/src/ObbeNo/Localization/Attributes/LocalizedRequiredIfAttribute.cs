/*
 * Conditional required check. The decorated value must be non-null and not the empty string only
 * when another property of the same object, named by PropertyName, matches Value by ToString text.
 * When Value is null, the condition is instead that this property is non-null with non-empty text.
 * The base RequiredAttribute test is replaced, and failures use the ValueRequired template
 * formatted with the member's display name.
 */
using PoweredBy.Localization;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Localization.Attributes
{
    public class LocalizedRequiredIfAttribute : RequiredAttribute
    {

        public LocalizedRequiredIfAttribute(string propertyName, object value = null)
        {
            this.PropertyName = propertyName;
            this.Value = value;
            this.ErrorMessageResourceType = typeof(Validation);
            this.ErrorMessageResourceName = "ValueRequired";
        }


        public string PropertyName { get; set; }
        public object Value { get; set; }


        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // An unset or empty PropertyName stops validation with an exception instead of
            // passing.
            if (this.PropertyName is null || this.PropertyName.ToString() == string.Empty)
                throw new ArgumentNullException("Property Name not exists.");

            object instance = this.GetInstance(validationContext);

            if (this.IsComparableToDependentProperty(instance))
            {
                // Only the exact empty string counts as missing, so a value of a single space
                // passes.
                if (value == null || value.ToString() == string.Empty)
                {
                    return new ValidationResult(this.FormatErrorMessage(validationContext.DisplayName));
                }
            }

            return ValidationResult.Success;
        }

        private object GetInstance(ValidationContext validationContext)
        {
            var instance = validationContext.ObjectInstance;
            // Returns the dependent property's value, not the object. If the property does not
            // exist, GetProperty yields null and GetValue throws.
            return instance.GetType().GetProperty(this.PropertyName).GetValue(instance);
        }

        private bool IsComparableToDependentProperty(object dependentValue)
        {
            if (this.Value != null)
            {
                // Text forms are compared, so Value true matches a dependent true because both
                // give True. An enum dependent gives its member name, not its number.
                return (dependentValue != null && dependentValue.ToString() == this.Value.ToString());
            }

            return (dependentValue != null && dependentValue.ToString() != string.Empty);
        }
    }
}
