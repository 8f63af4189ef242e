/*
 * Runs the subclass's check through ValidatorFunc and turns failures into results. A cancellation
 * becomes a Stopped result and any other exception becomes a Failed one carrying the exception
 * text; both reuse the default result created first. The title and the per-instance Id, a new Guid
 * from the constructor, are then stamped on, and ValidateCompleted is raised before the result is
 * returned.
 */
using mireza.Common;
using mireza.Common.MigrationReadiness;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Extensions;
using PoweredBy.Localization;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public abstract class BaseValidator : IMigrationReadinessValidator
{
    public event EventHandler<BaseValidateResult> ValidateCompleted;

    public int Order { get; protected set; }

    public string TestTitle { get; protected set; }

    public Guid Id { get; private set; }

    protected abstract Func<BaseValidateResult> ValidatorFunc { get; }

    public abstract ValidatorType ValidatorType { get; }

    protected BaseValidator()
    {
        SetId(Guid.NewGuid());
    }

    private void SetId(Guid id) => Id = id;

    public BaseValidateResult Validate()
    {
        var result = new BaseValidateResult();
        try
        {
            result = ValidatorFunc.Invoke();
        }
        catch (OperationCanceledException)
        {
            result.Message = MigrationReadinessTests.TestStopped;
            result.Status = TestStatus.Stopped;
        }
        catch (Exception e)
        {
            result.Message = string.Format(MigrationReadinessTests.TestFailed, e.Message);
            result.Status = TestStatus.Failed;
        }
        finally
        {
            // Runs on every path, so these values overwrite whatever the delegate put in the
            // result.
            result.TestTitle = TestTitle;
            result.Id = Id;
        }

        RaiseValidateCompleted(result);

        return result;
    }

    private void RaiseValidateCompleted(BaseValidateResult info) => info.RaiseAsync(this, ref ValidateCompleted);
}
