/*
 * Readiness-scan operations keyed by configuration id: start, stop, build the scan state with
 * tests optionally included, and IsOtherRunning. IsReadinessScanSupported tells whether a given
 * source and destination platform pair can be scanned.
 */
namespace PoweredBy.Web.Helpers
{
	using System;
	using MelveVia.Grpc.Common.Models;
	using mireza.Migration.Core;
	using Models;
	using PoweredBy.Web.Models.MigrationReadiness;
	using PoweredBy.Web.Dependencies;

	public interface IMigrationReadinessHelper
	{
		MigrationReadinessScanState BuildScanState(Guid configurationId, bool includeTests = false);

		void StartScan(Guid configurationId);

		void StopScan(Guid configurationId);

        bool IsOtherRunning(Guid configurationId);

		bool IsReadinessScanSupported(MigrationPlatformExport sourcePlatform, MigrationPlatformImport destinationPlatform);
	}
}
