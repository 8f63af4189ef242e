/*
 * Adapts a caller-supplied check delegate into a Google Drive validator whose order the caller
 * chooses. A null delegate or title throws at construction, and the base Validate runs the
 * delegate and handles its failures.
 */
using mireza.Common.MigrationReadiness;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class GoogleDriveValidator : BaseValidator
{
    private Func<BaseValidateResult> validateFunc;

    public GoogleDriveValidator(Func<BaseValidateResult> validateAction, int order, string testTitle)
    {
        validateFunc = validateAction ?? throw new ArgumentNullException(nameof(validateAction));
        Order = order;
        TestTitle = testTitle ?? throw new ArgumentNullException(nameof(testTitle));
    }

    public override ValidatorType ValidatorType => ValidatorType.GoogleDrive;

    protected override Func<BaseValidateResult> ValidatorFunc => validateFunc;
}
