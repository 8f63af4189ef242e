/*
 * Three severities ordered by value, so Blocking (20) compares above Warning and Info.
 */
namespace mireza.Common.MigrationReadiness
{
    public enum ReadinessSeverity
    {
        Info = 0,
        Warning = 10,
        Blocking = 20
    }
}
