/*
 * Issues and reads forms-authentication cookies whose ticket carries the current user serialized
 * as JSON, and mirrors that user into a provider resolved once when the class is first used.
 */
using MelveVia.Grpc.Common.Interfaces;

using Newtonsoft.Json;

using PoweredBy.Common.User;
using PoweredBy.Web.Helpers;

using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

internal static class AuthenticationHelper
{
	private static readonly IUserInfoProvider _userInfoProvider = DependencyResolver.Current.GetService<IUserInfoProvider>();

	/// <summary>
	/// A new cookie is added only when a collection is given and the thread's identity is a
	/// FormsIdentity, and its expiry copies the existing ticket's; the provider is updated in every
	/// case.
	/// </summary>
	public static void SignIn(HttpCookieCollection cookieCollection, UserInfo userInfo)
	{
		if (cookieCollection != null)
		{
			var currentIdentity = System.Threading.Thread.CurrentPrincipal.Identity as FormsIdentity;
			if (currentIdentity != null)
			{
				var cookie = CreateAuthCookie(userInfo);
				if (cookie != null)
				{
					cookie.Expires = currentIdentity.Ticket.Expiration;
					cookieCollection.Add(cookie);
				}
			}
		}

		_userInfoProvider.SetCurrentUser(userInfo);
	}

	public static UserInfo GetCurrentUser(AuditRequestContext serviceController)
	{
		if (System.Threading.Thread.CurrentPrincipal.Identity.IsAuthenticated)
		{
			UserInfo user = null;

			// Exact type match, so subclasses of FormsIdentity and other authenticated identity
			// types yield null.
			if (System.Threading.Thread.CurrentPrincipal.Identity.GetType().Equals(typeof(FormsIdentity)))
			{
				user = JsonConvert.DeserializeObject<UserInfo>(
					((FormsIdentity)System.Threading.Thread.CurrentPrincipal.Identity).Ticket.UserData);
				user.SetRequestContext(serviceController);
			}

			return user;
		}

		return null;
	}

	public static bool IsFormsAuthenticated()
	{
		if (System.Threading.Thread.CurrentPrincipal.Identity.GetType().Equals(typeof(FormsIdentity)))
		{
			return true;
		}

		return false;
	}

	public static HttpCookie CreateAuthCookie(UserInfo userInfo)
	{
		CookiesHelper.TruncateCookiesUserInfo(userInfo);

		var version = 1;
		// Version 1, named by Login, valid from now for the configured forms timeout, not
		// persistent, with the user's JSON as UserData.
		var authTicket = new FormsAuthenticationTicket(version, userInfo.Login, DateTime.Now, DateTime.Now.AddMinutes(FormsAuthentication.Timeout.TotalMinutes), false, JsonConvert.SerializeObject(userInfo), FormsAuthentication.FormsCookiePath);
		var encTicket = FormsAuthentication.Encrypt(authTicket);
		return new HttpCookie(FormsAuthentication.FormsCookieName, encTicket);
	}
}
