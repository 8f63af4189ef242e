/*
 * Marker attribute adding nothing to ConfigurationAttribute beyond its distinct type.
 */
namespace mireza.Migration.Core
{
  public class GlobalSettingAttribute : ConfigurationAttribute
  {
    public GlobalSettingAttribute() { }
  }
}
