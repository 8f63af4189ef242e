/*
 * Wraps one long value as a Postgres composite field named Id.
 */
using NpgsqlTypes;

namespace PoweredBy.DataAccess.Models.Postgre;

public class ArrayLongPostgre
{
    [PgName("Id")]
    public long Id { get; set; }
}
