namespace PoweredBy.Domain.License;

/// <summary>
/// Outcome of storing a new licence key for a project: the licence read back for the key, or the
/// reason it was not accepted.
/// </summary>
public class LicenseUpdateResult
{
	public bool Success { get; set; }

	public string Message { get; set; }

	public LicenseInfo LicenseInfo { get; set; }
}
