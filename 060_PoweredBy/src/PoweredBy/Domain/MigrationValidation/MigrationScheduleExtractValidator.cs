using mireza.Common;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Validator used to validate that scheduling is possible. 
/// All nested validators are instantiated and called but because they contain cached data and other reusable 
/// resource we are passing in an instance of out validator.
/// </summary>
public class MigrationScheduleExtractValidator : IMigrationScheduleExtractValidator
{ 
    /// <summary>
    /// The sequence is enumerated once per call, so the same validator instances, and any state
    /// they hold, serve every call.
    /// </summary>
    private readonly ValidatorsOrderedSequence<ScheduleMigrationValidationParameters> _validators;

    /// <summary>
    ///     Constructor for MigrationScheduleExtractValidator
    /// </summary>
    /// <param name="validators">Sequence of nested validators for this validator</param>
    /// <exception cref="ArgumentNullException">Thrown when validators is null</exception>
    public MigrationScheduleExtractValidator(ValidatorsOrderedSequence<ScheduleMigrationValidationParameters> validators)
    {
        _validators = validators ?? throw new ArgumentNullException(nameof(validators));
    }

    /// <summary>
    ///     Invokes all of the nested validators to see if they all pass.
    ///     If a nested validator fails, the failure is set on the result of this validator
    /// </summary>
    /// <param name="parameters">Parameters for validation</param>
    public async Task<MigrationValidationResult> ValidateMigrationScheduleExtract(ScheduleMigrationValidationParameters parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        // A fresh context per call, so data one validator loads is reused by the later ones in
        // this run but never carried over to another run.
        var sharedContext = new ValidatorContext();
        var validationResult = new MigrationValidationResult
        {
            IsSuccess = true
        };

        // Unlike the start check, every validator runs even after a failure, so the caller sees
        // all failures at once.
        foreach (var validator in _validators)
        {
            var nestedValidatorValidationResult = await validator.ValidateAsync(parameters, sharedContext);
            if (nestedValidatorValidationResult.IsSuccess == false)
            {
                validationResult.IsSuccess = false;
                // The first failing validator's code is kept; later codes are dropped.
                validationResult.ErrorCode ??= nestedValidatorValidationResult.ErrorCode;

                if (nestedValidatorValidationResult.Data != null)
                {
                    // On a key clash the first failing validator's value wins; later values for
                    // that key are ignored.
                    foreach (var errorData in nestedValidatorValidationResult.Data)
                        if (validationResult.Data.ContainsKey(errorData.Key) == false)
                            validationResult.Data.Add(errorData.Key, errorData.Value);
                }
            }
        }

        return validationResult;
    }
}
