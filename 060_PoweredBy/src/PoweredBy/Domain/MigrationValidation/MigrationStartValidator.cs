using mireza.Common;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Validator used to validate that starting a migration is possible. 
/// All nested validators are instantiated and called but because they contain cached data and other reusable 
/// resource we are passing in an instance of out validator.
/// </summary>
public class MigrationStartValidator : IMigrationStartValidator
{
    private readonly ValidatorsOrderedSequence<MigrationValidationParameters> _validators;

    /// <summary>
    ///     Constructor for MigrationStartValidator
    /// </summary>
    /// <param name="validators">Sequence of nested validators for this validator</param>
    /// <exception cref="ArgumentNullException">Thrown when validators is null</exception>
    public MigrationStartValidator(ValidatorsOrderedSequence<MigrationValidationParameters> validators)
    {
        _validators = validators ?? throw new ArgumentNullException(nameof(validators));
    }

    /// <summary>
    ///     Invokes all of the nested validators to see if they all pass. The fist validator that fail the call will
    /// return failure <see cref="MigrationValidationErrorCode" /> in the result object.
    /// </summary>
    /// <param name="parameters">Parameters for validation</param>
    public async Task<MigrationValidationResult> ValidateMigrationStart(MigrationValidationParameters parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        
        // A fresh context per call, so cached configuration and licence data never leak between
        // calls.
        var sharedContext = new ValidatorContext();
        foreach (var validator in _validators)
        {
            // Stops at the first failure and returns that validator's result as is, so later
            // validators never run and order decides which error is reported.
            var validationResult = await validator.ValidateAsync(parameters, sharedContext);
            if (validationResult.IsSuccess == false) return validationResult;
        }

        // Reached only when every validator succeeded, or when the sequence is empty.
        return new MigrationValidationResult { IsSuccess = true };
    }
}
