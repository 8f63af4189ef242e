/*
 * Wraps one string value as a Postgres composite field named Id.
 */
using NpgsqlTypes;

namespace PoweredBy.DataAccess.Models.Postgre;

public class ArrayStringPostgre
{
    [PgName("Id")]
    public string Id { get; set; }
}
