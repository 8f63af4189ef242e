/*
 * Collects the users stored in Amazon storage on one side of a migration and reports them as the
 * domain's item set. ObtainDomainItems builds a storage service for the users object type and
 * reads every stored user's export name. Groups stay empty. Cancellation is checked after the
 * listing and again after the count event. The result message uses source or destination wording
 * depending on the platform type.
 */
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using NLog;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.Amazon
{
	public class AmazonDomainItemsCollector : BaseDomainItemsCollector
	{
		private readonly PlatformType _platformType;
		private static readonly Logger _logger1 = LogManager.GetLogger("mireza.Migration");

		public AmazonDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
			: base  (configuration, token)
		{
			_platformType = platformType;
		}

		protected override DomainItemsResult ObtainDomainItems()
		{
			var result = new DomainItemsResult
			{
				Domain = _configuration.ExportDomain, Groups = new Dictionary<string, HashSet<string>>()
			};
			// The second argument is true only for the source platform, so the same collector can
			// read either side.
			var storage = new AmazonCloudStorageService(_configuration, _platformType == PlatformType.Source, null, StorageObjectType.Users);
			storage.Init(); // the S3 client is made by Init, as the Azure collector does before listing
			var storedUsers = storage.GetAllUsers();
			_token.ThrowIfCancellationRequested();
			// Names compare ignoring case, so export names that differ only in case become one
			// entry, and the reported count drops to match.
			result.Users = new HashSet<string>(storedUsers.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
			FireItemsObtainedEvent(result.Users.Count);
			_token.ThrowIfCancellationRequested();
			return result;
		}

		protected override string FormatResultMessage(DomainItemsResult domainItems)
		{
			return string.Format(_platformType == PlatformType.Source
				? MigrationReadinessTests.SourceData_Success
				: MigrationReadinessTests.Text_GettingDestinationData, domainItems.Domain, domainItems.Users.Count);
		}

		protected override void LogError(Exception ex, string message)
		{
			_logger1.Error(ex, message);
		}
	}
}
