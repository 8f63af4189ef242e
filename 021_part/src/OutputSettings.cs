/// <summary>
/// Settings page of the output node. MigrationSettingsPanel copies it with the suffix "1", so each
/// public property here would map to the Configuration property of its name followed by "1"; the
/// Configuration defines no such property, so the page holds none.
/// </summary>
internal sealed class OutputSettings
{
}
