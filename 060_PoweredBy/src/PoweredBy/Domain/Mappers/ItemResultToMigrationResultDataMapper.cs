/*
 * Copies six fields of an item result (detailed type, code, id, reason, details and user id) into
 * a new MigrationResultData on each call.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.Domain.Models.Statistics;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// Maps MelveVia.Migrate.Migration.Core.ItemResult -> PoweredBy.Domain.Models.Statistics.MigrationResultData
/// </summary>
public class ItemResultToMigrationResultDataMapper : IMappingService<ItemResult, MigrationResultData>
{
    public MigrationResultData Map([NotNull] ItemResult source)
    {
        // No defaults are applied, so whatever the source holds, null included, reaches the result
        // unchanged.
        var destination = new MigrationResultData()
        {
            DetailedType = source.DetailedType,
            Code = source.Code,
            Id = source.Id,
            Reason = source.Reason,
            Details = source.Details,
            UserId = source.UserId,
        };
        return destination;
    }
}
