/*
 * Lists the activity kinds that can be tracked: migration lifecycle, login and logout, connection
 * tests, item fetches and infrastructure.
 */
using System;

// ReSharper disable InconsistentNaming

namespace PoweredBy.Domain.Flamingo;

public enum ActivityType
{
	/// <summary>
	/// Removing the obsolete members would renumber every later member, since the values are
	/// implicit: MigrationCanceled is 3.
	/// </summary>
	[Obsolete("Removed in API version. No longer tracked.")]
	ConfigurationStep1,
	[Obsolete("Removed in API version. No longer tracked.")]
	ConfigurationStep2,
	[Obsolete("Removed in API version. No longer tracked.")]
	ConfigurationStep3,
	MigrationCanceled,
	MigrationStarted,
	MigrationCompleted,
	MigrationFailed,
	UserLogin,
	UserLogout,
	ConnectionTestSuccess,
	ConnectionTestFailure,
	MigrationItemFailed,
	GetItemsSuccess,
	GetItemsFailure,
	[Obsolete("Removed in API version. No longer tracked.")]
	ImportItemsSuccess,
	[Obsolete("Removed in API version. No longer tracked.")]
	ImportItemsFailure,
	Infrastructure
}
