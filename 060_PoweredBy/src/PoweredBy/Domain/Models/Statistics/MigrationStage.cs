namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Stage of a migration that a statistics request asks about (StatisticsRequestData.Stage). No
/// caller sets a stage yet, so no member is defined; the default value means "not given".
/// </summary>
public enum MigrationStage
{
}
