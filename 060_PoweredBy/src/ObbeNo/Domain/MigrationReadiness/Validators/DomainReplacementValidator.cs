/*
 * Adapts a caller-supplied check delegate into an address-replacement validator with a fixed order
 * of 1. A null delegate or title throws at construction, and the base Validate runs the delegate
 * and handles its failures.
 */
using mireza.Common.MigrationReadiness;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class DomainReplacementValidator : BaseValidator
{
    private Func<BaseValidateResult> validateFunc;

    public DomainReplacementValidator(Func<BaseValidateResult> validateAction, string testTitle)
    {
        validateFunc = validateAction ?? throw new ArgumentNullException(nameof(validateAction));
        TestTitle = testTitle ?? throw new ArgumentNullException(nameof(testTitle));
        Order = 1;
    }

    public override ValidatorType ValidatorType => ValidatorType.AddressReplacement;

    protected override Func<BaseValidateResult> ValidatorFunc => validateFunc;
}
