/*
 * Turns DataAnnotations attributes on a model's properties into FluentValidation rules, so limits
 * and patterns are declared once. Each public builder finds the named property by reflection and
 * reads its Range, RegularExpression or Required attribute. It then attaches the matching rule
 * with a message that names the property through its LocalizationAttribute key and the Localizer.
 * A missing property throws ArgumentException and a missing attribute throws
 * InvalidOperationException. Both errors happen when the rule is built, not when a value is
 * checked.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;

using FluentValidation;

using PoweredBy.Localization;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.Extensions;

public static partial class ValidationExtensions
{
    /// <summary>
    /// For a property marked [Range(1, 100)] this yields InclusiveBetween(1, 100), so 1 and 100
    /// pass while 0 and 101 fail, with the message "&lt;name&gt; must be between 1 and 100". The
    /// attribute's own ErrorMessage is not used for range rules.
    /// </summary>
    public static IRuleBuilderOptions<T, int> InclusiveBetweenRangeFromAttribute<T>(
        this IRuleBuilder<T, int> ruleBuilder, string propertyName)
    {
        (int min, int max, string message) = GetRangeFromAttribute<T>(propertyName);
        return ruleBuilder.InclusiveBetween(min, max).WithMessage(message);
    }

    public static IRuleBuilderOptions<T, int?> InclusiveBetweenRangeFromAttribute<T>(
        this IRuleBuilder<T, int?> ruleBuilder, string propertyName)
    {
        (int min, int max, string message) = GetRangeFromAttribute<T>(propertyName);
        return ruleBuilder.InclusiveBetween(min, max).WithMessage(message);
    }

    /// <summary>
    /// The long overloads read the same attribute through Convert.ToInt64, so bounds wider than int
    /// work here, where the int overloads would throw OverflowException.
    /// </summary>
    public static IRuleBuilderOptions<T, long> InclusiveBetweenRangeFromAttribute<T>(
        this IRuleBuilder<T, long> ruleBuilder, string propertyName)
    {
        (long min, long max, string message) = GetRangeFromAttributeForLong<T>(propertyName);
        return ruleBuilder.InclusiveBetween(min, max).WithMessage(message);
    }

    public static IRuleBuilderOptions<T, long?> InclusiveBetweenRangeFromAttribute<T>(
        this IRuleBuilder<T, long?> ruleBuilder, string propertyName)
    {
        (long min, long max, string message) = GetRangeFromAttributeForLong<T>(propertyName);
        return ruleBuilder.InclusiveBetween(min, max).WithMessage(message);
    }

    public static IRuleBuilderOptions<T, string> MatchesRegularExpressionFromAttribute<T>(
        this IRuleBuilder<T, string> ruleBuilder, string propertyName)
    {
        PropertyInfo? property = typeof(T).GetProperty(propertyName);
        if (property == null)
        {
            throw new ArgumentException($"Property '{propertyName}' not found on type '{typeof(T).Name}'");
        }

        object[] regexAttributes = property.GetCustomAttributes(typeof(RegularExpressionAttribute), true);
        if (regexAttributes.Length == 0)
        {
            throw new InvalidOperationException($"Property '{propertyName}' does not have RegularExpression attribute");
        }

        RegularExpressionAttribute regexAttr = (RegularExpressionAttribute)regexAttributes[0];
        // The attribute's ErrorMessage wins when it is set; otherwise the text is built from the
        // localized name, as in "<name> format is invalid".
        string message = regexAttr.ErrorMessage ?? $"{GetLocalizedPropertyName(typeof(T), propertyName)} format is invalid";

        return ruleBuilder.Matches(regexAttr.Pattern).WithMessage(message);
    }

    public static IRuleBuilderOptions<T, TProperty> RequiredFromAttribute<T, TProperty>(
        this IRuleBuilder<T, TProperty> ruleBuilder, string propertyName)
    {
        PropertyInfo? property = typeof(T).GetProperty(propertyName);
        if (property == null)
        {
            throw new ArgumentException($"Property '{propertyName}' not found on type '{typeof(T).Name}'");
        }

        object[] requiredAttributes = property.GetCustomAttributes(typeof(RequiredAttribute), true);
        if (requiredAttributes.Length == 0)
        {
            throw new InvalidOperationException($"Property '{propertyName}' does not have Required attribute");
        }

        RequiredAttribute requiredAttr = (RequiredAttribute)requiredAttributes[0];
        string message = requiredAttr.ErrorMessage ?? $"{GetLocalizedPropertyName(typeof(T), propertyName)} is required";

        // For string properties, use NotEmpty. For other types, use NotNull
        if (property.PropertyType == typeof(string))
        {
            // NotEmpty also rejects an empty string, which a plain null check would let through,
            // so a required text field must actually hold text.
            return ruleBuilder.NotEmpty().WithMessage(message);
        }
        return ruleBuilder.NotNull().WithMessage(message);
    }

    private static (int min, int max, string message) GetRangeFromAttribute<T>(string propertyName)
    {
        (object minimum, object maximum) = GetRangeAttributeValues<T>(propertyName);
        // RangeAttribute exposes its bounds as object because it accepts several types;
        // Convert.ToInt32 turns them into int and throws OverflowException for a bound outside the
        // int range.
        int min = Convert.ToInt32(minimum);
        int max = Convert.ToInt32(maximum);
        
        string message = $"{GetLocalizedPropertyName(typeof(T), propertyName)} must be between {min} and {max}";

        return (min, max, message);
    }

    private static (long min, long max, string message) GetRangeFromAttributeForLong<T>(string propertyName)
    {
        (object minimum, object maximum) = GetRangeAttributeValues<T>(propertyName);
        long min = Convert.ToInt64(minimum);
        long max = Convert.ToInt64(maximum);
        
        string message = $"{GetLocalizedPropertyName(typeof(T), propertyName)} must be between {min} and {max}";

        return (min, max, message);
    }

    /// <summary>
    /// Both range helpers share this lookup; it returns the raw bounds so each caller converts them
    /// to its own numeric type.
    /// </summary>
    private static (object minimum, object maximum) GetRangeAttributeValues<T>(string propertyName)
    {
        PropertyInfo? property = typeof(T).GetProperty(propertyName);
        if (property == null)
        {
            throw new ArgumentException($"Property '{propertyName}' not found on type '{typeof(T).Name}'");
        }

        object[] rangeAttributes = property.GetCustomAttributes(typeof(RangeAttribute), true);
        if (rangeAttributes.Length == 0)
        {
            throw new InvalidOperationException($"Property '{propertyName}' does not have Range attribute");
        }

        // Only the first Range attribute found is read.
        RangeAttribute rangeAttr = (RangeAttribute)rangeAttributes[0];
        return (rangeAttr.Minimum, rangeAttr.Maximum);
    }

    /// <summary>
    /// Returns null when the property is missing or has no LocalizationAttribute; callers
    /// interpolate that null as nothing, so the message then holds only its fixed text, such as "
    /// is required".
    /// </summary>
    private static string? GetLocalizedPropertyName(Type type, string propertyName)
    {
        PropertyInfo? property = type.GetProperty(propertyName,
            BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        if (property == null)
        {
            return null;
        }
            
        LocalizationAttribute? localizationAttr = property.GetCustomAttribute<LocalizationAttribute>();
        if (localizationAttr == null)
        {
            return null;
        }

        string localizedName = Localizer.Get(localizationAttr.NameKey);
        // When the Localizer returns no text for the key, the raw property name is used instead.
        return string.IsNullOrEmpty(localizedName) ? propertyName : localizedName;
    }
}
