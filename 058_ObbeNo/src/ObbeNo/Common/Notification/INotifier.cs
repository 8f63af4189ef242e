/*
 * Declares one method, Notify, that takes a NewNotificationInfo and returns nothing.
 */
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Common.Notification
{
    public interface INotifier
    {
        void Notify(NewNotificationInfo notification);
    }
}
