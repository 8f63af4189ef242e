/*
 * Lets an authenticated user add or remove an EventSignalR entry in the event list carried on
 * their UserInfo. Both actions follow the same path: read the current user, change user.Events,
 * then pass the changed user and the response cookies to AuthenticationHelper.SignIn. Errors are
 * logged and swallowed, so the client gets no failure signal from either action.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class EventsSubscriberController : BaseApiController
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public EventsSubscriberController(ICommonWebDependencies dependencies) :
            base(dependencies)
        {

        }

        [HttpPost, AuthorizeAction(AccessLevel.Default)]
        public void Subscribe([FromBody] EventSignalR eventSignalR)
        {
            try
            {
                UserInfo user = Dependencies.UserInfoProvider.CurrentUser;
                // With no current user, nothing is changed and no sign-in call is made.
                if (user != null)
                {
                    if (user.Events == null)
                        user.Events = new System.Collections.Generic.List<EventSignalR>();

                    // Contains relies on EventSignalR's equality, so subscribing twice to the same
                    // event leaves the list unchanged.
                    if (!user.Events.Contains(eventSignalR))
                    {
                        user.Events.Add(eventSignalR);
                    }
                    // Runs even when the event was already in the list, so a repeated subscribe
                    // still re-issues the sign-in.
                    AuthenticationHelper.SignIn(HttpContext.Current.Response.Cookies, user);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the void action still completes
                // normally for the caller.
                _logger.Error(ex, "EventsSubscriberController_Subscribe_Exception", eventSignalR.ToString());
            }
        }

        [HttpPost, AuthorizeAction(AccessLevel.Default)]
        public void UnSubscribe([FromBody] EventSignalR eventSignalR)
        {
            try
            {
                UserInfo user = Dependencies.UserInfoProvider.CurrentUser;
                if (user != null)
                {
                    // Removing an event that is not in the list changes nothing, and a null list
                    // is left null rather than created.
                    if (user.Events != null)
                        user.Events.Remove(eventSignalR);

                    AuthenticationHelper.SignIn(HttpContext.Current.Response.Cookies, user);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "EventsSubscriberController_Unsubscribe_Exception", eventSignalR.ToString());
            }
        }
    }
}
