/*
 * Builds a readiness scanner for a configuration, given both its id and object.
 */
using mireza.Migration.Core;
using System;

namespace PoweredBy.Domain.MigrationReadiness;

public interface IReadinessScannerFactory
{
	IReadinessScanner BuildReadinessScanner( Guid configurationId, Configuration configuration );
}
