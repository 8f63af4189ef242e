/*
 * Declares operations on statistics shared by several source accounts: grouping user
 * configurations by key, making a statistics id from a configuration or from statistics, and
 * cloning, subtracting and packaging statistics for sending.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.Interfaces
{
   public interface IMultipleSourceAccountStatisticsSynchronizer
   {
      void Synchronize(UserStatistics statistics);

      Dictionary<string, Dictionary<string, object>> BuildStatisticsToSend(UserStatistics statistics);

      string GetUniqueStatisticsId(UserConfiguration userConfiguration);

      string GetUniqueStatisticsId(UserStatistics statistics);

      Dictionary<string, List<UserConfiguration>> BuildMultipleSourceAccountMap(Configuration configuration);

      /// <summary>
      /// Returns the minuend minus the subtrahend as a new UserStatistics.
      /// </summary>
      UserStatistics SubtractStatistics(UserStatistics minuend, UserStatistics subtrahend);

      UserStatistics CloneStatistics(UserStatistics source);
   }

   public interface IMultipleSourceAccountStatisticsSynchronizerFactory
   {
      IMultipleSourceAccountStatisticsSynchronizer GetSynchronizer(Configuration config);
   }
}
