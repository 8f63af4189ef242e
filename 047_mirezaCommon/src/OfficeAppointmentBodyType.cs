/*
 * Appointment body types: Undefined, Html, Text and Best, in that order.
 */
namespace mireza.Common
{
    public enum OfficeAppointmentBodyType
    {
        Undefined,
        Html,
        Text,
        Best
    }
}
