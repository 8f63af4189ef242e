/*
 * Wraps one int value as a Postgres composite field named Id.
 */
using NpgsqlTypes;

namespace PoweredBy.DataAccess.Models.Postgre;

public class ArrayPostgre
{
    [PgName("Id")]
    public int Id { get; set; }
}
