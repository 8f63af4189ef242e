/// <summary>Outcomes of <see cref="DocumentItemExporter"/>.ImportItem (its result's Status).</summary>
internal static class FileMigrationStatus
{
	/// <summary>The document was recorded (and saved when asked).</summary>
	public const string Success = "Success";

	/// <summary>The document was filtered out by the document rules; nothing is saved.</summary>
	public const string ContinueNoSave = "ContinueNoSave";
}
