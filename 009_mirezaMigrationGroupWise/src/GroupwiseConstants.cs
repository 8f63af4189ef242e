/*
 * Enumerations classifying distribution-list members and GroupWise calendar kinds.
 */
namespace mireza.Migration.GroupWise
{
    public enum DLMemberType
    {
        Member,
        Group,
    }

    enum CalendarType
    {
        MainCalendar,
        SubCalendar,
        ResourceCalendar,
        None,
    }
}
