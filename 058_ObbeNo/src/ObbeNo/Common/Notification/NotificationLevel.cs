/*
 * Notification levels; the spellings INFO, Info and Information are distinct values 6, 7 and 8.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum NotificationLevel
    {
        System,
        Customer,
        User,
        Alert,
        Configuration,
        Error,
        INFO,
        Info,
        Information,
        Success,
        UserEdit,
        Warning
    }
}
