/*
 * Makes a property required only when another property on the same object holds a given value.
 * Otherwise any value passes.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Resources;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

[AttributeUsage(AttributeTargets.Property)]
public class RequiredIfAttribute : LocalizedRequiredAttribute
{
    internal string? _dependentProperty;
    internal object? _targetValue;
    private readonly RequiredAttribute _innerAttribute = new();

    public RequiredIfAttribute(string dependentProperty, object targetValue)
    {
        _dependentProperty = dependentProperty;
        _targetValue = targetValue;
    }

    /// <summary>
    /// Needed because the check reads the sibling property from the context's object instance.
    /// </summary>
    public override bool RequiresValidationContext => true;

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (validationContext == null)
        {
            throw new ValidationException("null for argumment " + validationContext + " on attribute ");
        }

        PropertyInfo? property = validationContext.ObjectType.GetProperty(_dependentProperty);
        if (property != null)
        {
            var dependentValue = property.GetValue(validationContext.ObjectInstance, null);
            // Values are compared as strings, so a true dependent matches a true target through
            // "True". A null dependent matches only a null target.
            if ((dependentValue == null && _targetValue == null) || dependentValue?.ToString() == _targetValue?.ToString())
            {
                if (!_innerAttribute.IsValid(value))
                {
                    // The inner Required check has failed for this value, so the base attribute's
                    // check supplies the result.
                    return base.IsValid(value, validationContext);
                }
            }

            return ValidationResult.Success;
        }

        // A misspelled dependent property name surfaces here as an exception, not as a validation
        // error.
        throw new ValidationException("No property found with the field name " + _dependentProperty + " on attribute ");
    }
}
