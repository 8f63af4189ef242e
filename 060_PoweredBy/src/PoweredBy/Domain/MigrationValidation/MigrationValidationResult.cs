using System.Diagnostics.CodeAnalysis; 
namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Class representing the result of the validation. 
/// </summary>
public class MigrationValidationResult
{
    /// <summary>
    /// If true the validation was successful, otherwise it failed.
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// If <see cref="IsSuccess"/> is false this setup to a <see cref="MigrationValidationErrorCode"/> of the first error that was detected. 
    /// </summary>
    public MigrationValidationErrorCode? ErrorCode { get; set; }

    /// <summary>
    /// In certain cases additional data for the failure is available and can be used to better inform the caller.
    /// </summary>
    public Dictionary<string,object> Data { get; set; } = new Dictionary<string, object>();
}
