/*
 * Holds the outcome of a license check: a status value plus a readable message for display.
 */
namespace PoweredBy.Domain.License;

public class LicenseValidationResult
{
    public LicenseStatus Status { get; set; }
    public string Message { get; set; }
}
