namespace PoweredBy.DataAccess.Models;

/// <summary>
/// One row of the SQL Server table type [dbo].[Array] (a single int column), for passing id lists
/// to procedures as a table-valued parameter.
/// </summary>
public class IntegerValue
{
    public IntegerValue()
    {
    }

    public IntegerValue(int value)
    {
        Value = value;
    }

    public int Value { get; set; }
}
