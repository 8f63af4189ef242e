/*
 * Adds per-user statistic rows to the base data table response, together with total migration
 * data, volume cap data and parallel stats state.
 */
using mireza.Migration.Core.ParallelMigration;
using System.Collections.Generic;
using System.Web;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.DataAccess.Models;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Statistics
{
    public class StatisticsViewModel : BaseDataTableResponse
    {
        /// <summary>
        /// The totals object and the user list start non-null, while VolumeCap and
        /// ActiveParallelStatsState start null.
        /// </summary>
        public StatisticsViewModel()
        {
            TotalMigrationData = new TotalMigrationDataModel();
            Users = new List<UserStatisticData>();
        }

        public TotalMigrationDataModel TotalMigrationData { get; set; }

        /// <summary>
        /// Serialized as aaData, the DataTables row key.
        /// </summary>
        [JsonProperty("aaData")]
        public List<UserStatisticData> Users { get; set; }

        public VolumeCapExceededModel VolumeCap { get; set; }

        public ActiveParallelStatsState ActiveParallelStatsState { get; set; }
    }
}
