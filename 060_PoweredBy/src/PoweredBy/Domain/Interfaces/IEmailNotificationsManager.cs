using System;
using System.Collections.Generic;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Localization;

namespace PoweredBy.Domain.Interfaces;

/// <summary>
/// Manages email notification templates and their replaceable parameters.
/// </summary>
public interface IEmailNotificationsManager
{
	/// <summary>
	/// Passing a null project id calls the overload with no project filter.
	/// </summary>
	List<EmailNotificationModel> Get( Guid? projectId = null );

	EmailNotificationModel Get( int id );

	void Update( EmailNotificationModel model );

	/// <summary>
	/// Gets the notification parameters to be replaced in for provided notification type.
	/// </summary>
	/// <param name="localizationProvider">The localization provider.</param>
	/// <param name="emailNotificationType">Email notification type.</param>
	/// <returns></returns>
	IReadOnlyCollection<EmailNotificationParameter> GetParameters( ILocalizationProvider localizationProvider, global::PoweredBy.Common.Models.EmailNotificationType emailNotificationType );
	/// <summary>
	/// Refreshes one cached notification after it has been changed.
	/// </summary>
	void ReloadInCache( int id );
}
