/*
 * Builds a group exporter helper from a configuration.
 */
namespace mireza.Migration.Core.Groups
{
   public interface IGroupExporterHelperFactory
   {
      IGroupsExporterHelper BuildGroupsExporterHelper(Configuration configuration);
   }
}
