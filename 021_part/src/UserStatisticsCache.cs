/// <summary>
/// Holds a count and a UserStatisticsRow through plain get and set methods with no checks. Count
/// starts at 0 and the row at null until set, and the two values are not kept in step.
/// </summary>
internal sealed class UserStatisticsCache
{
    private int count;

    private UserStatisticsDataSet.UserStatisticsRow statisticsRow;

    public int GetCount()
    {
        return this.count;
    }

    public void SetCount(int value)
    {
        this.count = value;
    }

    public UserStatisticsDataSet.UserStatisticsRow GetStatisticsRow()
    {
        return this.statisticsRow;
    }

    public void SetStatisticsRow(UserStatisticsDataSet.UserStatisticsRow value)
    {
        this.statisticsRow = value;
    }
}
