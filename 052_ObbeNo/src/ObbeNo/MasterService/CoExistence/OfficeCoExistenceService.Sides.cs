using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using mireza.Migration.PowerShell;
using NLog;
using PoweredBy.Common.Enums;
using PoweredBy.Common.Models.CoExistence;
using PoweredBy.Common.Notification;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.OfficeCoExistence;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.CoExistence;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SettingsType = PoweredBy.Domain.CoExistence.SettingsType;

namespace PoweredBy.MasterService.CoExistence
{
    /// <summary>
    /// The per-side steps of a co-existence run (Start): each tenant gets mail contacts for the
    /// project's users on the other tenant, and the licence is checked for each side's platform.
    /// </summary>
    public partial class OfficeCoExistenceService
    {
        /// <summary>
        /// Source: contacts for the project's users at the import domain are written on the export
        /// side (as the cleanup job's sync does). Destination: contacts at the export domain are
        /// written on the import side.
        /// </summary>
        private void SynchronizeServers(OfficeCoExistenceProcess process, Configuration configuration, SettingsType side)
        {
            var domain = side == SettingsType.Source ? configuration.ImportDomain : configuration.ExportDomain;
            var contacts = _migrationItemRepository.GetByConfigurationId(process.ConfigurationId)
                .Where(item => item.ExportType == UserType.User)
                .Select(item => CreateMailContactFromMigrationItem(item, domain))
                .ToList();
            if (side == SettingsType.Source)
            {
                SynchronizeServers(process, configuration, contacts);
                return;
            }

            int? step = null;
            try
            {
                Log.Debug("SynchronizeServers|Importing {Count} contacts for {ConfigurationId}", contacts.Count, process.ConfigurationId);
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = process.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.ImportMailContacts
                    });
                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (contacts.Count == 0)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, GetTranslation("NoContactsToMigrate"));
                    return;
                }

                HandleContactsSync(contacts, configuration, step.Value, true, process.CancellationTokenSource.Token);
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "SynchronizeServers|Operation cancelled for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "SynchronizeServers|Error for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
        }

        /// <summary>
        /// A License progress row for one side: the project's licence must cover that side's
        /// platform (InvalidPlatform fails with the side's own message); an expired licence is
        /// reported as in the project check, any other state fails the job.
        /// </summary>
        private void VerifyLicense(OfficeCoExistenceProcess process, Configuration configuration, SettingsType side)
        {
            int? step = null;
            try
            {
                step = _officeCoExistenceRepository.AddProgressStep(
                    new OfficeCoExistenceProgressEntry
                    {
                        Message = GetTranslation("ProcessPreparation"),
                        OfficeCoExistenceId = process.Id,
                        Status = OfficeCoExistenceProgressStepStatus.Running,
                        Step = OfficeCoExistenceProgressStep.License
                    });
                process.CancellationTokenSource.Token.ThrowIfCancellationRequested();

                var licenseKey = _configurationRepository.GetProjectLicenseKey(process.ConfigurationId);
                var state = _serverLicenseVerifier.GetLicenseState(licenseKey, configuration.LicenseDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport);
                string text;
                switch (state)
                {
                    case LicenseState.Valid:
                        text = GetTranslation("VerifyLicenseActive");
                        break;
                    case LicenseState.Expired:
                        text = GetTranslation("VerifyLicenseEnded");
                        break;
                    case LicenseState.InvalidPlatform:
                        throw new LicenseException(GetTranslation(side == SettingsType.Source ? "VerifyLicenseExport" : "VerifyLicenseImport"));
                    default:
                        throw new LicenseException(GetTranslation("VerifyLicenseFailed"));
                }

                _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Finished, text);
                Log.Debug("VerifyLicense|Verified the {Side} licence for {ConfigurationId}", side, process.ConfigurationId);
            }
            catch (OperationCanceledException ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Cancelled, GetTranslation("ProcessPreparation"));
                }
                Log.Warn(ex, "VerifyLicense|Operation cancelled for {ConfigurationId}", process.ConfigurationId);
                throw;
            }
            catch (Exception ex)
            {
                if (step.HasValue)
                {
                    _officeCoExistenceRepository.UpdateProgressStep(step.Value, OfficeCoExistenceProgressStepStatus.Failed, GetTranslation("ProcessPreparationFailed", new object[] { ex.Message }));
                }
                Log.Error(ex, "VerifyLicense|{Side} check failed for {ConfigurationId}", side, process.ConfigurationId);
                throw;
            }
        }
    }
}
