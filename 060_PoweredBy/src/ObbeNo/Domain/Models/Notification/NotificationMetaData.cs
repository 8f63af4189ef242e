/*
 * Defines a notification metadata type that declares no members.
 */
using Newtonsoft.Json;

namespace PoweredBy.Domain.Models.Notification
{
    public class NotificationMetaData
    {

    }
}
