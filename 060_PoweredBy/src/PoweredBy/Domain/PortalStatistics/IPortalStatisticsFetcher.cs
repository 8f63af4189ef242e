/*
 * Fetches portal statistics for the given licence key.
 */
namespace PoweredBy.Domain.PortalStatistics
{
  public interface IPortalStatisticsFetcher
  {
    PortalStatistics GetPortalStatistics(string licenseKey);
  }

}
