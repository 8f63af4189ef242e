namespace mireza.Migration.Core
{

  /// <summary>
  /// Denote the migration path in report layouts
  /// </summary>
  public class GoogleApps : ReportingLayoutCategoryAttribute
  {
  }
}
