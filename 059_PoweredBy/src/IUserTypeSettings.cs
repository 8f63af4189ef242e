/*
 * Settings contract holding export and import user-type lists plus nullable Migrate and Priority
 * flags.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

internal interface IUserTypeSettings
{
	List<UserType> ExportUserTypes { get; set; }

	List<UserType> ImportUserTypes { get; set; }

	bool? Migrate { get; set; }

	bool? Priority { get; set; }
}
