/*
 * Decides whether a SharePoint test should run for a configuration and direction.
 */
using mireza.Migration.Core;
using System;

namespace PoweredBy.Domain.Interfaces;

public interface IMigrationUtil
{
	bool CheckIsSharePointTestShouldRun( Guid configurationId, Configuration configuration, bool isExport );
}
