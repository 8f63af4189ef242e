/*
 * Defines distribution-list member kinds and calendar kinds, each with explicit numeric values.
 */
namespace mireza.Migration.GroupWise
{
    public enum DLMemberType
    {
        Member=0,
        Group =1
    }

    enum CalendarType
    {
        MainCalendar = 0,
        SubCalendar = 1,
        ResourceCalendar = 2,
        None = 3
    }
}
