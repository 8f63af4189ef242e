/*
 * Checks whether a migration configuration may be started and gathers every reason it may not.
 * Validate runs all checks in turn without stopping early: field validation through the source and
 * destination platform controllers' ModelState, or through ConfigurationValidater when no
 * controller is given, then an optional license check, then the selected transfer items, then the
 * current migration process state. Each check appends ConfigurationError entries to a shared list
 * and clears a shared ref flag. The license check matches the configuration's domain and platform
 * pair against the license's platform entries and reports mismatch or expiry as localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using AutoMapper;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.License;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.Utils;
using PoweredBy.Domain.Models;

namespace PoweredBy.Web.Utils
{

	public class ValidateConfiguration
	{
		/// <summary>
		/// Provides localization, the current user, feature flags, the service caller and the
		/// migration gRPC client to every check.
		/// </summary>
		private readonly IConfigControllerDependencies dependencies;
		/// <summary>
		/// Used only to validate the selected transfer items; dependencies.UserManager is never
		/// read in this class.
		/// </summary>
		private readonly PoweredBy.Domain.UsersExport.IUserManager _userManager;

		public ValidateConfiguration(
			IConfigControllerDependencies dependencies,
			PoweredBy.Domain.UsersExport.IUserManager userManager
		)
		{
			this.dependencies = dependencies;
			_userManager = userManager;
		}

		private static readonly Logger _logger = LogManager.GetLogger(nameof(ValidateConfiguration));

		/// <summary>
		/// Returns true only when every check passes. errors and infoMessages are new lists on each
		/// call, so results from an earlier call never carry over. skipLicenseValidation runs
		/// everything except the license check.
		/// </summary>
		public bool Validate(Guid configurationId, Configuration configuration, ApiController controller, LicenseInfo licenseInfo, out List<ConfigurationError> errors,
            out List<ConfigurationError> infoMessages, bool skipLicenseValidation = false)
        {
	        errors = new List<ConfigurationError>();

	        infoMessages = new List<ConfigurationError>();

	        bool isValid = true;

			// With a controller, field errors come from the platform controllers' ModelState;
			// without one, ConfigurationValidater's result seeds isValid, and the later checks can
			// only lower it to false.
			if (controller != null)
	        {
				ValidateModelState(configuration, controller, errors, ref isValid);
	        }
			else
			{
				isValid = ConfigurationValidater.CheckRequiredConfigValues(configuration, false, ref errors);
			}

			if (!skipLicenseValidation)
	        {
		        ConfigurationError licenseError = ValidateLicense(configuration, licenseInfo);

		        // A license problem makes the configuration invalid but is reported through
		        // infoMessages, not errors.
		        if (licenseError != null)
		        {
					isValid = false;
					infoMessages.Add(licenseError);
				}
	        }

			// Both checks run even when isValid is already false, so the caller gets all errors in
			// one pass.
			ValidateTotalTransferItemsCount(configurationId, configuration, errors, ref isValid);
            ValidateMigrationProcessState(configurationId, errors, ref isValid);

            return isValid;
        }

		/// <summary>
		/// Returns null when CheckLicense reports Valid; otherwise returns a License-section error
		/// carrying the localized status message.
		/// </summary>
		public ConfigurationError ValidateLicense(Configuration configuration, LicenseInfo licenseInfo)
		{
			ConfigurationError licenseError = null;

			LicenseValidationResult licenseResult = CheckLicense(configuration.ImportDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport, licenseInfo);
			if (licenseResult.Status != LicenseStatus.Valid)
			{
				licenseError = new ConfigurationError
				{
					Message = licenseResult.Message,
					Section = ConfigurationErrorSection.License
				};
			}

			return licenseError;
		}

		/// <summary>
		/// The checks run in order and the first failure wins: no key gives None; no domain license
		/// or platform list gives NotValidForCurrentPlatform; a case-insensitive domain mismatch
		/// gives InvalidDomain; after that the matching platform entry is looked up and checked for
		/// expiry. Any exception is logged and turned into NotFoundOnServer instead of being
		/// thrown.
		/// </summary>
		public LicenseValidationResult CheckLicense(string destinationDomain, MigrationPlatformExport? exportPlatform, MigrationPlatformImport destPlatform, PoweredBy.Domain.License.LicenseInfo licenseInfo)
		{
			 var result = new LicenseValidationResult();
			
			try
			{
				if (string.IsNullOrEmpty(licenseInfo.Key))
				{
					result.Status = LicenseStatus.None;
					result.Message = Texts.GetNoLicence();
				}
				else if (licenseInfo.DomainLicense == null || licenseInfo.DomainLicense.Platforms == null)
				{
					result.Status = LicenseStatus.NotValidForCurrentPlatform;
					result.Message = Texts.GetLicenceEmpty();
				}
				else if (licenseInfo.DomainLicense != null && !destinationDomain.Equals(licenseInfo.DomainLicense.Domain, StringComparison.OrdinalIgnoreCase))
				{
					result.Status = LicenseStatus.InvalidDomain;
					result.Message = Texts.GetInvalidDomainLicence();
				}
				else
				{
					PlatformData platformData;
					// A null export platform matches on destination alone; otherwise one entry
					// must match both source and destination. A platform absent from its map is
					// looked up as String.Empty.
					if (exportPlatform == null)
					{
						string destination = PlatformDataConstants.ImportPlatformMap.ContainsKey(destPlatform)
							? PlatformDataConstants.ImportPlatformMap[destPlatform]
							: String.Empty;
						platformData = licenseInfo.DomainLicense.Platforms.FirstOrDefault(p => p.Destination == destination);
					}
					else
					{
						string source = PlatformDataConstants.ExportPlatformMap.ContainsKey(exportPlatform.Value)
							? PlatformDataConstants.ExportPlatformMap[exportPlatform.Value]
							: String.Empty;
						string destination = PlatformDataConstants.ImportPlatformMap.ContainsKey(destPlatform)
							? PlatformDataConstants.ImportPlatformMap[destPlatform]
							: String.Empty;
						platformData = licenseInfo.DomainLicense.Platforms.FirstOrDefault(p => p.Source == source && p.Destination == destination);
					}

					if (platformData == null)
					{
						// When the dummy-platform feature is on and the source is DummyPlatform, a
						// missing entry still counts as valid, with an expiry shown one year from
						// now and used and max counts of 0. A null exportPlatform never equals
						// DummyPlatform.
						if (dependencies.CommonDependencies.FeaturesConfiguration.FeatureDummyPlatformEnabled && exportPlatform == MigrationPlatformExport.DummyPlatform)
						{
							result.Status = LicenseStatus.Valid;
							result.Message =
								string.Format(Texts.GetValidLicence(),
									DateTime.UtcNow.AddYears(1).ToString("MM/dd/yyyy"), 0, 0);
						}
						else
						{
							result.Status = LicenseStatus.NotValidForCurrentPlatform;
							result.Message = Texts.GetLicenceEmpty();
						}
					}
					else
					{
						// ExpiryTicks becomes a DateTime compared against UtcNow, and an expiry
						// equal to now is still valid. Example: an entry that expired yesterday
						// gives Expired; one expiring next month gives Valid, with the date
						// formatted MM/dd/yyyy followed by the used and max counts.
						DateTime expiryDate = new DateTime(platformData.ExpiryTicks);
						if (expiryDate < DateTime.UtcNow)
						{
							result.Status = LicenseStatus.Expired;
							result.Message = Texts.GetExpiredLicence();
						}
						else
						{
							result.Status = LicenseStatus.Valid;
							result.Message = String.Format(Texts.GetValidLicence(), expiryDate.ToString("MM/dd/yyyy"), licenseInfo.DomainLicense.UsedCount, licenseInfo.DomainLicense.MaxCount);
						}
					}
				}
			}
			catch (Exception ex)
			{
				result.Status = LicenseStatus.NotFoundOnServer;
				result.Message = Texts.GetErrorCheckingLicence();
				_logger.Error(ex, "Error while checking license ");
			}

			return result;
		}

		/// <summary>
		/// These helpers resolve through dependencies on each access rather than caching the
		/// result.
		/// </summary>
		private ILocalizationProvider Texts => dependencies.CommonDependencies.LocalizationProvider;

		private IServiceCaller ServiceCaller => dependencies.ServiceCaller;

		/// <summary>
		/// The signed-in user's customer id, read here only for the debug log.
		/// </summary>
		private Guid CustomerId => dependencies.CommonDependencies.UserInfoProvider.CurrentUser.CustomerId;

		private IFeaturesConfiguration FeaturesConfiguration => dependencies.CommonDependencies.FeaturesConfiguration;

        /// <summary>
        /// Blocks a new run while the configuration's process is Running, Connecting or Scanning;
        /// any other state passes without adding an error.
        /// </summary>
        private void ValidateMigrationProcessState(Guid id, List<ConfigurationError> errors, ref bool isValid)
        {
            var state = GetMigrationProcessState(id.ToString());
            if (state == MigrationProcessState.Running
                || state == MigrationProcessState.Connecting
                || state == MigrationProcessState.Scanning)
            {
                isValid = false;
                errors.Add(
                    new ConfigurationError
                        {
                            Message = Texts.GetConfigurationStateIsRunning(),
                            Section = ConfigurationErrorSection.Results
                        });
                _logger.Debug("ConfigurationState is {0}. User {1} tried migrate one more time", state, CustomerId);
            }
        }

		/// <summary>
		/// Works in two stages. With nothing to migrate it adds one error and returns, so the
		/// duplicate check is skipped. Otherwise, unless multiple sources are allowed, duplicates
		/// add one error. Example: ["a"] picks the singular text with "a"; ["a", "b"] picks the
		/// plural text with "a, b".
		/// </summary>
		private void ValidateTotalTransferItemsCount(Guid id, Configuration configuration, List<ConfigurationError> errors, ref bool isValid)
		{
			var migrationItemsValidationResult = _userManager.ValidateMigrationItems(id);
			if (!migrationItemsValidationResult.HasItemsToMigrate)
			{
				isValid = false;
				errors.Add(new ConfigurationError
				{
					Message = Texts.GetNoItemsSelectedToMigrate(),
					Section = ConfigurationErrorSection.TransferItems
				});
				return;
			}

			if (!configuration.IsMultipleSourceAllowed && CollectionHelpers.HasElements(migrationItemsValidationResult.DuplicateItems))
			{
				isValid = false;
				string duplicateItems = String.Join(", ", migrationItemsValidationResult.DuplicateItems);
				if (migrationItemsValidationResult.DuplicateItems.Count == 1)
				{
					errors.Add(new ConfigurationError
					{
						Message = String.Format(Texts.GetDuplicatedItemFoundToMigrate(), duplicateItems),
						Section = ConfigurationErrorSection.TransferItems
					});
				}
				else
				{
					errors.Add(new ConfigurationError
					{
						Message = String.Format(Texts.GetDuplicatedItemsFoundToMigrate(), duplicateItems),
						Section = ConfigurationErrorSection.TransferItems
					});
				}
			}
		}

		/// <summary>
		/// Source settings are skipped for DummyPlatform, while destination settings are always
		/// checked. Each side is validated on a controller built from the incoming one for that
		/// platform, and its errors are tagged with the matching section.
		/// </summary>
		private void ValidateModelState(Configuration configuration, ApiController controller, List<ConfigurationError> errors, ref bool isValid)
		{
            if (configuration.MigrationPlatform != MigrationPlatformExport.DummyPlatform)
			{
                SourcePlatform sourcePlatform =  PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(configuration.MigrationPlatform);
                ValidateModelState(ApiControllerExtensions.CreateController(controller, sourcePlatform, dependencies), errors, ConfigurationErrorSection.SourcePlatform, ref isValid);
            }

            DestinationPlatform destinationPlatform = PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(configuration.MigrationPlatformImport);
            ValidateModelState(ApiControllerExtensions.CreateController(controller, destinationPlatform, dependencies), errors, ConfigurationErrorSection.DestinationPlatform, ref isValid);
		}

        /// <summary>
        /// Blocks on the gRPC call's Result inside ServiceCaller.SendMessage, passing no timeout or
        /// call-count limits; the Guid is sent in its string form.
        /// </summary>
        private MigrationProcessState GetMigrationProcessState(string configId)
        {
            return ServiceCaller.SendMessage(() => dependencies.MigrationService.GetMigrationProcessState(configId).Result);
        }

	    /// <summary>
	    /// Adds one error per ModelState key that has errors: the key, then ", Errors: ", then that
	    /// key's messages joined by newlines. Example: key Source.Login with "Required" and "Too
	    /// long" gives "Source.Login, Errors: Required", a newline, then "Too long". A valid
	    /// ModelState adds nothing and leaves isValid as it was.
	    /// </summary>
	    private static void ValidateModelState(ApiController controller, List<ConfigurationError> errors, ConfigurationErrorSection section, ref bool isValid)
	    {
			if (!controller.ModelState.IsValid)
			{
				isValid = false;

				var configurationErrors = controller.ModelState.Where(s => s.Value.Errors.Count > 0)
					.Select(e => new ConfigurationError
					{
						Message = e.Key + ", Errors: " + string.Join("\n", e.Value.Errors.Select(t => t.ErrorMessage).ToArray()),
						Section = section
					}).ToList();

				errors.AddRange(configurationErrors);
			}
		}
	}
}
