namespace mireza.Migration.Core
{
    /// <summary>
    /// The per-user statistics of a configuration, for services that take them through DI.
    /// </summary>
    public interface IStatisticsManager
    {
        void Clear(Configuration configuration);

        void Remove(Configuration configuration, string user);

        UserStatistics GetUserStatistics(Configuration configuration, string user);

        UserStatistics GetUserStatisticsNonCached(Configuration configuration, string user);
    }

    /// <summary>
    /// Hands every call on to the process-wide StatisticsManager.
    /// </summary>
    public class StatisticsManagerService : IStatisticsManager
    {
        public void Clear(Configuration configuration) => StatisticsManager.Clear(configuration);

        public void Remove(Configuration configuration, string user) => StatisticsManager.Remove(configuration, user);

        public UserStatistics GetUserStatistics(Configuration configuration, string user) => StatisticsManager.GetUserStatistics(configuration, user);

        public UserStatistics GetUserStatisticsNonCached(Configuration configuration, string user) => StatisticsManager.GetUserStatisticsNonCached(configuration, user);
    }
}
