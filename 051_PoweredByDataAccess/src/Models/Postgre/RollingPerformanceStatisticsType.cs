/*
 * Holds one date's count and size totals, mapped by name to Postgres composite fields.
 */
using NpgsqlTypes;
using System;

namespace PoweredBy.DataAccess.Models.Postgre;

public class RollingPerformanceStatisticsType
{
    [PgName("StatDate")]
    public DateTime StatDate { get; set; }

    [PgName("Count")]
    public long Count { get; set; }

    [PgName("Size")]
    public long Size { get; set; }
}
