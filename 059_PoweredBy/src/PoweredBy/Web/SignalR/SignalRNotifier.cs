/*
 * INotifier for the SignalR layer whose constructor and Notify both have empty bodies, so calling
 * Notify has no effect.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common.Notification;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.SignalR
{
    public class SignalRNotifier : INotifier
    {
        #region Constructors

        public SignalRNotifier()
        {

        }

        #endregion

        #region Implementation of INotifier

        public void Notify(NewNotificationInfo notification)
        {
        }

        #endregion
    }
}
