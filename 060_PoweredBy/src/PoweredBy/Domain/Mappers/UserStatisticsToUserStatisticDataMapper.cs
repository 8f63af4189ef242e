/*
 * Copies a core UserStatistics into a UserStatisticData, turning null UserId and Status into empty
 * strings and SizeImported into text.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.Domain.Models.Statistics;

namespace PoweredBy.Domain.Mappers;

public class UserStatisticsToUserStatisticDataMapper : IMappingService<UserStatistics, UserStatisticData>
{
    public UserStatisticData Map(UserStatistics source)
    {
        // SizeImported is converted with the parameterless ToString, so its text follows that
        // type's default formatting and carries no unit. The other values are copied as they
        // stand.
        return new UserStatisticData
        {
            UserId = source.UserId ?? string.Empty,
            TotalImportSuccess = source.TotalImportSuccess,
            TotalImportFailure = source.TotalImportFailure,
            TotalExportSuccess = source.TotalExportSuccess,
            TotalExportFailure = source.TotalExportFailure,
            Status = source.Status ?? string.Empty,
            SizeImported = source.SizeImported.ToString(),
            State = source.State,
            SlaveId = source.SlaveId,
            UserExportName = source.UserExportName,
            MigrateItemsInParallel = source.MigrateItemsInParallel,
        };
    }
}
