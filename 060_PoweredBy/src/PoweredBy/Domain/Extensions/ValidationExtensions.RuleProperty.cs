using FluentValidation;
using FluentValidation.Internal;

namespace PoweredBy.Domain.Extensions;

/// <summary>
/// The same rules for callers that name no property: the property is the one the rule was built
/// for (RuleFor(x => x.Timeout) gives "Timeout").
/// </summary>
public static partial class ValidationExtensions
{
    public static IRuleBuilderOptions<T, int> InclusiveBetweenRangeFromAttribute<T>(this IRuleBuilder<T, int> ruleBuilder)
    {
        return ruleBuilder.InclusiveBetweenRangeFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    public static IRuleBuilderOptions<T, int?> InclusiveBetweenRangeFromAttribute<T>(this IRuleBuilder<T, int?> ruleBuilder)
    {
        return ruleBuilder.InclusiveBetweenRangeFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    public static IRuleBuilderOptions<T, long> InclusiveBetweenRangeFromAttribute<T>(this IRuleBuilder<T, long> ruleBuilder)
    {
        return ruleBuilder.InclusiveBetweenRangeFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    public static IRuleBuilderOptions<T, long?> InclusiveBetweenRangeFromAttribute<T>(this IRuleBuilder<T, long?> ruleBuilder)
    {
        return ruleBuilder.InclusiveBetweenRangeFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    public static IRuleBuilderOptions<T, string> MatchesRegularExpressionFromAttribute<T>(this IRuleBuilder<T, string> ruleBuilder)
    {
        return ruleBuilder.MatchesRegularExpressionFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    public static IRuleBuilderOptions<T, TProperty> RequiredFromAttribute<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder)
    {
        return ruleBuilder.RequiredFromAttribute(GetRulePropertyName(ruleBuilder));
    }

    /// <summary>
    /// The member name of the rule behind the builder; a builder of another kind (or a rule over
    /// an expression that is no member) throws, since the attribute cannot be found then.
    /// </summary>
    private static string GetRulePropertyName<T, TProperty>(IRuleBuilder<T, TProperty> ruleBuilder)
    {
        if (ruleBuilder is RuleBuilder<T, TProperty> builder && builder.Rule?.Member != null)
        {
            return builder.Rule.Member.Name;
        }

        throw new InvalidOperationException($"The validation rule of {typeof(T).Name} names no property; pass the property name.");
    }
}
