/*
 * Wraps the Admin Directory API's calendar resource calls for the customer of the authenticated
 * account ("my_customer"), using a DirectoryService that GoogleServiceFactory builds for the given
 * email and direction. It can probe access, list every resource as a UserConfiguration set for
 * calendar-only processing, check whether a resource id exists, resolve an id to its email, and
 * create resources. Every request goes through ExecuteWithRetry with the stored configuration.
 */
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mireza.Migration.Google
{
	public class GoogleCalendarResourceService
	{
		private static readonly Logger logger =
			LogManager.GetLogger("GoogleCalendarResource");

		private readonly DirectoryService resourceService;
		private readonly Configuration configuration;
		public GoogleCalendarResourceService(Configuration configuration, string email,
			bool export)
		{
			this.configuration = configuration;
			var factory = new GoogleServiceFactory(configuration);
			this.resourceService = factory.CalendarResource(email, export);
		}

		/// <summary>
		/// The result is discarded; a failing list call surfaces as an exception to the caller.
		/// </summary>
		internal void CheckCalendarAccess()
		{
			this.resourceService.Resources.Calendars.List("my_customer").ExecuteWithRetry(
				this.configuration);
		}

		public List<UserConfiguration> GetResourceList()
		{
			var request =
				this.resourceService.Resources.Calendars.List("my_customer");
			// Pages hold 500 entries, and the loop follows NextPageToken until it is empty.
			request.MaxResults = 500;

			var configurationList = new List<UserConfiguration>();
			do
			{
				var result = request.ExecuteWithRetry(this.configuration);
				// An empty or missing page stops the listing at once, so items are collected only
				// up to the first empty page.
				if ((result == null) || (result.Items == null) ||
					(!result.Items.Any()))
				{
					request.PageToken = null;
					logger.Trace("Fetched empty calendar resource list");

					break;
				}

				request.PageToken = result.NextPageToken;

				// Null items are skipped before mapping.
				configurationList
					.AddRange(
						result.Items?
							.Where(x => x != null)
							.Select(BuildUserConfiguration));
			} while (!string.IsNullOrEmpty(
				request.PageToken));
			return configurationList;
		}

		public bool ResourceExists(string id)
		{
			// A 404 becomes a null result instead of an exception, so a missing id yields false;
			// other errors still throw.
			var result = this.resourceService.Resources.Calendars.Get(
				"my_customer", id).ExecuteWithRetry(this.configuration,
				new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null);

			return result != null;
		}

		internal string ResolveResourceEmail(string resourceOrEmail)
		{
			// Anything that passes the email check is returned unchanged. Otherwise the value is
			// treated as a resource id and looked up, and a missing resource is not caught here.
			if (StringUtil.IsValidEmail(resourceOrEmail))
			{
				return resourceOrEmail;
			}

			var calendarResource =
				resourceService.Resources.Calendars.Get(
					"my_customer", resourceOrEmail).ExecuteWithRetry(this.configuration);

			return calendarResource
				.ResourceEmail;
		}

		public void CreateResource(string resourceId, string resourceName, string resourceDescription, string resourceType)
		{
			try
			{
				if (string.IsNullOrEmpty(resourceId) ||
					string.IsNullOrEmpty(resourceName))
				{
					throw new Exception("resource id or name cannot be null");
				}

				var newCalenderResource = new CalendarResource
				{
					ResourceId = resourceId,
					ResourceName = resourceName
				};

				// Description and type are only sent when they are non-empty.
				if (!string.IsNullOrEmpty(resourceDescription))
				{
					newCalenderResource.ResourceDescription = resourceDescription;
				}


				if (!string.IsNullOrEmpty(resourceType))
				{
					newCalenderResource.ResourceType = resourceType;
				}

				this.resourceService.Resources.Calendars.Insert(newCalenderResource, "my_customer").ExecuteWithRetry(this.configuration);
			}
			catch (Exception exception)
			{
				// Any failure, including the validation error above, is logged as a warning and
				// rethrown with its original stack.
				logger.Warn("Could not create resource:{0}", exception.Message);
				throw;
			}
		}

		/// <summary>
		/// Maps a resource to a user entry: its email serves as both export and import name, name
		/// and description fill given and family name, the resource type is carried in Password,
		/// and only calendar and user processing are enabled.
		/// </summary>
		private UserConfiguration BuildUserConfiguration(CalendarResource calendarResource) =>
			new UserConfiguration(this.configuration)
			{
				ObjectType = UserType.Resource,
				ExportObjectType = UserType.Resource,
				ExportName = calendarResource.ResourceEmail,
				ImportName = calendarResource.ResourceEmail,
				GivenName = calendarResource.ResourceName,
				FamilyName = calendarResource.ResourceDescription,
				Password = calendarResource.ResourceType,
				ProcessMail = false,
				ProcessContacts = false,
				ProcessCalendar = true,
				ProcessUser = true,
			};
	}
}
