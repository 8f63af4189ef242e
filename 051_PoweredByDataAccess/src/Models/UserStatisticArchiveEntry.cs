namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A user's statistics row as kept in an archive ("UserStatisticsArchive"), with the rows of the
/// other source accounts of a multi-source user.
/// </summary>
public class UserStatisticArchiveEntry : UserStatisticEntry
{
    public List<UserStatisticEntry> MultipleSourceAccountDetails { get; set; } = new List<UserStatisticEntry>();
}
