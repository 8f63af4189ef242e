using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core.DomainItems;
using PoweredBy.Domain.MigrationReadiness;
using PoweredBy.Domain.MigrationReadiness.Validators;
using PoweredBy.Localization;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MasterService.MigrationReadiness
{
    public partial class MigrationReadinessScanExecutor
    {
        /// <summary>
        /// Reads the users and groups of the source and the target domain in parallel, each as a
        /// progress entry whose message follows the counts obtained. False when a platform has no
        /// domain items collector or either read did not succeed; the platform checks then do not run.
        /// </summary>
        internal bool TryGetDomainItems(out DomainItemsResult sourceResult, out DomainItemsResult targetResult, CancellationToken cancellationToken)
        {
            sourceResult = null;
            targetResult = null;

            var sourceProgressId = Guid.Empty;
            var targetProgressId = Guid.Empty;
            var sourceValidator = scanner.BuildSourceDomainItemsObtainValidator(cancellationToken,
                (sender, e) => UpdateTotals(sourceProgressId, scanner.Configuration.ExportDomain, e.UsersObtained, e.GroupsObtained, e.GroupMembersObtained));
            var targetValidator = scanner.BuildDestinationDomainItemsObtainValidator(cancellationToken,
                (sender, e) => UpdateTotals(targetProgressId, scanner.Configuration.ImportDomain, e.UsersObtained, e.GroupsObtained, e.GroupMembersObtained));
            if (sourceValidator == null || targetValidator == null)
            {
                logger.Info("Domain items of configuration {0} cannot be read for both platforms: platform checks skipped", GetConfigurationId());
                return false;
            }

            sourceProgressId = sourceValidator.Id;
            targetProgressId = targetValidator.Id;

            var results = Task.WhenAll(RunValidator(sourceValidator, cancellationToken), RunValidator(targetValidator, cancellationToken)).Result;
            cancellationToken.ThrowIfCancellationRequested();

            sourceResult = (results[0] as ItemsObtainValidateResult)?.Items;
            targetResult = (results[1] as ItemsObtainValidateResult)?.Items;
            return sourceResult != null && targetResult != null
                && results[0].Status == TestStatus.Success && results[1].Status == TestStatus.Success;
        }
    }
}
