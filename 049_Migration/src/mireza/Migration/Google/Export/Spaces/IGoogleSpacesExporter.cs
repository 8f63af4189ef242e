/*
 * Processes chat spaces, taking the UserStatistics object for the run.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Google.Export.Spaces
{
  public interface IGoogleSpacesExporter
  {
    void ProcessSpaces(UserStatistics statistics);
  }
}
