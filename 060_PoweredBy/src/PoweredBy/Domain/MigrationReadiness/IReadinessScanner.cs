using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationReadiness.Validators;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PoweredBy.Domain.MigrationReadiness;

/// <summary>
/// Runs readiness checks for a configuration, with results written under ResultsPath.
/// </summary>
public interface IReadinessScanner
{
	string ResultsPath { get; }

	MigrationReadinessWarning Warnings { get; }

	Configuration Configuration { get; }

	IMigrationReadinessRepository ReadinessRepository { get; }

	/// <summary>
	/// Builds common validates for both import and export platforms
	/// </summary>
	IList<IMigrationReadinessValidator> BuildSettingsValidators();

	/// <summary>
	/// Builds source user information aggregation validator
	/// </summary>
	/// <param name="token">Cancellation token</param>
	/// <param name="handler">Items obtain event handler</param>
	/// <returns>Obtain user from source domain validator</returns>
	IMigrationReadinessValidator BuildSourceDomainItemsObtainValidator( CancellationToken token, EventHandler<ItemsObtainedEventArgs> handler );

	/// <summary>
	/// Builds destination user information aggregation validator
	/// </summary>
	/// <param name="token">Cancellation token</param>
	/// <param name="handler">Items obtain event handler</param>
	/// <returns>Obtain user from destination domain validator</returns>
	IMigrationReadinessValidator BuildDestinationDomainItemsObtainValidator( CancellationToken token, EventHandler<ItemsObtainedEventArgs> handler );

	/// <summary>
	/// Builds validator that scans folder for data with destination domain name and reports on them
	/// </summary>
	/// <param name="exportUsers">Export domain users actual collection.</param>
	/// <param name="exportGroups">Export Groups and their emails</param>
	/// <returns>Destination address replacement validator</returns>
	IMigrationReadinessValidator BuildDomainReplacementValidator( HashSet<string> exportUsers, Dictionary<string, HashSet<string>> exportGroups );

	/// <summary>
	/// Builds specific platform validator based on if it's import or export type and platform type
	/// </summary>
	/// <param name="parameters">Specific platform validator parameters</param>
	IList<IMigrationReadinessValidator> BuildPlatformSpecificValidator( PlatformSpecificReadinessParameters parameters );

	string Localize( string key );

	/// <summary>
	/// The title comes from the Localization attribute on each ValidatorType.
	/// </summary>
	string LocalizeSectionTitle( ValidatorType validatorType );
}
