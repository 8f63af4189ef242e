/// <summary>
/// Fixed settings of the statistics processor program.
/// </summary>
internal static class Config
{
    /// <summary>
    /// Name of the processor in its log (the logger name and the start banner).
    /// </summary>
    public const string ProcessorName = "MigrationStatsProcessor";
}
