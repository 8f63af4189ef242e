namespace PoweredBy.DataAccess.Models;

public class LogRowEntry
{
}
