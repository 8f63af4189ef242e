/*
 * Adapts a caller-supplied settings check delegate into a validator whose order and validator type
 * come from the caller, so this one class serves several settings groups. A null delegate or title
 * throws at construction.
 */
using mireza.Common.MigrationReadiness;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class SettingsValidator : BaseValidator
{
    private Func<BaseValidateResult> _validateFunc;
    private readonly ValidatorType _validatorType;

    public SettingsValidator(Func<BaseValidateResult> validateAction, int order, string testString, ValidatorType validatorType)
    {
        _validateFunc = validateAction ?? throw new ArgumentNullException(nameof(validateAction));
        _validatorType = validatorType;
        Order = order;
        TestTitle = testString ?? throw new ArgumentNullException("Settings");
    }

    protected override Func<BaseValidateResult> ValidatorFunc => _validateFunc;

    public override ValidatorType ValidatorType => _validatorType;
}
