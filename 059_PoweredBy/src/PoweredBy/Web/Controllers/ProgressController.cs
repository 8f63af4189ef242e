/*
 * Serves the migration progress API: starting, stopping and restarting migrations and single
 * items, paging per-user migration details, building the statistics dashboard model, checking
 * volume caps and streaming stored Excel reports. Commands go to the migration service through the
 * service caller, and the start, stop, restart and cancel endpoints first ask that service for the
 * current process state and act only in the states they accept. Configuration, project, archive,
 * history and report data come from the data-access repositories. Per-configuration summaries are
 * cached under string keys that include the configuration id, and starting a migration removes
 * those keys. Most endpoints catch failures, log them (often auditing them too) and return
 * localized error responses instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using mireza.Common;
using mireza.Common.Configs;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Extensions;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.Common.Notification;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Domain.Utils;
using PoweredBy.Domain.VolumeSizeValidator;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;
using PoweredBy.Web.Enums;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Statistics;
using PoweredBy.Web.Models.Progress;
using PoweredBy.Web.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using SortDirection = PoweredBy.Common.Models.SortDirection;
using StartMode = PoweredBy.Web.Enums.StartMode;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Domain.CoExistence;

namespace PoweredBy.Web.Controllers
{
	[Authorize]
	public partial class ProgressController : BaseApiController
	{
		/// <summary>
		/// The logger name is built from two nameof values, giving "PoweredBy.ProgressController".
		/// </summary>
		private static readonly Logger Log = LogManager.GetLogger($"{nameof(PoweredBy)}.{nameof(ProgressController)}");

		private readonly IUserManager _userManager;
		private readonly ICacheProvider _cacheProvider;
		private readonly IConfigControllerDependencies _configControllerDependencies;
		private readonly IDataAccessDependencies _dataAccessDependencies;
		private readonly IConfigurationPreprocessor _configurationPreprocessor;
		/// <summary>
		/// Maps a column title from the details grid to the MigrationResultData value used as its
		/// sort key; "Date" sorts by Id and "Status" by Code.
		/// </summary>
		private readonly Dictionary<string, Func<MigrationResultData, object>> _orderMap;
		private readonly IVolumeCapRequester _volumeCapRequester;
		private readonly IVolumeSizeValidator _volumeSizeValidator;
		private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
		private readonly IGrpcClientsFactory _grpcClientsFactory;
		private readonly IFeaturesConfiguration _featuresConfiguration;
		private readonly ITotalStatisticsFactory _totalStatisticsFactory;

		/// <summary>
		/// Every injected dependency is null-checked and throws ArgumentNullException when missing.
		/// The feature configuration and the total statistics factory are taken from the base class
		/// Dependencies instead, so they get no such check here.
		/// </summary>
		public ProgressController(IUserManager userManager, IConfigControllerDependencies configControllerDependencies,
			IDataAccessDependencies dataAccessDependencies, ICacheProvider cacheProvider,
			IConfigurationPreprocessor configurationPreprocessor, IVolumeCapRequester volumeCapRequester,
			IVolumeSizeValidator volumeSizeValidator, IGrpcClientsFactory grpcClientsFactory,
			IOfficeCoExistenceUtils officeCoExistenceUtils)
			: base(configControllerDependencies.CommonDependencies)
		{
			_userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
			_cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
			_configControllerDependencies = configControllerDependencies
			                                ?? throw new ArgumentNullException(nameof(configControllerDependencies));
			_dataAccessDependencies =
				dataAccessDependencies ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
			_configurationPreprocessor = configurationPreprocessor
			                             ?? throw new ArgumentNullException(nameof(configurationPreprocessor));
			_volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
			_volumeSizeValidator = volumeSizeValidator ?? throw new ArgumentNullException(nameof(volumeSizeValidator));
			_officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
			_grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));

			_featuresConfiguration = Dependencies.FeaturesConfiguration;

			_totalStatisticsFactory = Dependencies.TotalStatisticsFactory;

			_orderMap = new Dictionary<string, Func<MigrationResultData, object>>
			{
				{"User email", e => e.UserId},
				{"Date", e => e.Id},
				{"Details", e => e.Details},
				{"Status", e => e.Code},
				{"Detailed type", e => e.DetailedType},
				{"Reason", e => e.Reason}
			};

		}

		/// <summary>
		/// Reads the customer id of the signed-in user through the user info provider; in this file
		/// it only feeds debug log lines.
		/// </summary>
		private Guid CurrentCustomerId() => _userInfoProvider.CurrentUser.CustomerId;

		/// <summary>
		/// Loads the stored configuration, then overwrites its SQL connection string and database
		/// provider with the current connection factory's values and sets ApplicationName to the
		/// configuration id string.
		/// </summary>
		private Configuration GetConfiguration(Guid configurationId)
		{
			var res =  _configControllerDependencies.CommonDependencies.ConfigurationProvider.GetConfiguration(configurationId, false);
			res.SqlConnectionString = Dependencies.ConnectionFactory.ConnectionString;
			res.DatabaseProvider = Dependencies.ConnectionFactory.DatabaseProvider;
			res.ApplicationName = configurationId.ToString();
			return res;
		}

		/// <summary>
		/// Builds the cap banner for a running migration. The model is returned as newly
		/// constructed unless the process is Running and IsVolumeCapApplicable passes. IsOver is
		/// set only for ReachedCap and ExceededCap, and each status picks its own message builder.
		/// </summary>
		private VolumeCapModel GetVolumeCapFromMigrationState(MigrationStateInfoExtended migrationState, Guid configurationId)
		{
			var volumeCap = new VolumeCapModel();
			if (migrationState.MigrationStateInfo.State == MigrationProcessState.Running &&
				IsVolumeCapApplicable(migrationState.VolumeCapState))
			{
				volumeCap.IsOver = migrationState.VolumeCapState.Status == VolumeCapStatus.ReachedCap ||
								   migrationState.VolumeCapState.Status == VolumeCapStatus.ExceededCap;
				volumeCap.Capped = migrationState.VolumeCapState.Capped;

				string resultSize = StringUtil.GetFormattedBytes(migrationState.VolumeCapState.CapSize);
				switch (migrationState.VolumeCapState.Status)
				{
					case VolumeCapStatus.Close:
						// Remaining space is cap minus document size. With CapSize 10 GB and
						// SizeDocuments 8 GB, the formatted 2 GB and the formatted 10 GB cap are
						// passed to the message builder.
						string restOfSpace = StringUtil.GetFormattedBytes(migrationState.VolumeCapState.CapSize - migrationState.VolumeCapState.SizeDocuments);
						volumeCap.Message = VolumeCapMessages.LimitRemainingMessage(restOfSpace, resultSize, migrationState.VolumeCapState.Trial);
						break;
					case VolumeCapStatus.ReachedCap:
						volumeCap.Message = VolumeCapMessages.LimitOverMigrationWillAbortedMessage(resultSize, migrationState.VolumeCapState.Trial);
						break;
					case VolumeCapStatus.ExceededCap:
						volumeCap.Message = VolumeCapMessages.VolumeExceededMessage(resultSize, migrationState.VolumeCapState.Trial);
						break;
					// Any other status sets a message only for trial licenses, and that message is
					// a fixed key-like string set as-is rather than formatted text.
					default:
						if (migrationState.VolumeCapState.Trial)
						{
							volumeCap.Message = "Trial_StartAvailableMagrationNotification";
						}
						break;
				}
			}

			return volumeCap;
		}

		/// <summary>
		/// Returns the detail rows for one user of a configuration. A blank search and the user id
		/// "0" are both answered with the nothing-found error before any repository call, and so is
		/// a result with no details.
		/// </summary>
		[HttpGet]
		[AuthorizeAction(AccessLevel.Statistics)]
		public async Task<ActionResult<MigrationDetailsModel>> GetDetailsForUser(
			[ModelBinder(typeof(MigrationEnumModelBinder))]
			[ConfigBinding(ColumnRole.ConfigurationModel)] MigrationDetailsDataTableParameters parameters)
		{
			if (string.IsNullOrWhiteSpace(parameters.Search))
			{
				return CreateErrorResponse<MigrationDetailsModel>(NothingFoundTitleKey, NothingFoundMessageKey);
			}

			if (parameters.UserId == "0")
			{
				return CreateErrorResponse<MigrationDetailsModel>(NothingFoundTitleKey, NothingFoundMessageKey);
			}

			// Task.Run's overload for a task-returning delegate unwraps the inner task, so result
			// is the MigrationDetailsModel itself, not a nested task.
			var result = await Task.Run(() => GetMigrationDetails(parameters));
			if (result.Details == null || !result.Details.Any())
			{
				return CreateErrorResponse<MigrationDetailsModel>(NothingFoundTitleKey, NothingFoundMessageKey);
			}

			// The filter is an ordinal, case-sensitive Contains on the user, details and reason. An
			// item with no Details or Reason (a successful one) is matched on its other fields.
			if (!string.IsNullOrEmpty(parameters.Search))
			{
				// The filter runs after the repository has applied paging, so it narrows only the
				// returned page. TotalRecords and TotalDisplayRecords keep the repository count: a
				// page of 10 rows with 3 matches returns 3 rows while both totals stay unchanged.
				result.Details = result.Details.Where(x => x.UserId.Contains(parameters.Search) || x.Details?.Contains(parameters.Search) == true || x.Reason?.Contains(parameters.Search) == true).ToList();
			}

			return CreateSuccessResponse(result);
		}

		/// <summary>
		/// Turns the grid parameters into a MigrationItemsDetailsFilter (sort column, page start
		/// and length, item status, parallel type) and queries the statistics repository by
		/// configuration id string and user id. Both total counts take the repository's TotalCount,
		/// and each item is copied field by field into MigrationResultData.
		/// </summary>
		private Task<MigrationDetailsModel> GetMigrationDetails(MigrationDetailsDataTableParameters parameters)
		{
			return Task.Run(() =>
			{
				var filter = new MigrationItemsDetailsFilter
				{
					SortingColumn = parameters.SortingColumn,
					PageStart = parameters.DisplayStart,
					PageLength = parameters.DisplayLength,
					MigrationItemStatus = parameters.MigrationResultType,
					ParallelMigrationType = parameters.ParallelMigrationType
				};
				MigrationDetailsFilteredResult entries = _dataAccessDependencies.StatisticMigrationRepository.GetMigrationDetails(parameters.ConfigurationId.ToString(), parameters.UserId, filter);
				MigrationDetailsModel details = new MigrationDetailsModel
				{
					Echo = parameters.Echo,
					TotalRecords = entries.TotalCount,
					TotalDisplayRecords = entries.TotalCount,
					Details = entries.MigrationItemDetails.Select(e =>
					new MigrationResultData
					{
						Id = e.Id,
						UserId = e.UserId,
						Details = e.Details,
						Code = e.Code,
						DetailedType = e.DetailedType,
						Reason = e.Reason
					}).ToList()
				};

				return details;
			});
		}


		/// <summary>
		/// Runs a fixed chain of checks and returns the first failure as an error: archived
		/// project, scheduling lock, a process still active, license, configuration validation,
		/// volume cap (only when some item has a selected drive option), restart-mode
		/// preconditions, and a co-existence run in progress. Only after all of them pass does
		/// ProcessStartMigration prepare and start the process. Any exception in that chain is
		/// logged, audited and answered with the statistics load error keys.
		/// </summary>
		[HttpPost]
		[AuthorizeAction(AccessLevel.Configuration)]
		[AuditAction("Audit_Starting_Migration_Action")]
		public NotificationActionResult<StatisticsViewModel> StartMigration(
			[ConfigBinding(ColumnRole.ConfigurationModel)] StartMigrationParameters parameters)
		{
			// Assigned through the out parameter of Validate and read only after the try block.
			// That point is reached only after Validate has run, because every earlier exit
			// returns.
			List<ConfigurationError> messages;
			try
			{
				ConfigurationEntry configurationEntry =
					_dataAccessDependencies.ConfigurationRepository.GetById(parameters.ConfigurationId);
				ProjectEntry project =
					_dataAccessDependencies.ProjectRepository.GetById(configurationEntry.ProjectId);

				Configuration configuration = GetConfiguration(parameters.ConfigurationId);

				// An archived project publishes a warning notification carrying the configuration
				// id and project domain, and that notification becomes the error response.
				if (project.IsArchived)
				{
					var existedProjectRemovedBefore = PublishUserWarningNotification(
						NotificationMessage.Create("Project_Removed_Title"),
						NotificationMessage.Create("Project_Removed_Message", parameters.ConfigurationId, project.Domain)
					);

					return CreateErrorResponse<StatisticsViewModel>(existedProjectRemovedBefore);
				}

				// Any scheduling record stored for this configuration blocks a manual start.
				bool isMigrationLocked = _dataAccessDependencies.MigrationSchedulingRepository.Get(parameters.ConfigurationId) != null;
				if (isMigrationLocked)
				{
					return CreateErrorResponse<StatisticsViewModel>(Localizer.Get("ErrorTitle"), Localizer.Get("Scheduler_Configuration_Locked"));
				}

				var configIdStr = parameters.ConfigurationId.ToString();
				var migrationState = GetMigrationState(configIdStr);

				// Running, Stopping, PreparingData and CollectingMetrics block the start. Every
				// other state, including NotStarted, Completed, Stopped and Error, falls through
				// and the checks continue.
				switch (migrationState)
				{
					case MigrationProcessState.Running:
					case MigrationProcessState.Stopping:
					case MigrationProcessState.PreparingData:
					case MigrationProcessState.CollectingMetrics:
						return CreateErrorResponse<StatisticsViewModel>(
							"CannotStartMigration", "Cannot_Start_Migration_Because_It_Not_Completed");
				}

				var validateConfiguration = new ValidateConfiguration(_configControllerDependencies, _userManager);

				// The license is fetched once and reused for license validation, configuration
				// validation and the platform license type lookup below.
				LicenseInfo licenseInfo = _configControllerDependencies
					.CommonDependencies
					.LicenseManager
					.GetLicenseInfo(project.Id, false).Value;
				var licenseValidationResult =
					validateConfiguration.ValidateLicense(configuration, licenseInfo);
				if (licenseValidationResult != null)
				{
					return CreateErrorResponse<StatisticsViewModel>("Cannot_Start_Migration",
						licenseValidationResult.Message);
				}

				// Validate fills errors and messages through out parameters; the last argument is
				// passed as true. On failure the error messages are joined into one HTML string,
				// so errors "A" and "B" become "A<br/>B".
				if (!validateConfiguration.Validate(parameters.ConfigurationId, configuration, this, licenseInfo,
					out var errors, out messages, true))
				{
					string message = string.Join("<br/>",
						errors.Select(serverError => serverError.Message));

					return
						CreateErrorResponse<StatisticsViewModel>(
							"Cannot_Start_Migration", message);
				}

				// The volume cap request is made only when at least one migration item has a
				// selected drive option.
				var hasSelectedDriveOptionUsers = _dataAccessDependencies.MigrationItemRepository
					.AnyItemsHasSelectedDriveOption(parameters.ConfigurationId);

				if (hasSelectedDriveOptionUsers)
				{
					try
					{
						Log.Debug("Has selected drive option users");

						// Both platform maps are indexed directly, so a platform missing from
						// either map throws KeyNotFoundException, which the general catch below
						// turns into the server error response.
						string exportPlatform = PlatformDataConstants.ExportPlatformMap[configuration.MigrationPlatform];
						string importPlatform = PlatformDataConstants.ImportPlatformMap[configuration.MigrationPlatformImport];
						// The license type comes from the first license platform entry matching
						// this export and import pair. A null Platforms list or no match falls
						// back to the type's default value.
						var licenseType = licenseInfo.DomainLicense.Platforms
							?.FirstOrDefault(e => e.Source == exportPlatform && e.Destination == importPlatform)?.LicenseType ?? default;

						var volumeCapRequestParameters = new VolumeCapRequestParameters(configuration.ImportDomain,
							licenseInfo.Key,
							licenseType)
						{
							ExportPlatform = exportPlatform,
							ImportPlatform = importPlatform
						};

						VolumeCapExceededModel volumeCapForUserExport =
							GetVolumeSizeValidationResult(volumeCapRequestParameters);

						// Reaching the cap returns a success response whose view model carries
						// only the cap details, and the migration is not started.
						if (volumeCapForUserExport.IsOver)
						{
							Log.Warn("User export limit reached.");
							return CreateSuccessResponse(new StatisticsViewModel
							{
								VolumeCap = volumeCapForUserExport
							});
						}
					}
					catch (VolumeCapRequestException ex)
					{
						Log.Error(ex, "Can not get cap info for domain '{0}'", project.Domain);
						// A license-issue error type gets a support message; any other cap request
						// error gets a generic administrator message. Both use the "ERROR" title.
						string errorMessage = ex.ErrorType == VolumeCapRequestError.LicenseIssue
							? "We're sorry, the mtk license doesn't support this request, please contact our support team."
							: "An error occurred during migration process. Please contact your system administrator.";
						return CreateErrorResponse<StatisticsViewModel>("ERROR", errorMessage);
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Can not get cap info for domain '{0}'", project.Domain);
						return CreateErrorResponse<StatisticsViewModel>(ServerErrorTitleKey, ServerErrorMessageKey);
					}
				}

				// Restart modes need something to restart. RestartFailedUsers needs at least one
				// failed user. RestartFailedItems needs at least one supported failed item, unless
				// the configuration sets ForceFailedItemsIfAny, which skips the count query
				// entirely.
				switch (parameters.Mode)
				{
					case StartMode.RestartFailedUsers:
						if (_dataAccessDependencies.StatisticMigrationRepository.GetFailedUsersCount(configIdStr) == 0)
						{
							return
								CreateErrorResponse<StatisticsViewModel>(
									"Restart_Failed_Users_Title", "Restart_Failed_Users_Message");
						}
						break;
					case StartMode.RestartFailedItems:
						if(!configuration.ForceFailedItemsIfAny && _dataAccessDependencies.StatisticMigrationRepository.GetTotalSupportedFailedItemsCount(configIdStr) == 0)
						{
							return
								CreateErrorResponse<StatisticsViewModel>(
									"Restart_Failed_Items_Title", "Restart_Failed_Items_Message");
						}
						break;
				}


				//put here CoExistence check when migration starts
				var isCoExistenceAvailable = _officeCoExistenceUtils.CoExistenceAvailable(configuration);
				if (isCoExistenceAvailable)
				{
					//we shouldn't start migration if another migration tasks are in process
					var transactionId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
					// The in-progress check uses the id built from the export and import domains;
					// it runs only when co-existence is available for this configuration.
					if (_officeCoExistenceUtils.IsCoExistenceInProgress(transactionId))
					{
						return CreateErrorResponse<StatisticsViewModel>(
							"CannotStartMigration", "Cannot_Start_Migration_Because_It_Not_Completed_COEXISTENCE");
					}

				}
				ProcessStartMigration(parameters);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Starting_Migration_Exception", ex);
				return CreateErrorResponse<StatisticsViewModel>(NothingFoundTitleKey, StatisticsLoadErrorKey);
			}

			// From here the response is built without asking the service again. CheckUsersOnly and
			// StartMigration insert a localized start notice at the front of messages, and the
			// model is shown as PreparingData with Cancel enabled and Start disabled.
			var viewModel = new StatisticsViewModel();
			switch (parameters.Mode)
			{
				case StartMode.CheckUsersOnly:
				{
					messages.Insert(0, new ConfigurationError
					{
						Message = GetServerLocalizationProvider().Get("Verification_of_users_Notification"),
						Section = ConfigurationErrorSection.Start
					});
					break;
				}
				case StartMode.StartMigration:
				{
					messages.Insert(0, new ConfigurationError
					{
						Message =
							GetServerLocalizationProvider().Get("Migration_will_be_started_Notification"),
						Section = ConfigurationErrorSection.Start
					});
					break;
				}
			}

			viewModel.TotalMigrationData = new TotalMigrationDataModel
			{
				MigrationProcessState = MigrationProcessState.PreparingData,
				CancelEnable = true,
				StartEnable = false,
				TotalStatistics = new TotalStatisticsData
				{
					Summary = new SummaryStatistic()
				},
				ProcessState = $"{MigrationProcessState.InProgress}"
			};
			// ProcessStartMigration has just removed the configuration summary from the cache, so
			// this summary is rebuilt from the repositories.
			FillSummaryStatistic(parameters.ConfigurationId, viewModel.TotalMigrationData.TotalStatistics.Summary);
			return CreateSuccessResponse(viewModel);
		}

		/// <summary>
		/// Returns the configuration entry's Name field, which the restart, stop and report code
		/// below uses as the domain text.
		/// </summary>
		private string GetUserExportDomainById(Guid configurationId)
		{
			var configurationEntry = _dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
			return configurationEntry.Name;
		}

		/// <summary>
		/// Asks a running migration to migrate one item again. The item id is decoded with
		/// EncodeUtil.DeNormalizeInternalData before it is sent or shown. When the process is not
		/// Running nothing is sent, and the call is logged and still answered as a success without
		/// a notification.
		/// </summary>
		[HttpPost]
		[AuthorizeAction(AccessLevel.Configuration)]
		[AuditAction("Audit_Restart_MigrateItem_Action")]
		public NotificationActionResult RestartMigrateItem([FromBody]
			[ConfigBinding(ColumnRole.ConfigurationModel)] RestartMigrationItemParameters parameters)
		{
			try
			{
				parameters.Id = EncodeUtil.DeNormalizeInternalData(parameters.Id);

				var configIdStr = parameters.ConfigurationId.ToString();
				var migrationState = GetMigrationState(configIdStr);
				if (migrationState == MigrationProcessState.Running)
				{
					_serviceCaller.SendCommand(() => _migrationService.RestartMigrateItem(new ItemToMigrate
					{
						MigrationProcessId = configIdStr,
						Id = parameters.Id,
						EnableTrace = parameters.EnableTrace
					}));
					var domain = GetUserExportDomainById(parameters.ConfigurationId);
					return new NotificationActionResult(
						PublishCustomerInfoNotification(
							NotificationMessage.Create("Singe_User_Migration_Restart_Title"),
							NotificationMessage.Create("Singe_User_Migration_Restart_Message", parameters.Id, domain)),
						Dependencies.LocalizationProvider)
					{
						Status = new Status { Success = true }
					};
				}

				Log.Info("Can't restart user {0} for configuration id {1}.", parameters.Id, parameters.ConfigurationId);
			}
			catch (ServiceCommunicationException ex)
			{
				// A service communication failure gets the service-not-available message, and any
				// other exception gets the generic restart message; both are logged and audited
				// under Restart_User_Error.
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Restart_User_Error", ex);
				return CreateErrorResponse(
					"Restart_User_Error", GetServerLocalizationProvider().Get("Service_Not_Available_Message"));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Restart_User_Error", ex);
				return CreateErrorResponse(
					"Restart_User_Error", GetServerLocalizationProvider().Get("Restart_User_Error_Message"));
			}

			return new NotificationActionResult
			{
				Status = new Status {Success = true}
			};
		}

		/// <summary>
		/// Restarts the failed items of a running configuration with a single bulk command. Only
		/// the Failed entries of parameters.States are kept, so a request without Failed does
		/// nothing and still returns success.
		/// </summary>
		[HttpPost]
		[AuthorizeAction(AccessLevel.Configuration)]
		[AuditAction("Audit_Restart_Migration_Item_Error")]
		public NotificationActionResult BulkRestartMigrationItemsByState(
			[FromBody][ConfigBinding(ColumnRole.ConfigurationModel)] BulkRestartMigrationItemsParameters parameters)
		{
			try
			{
				var migrationErrorStates = parameters?.States
					?.Where(x => x == MigrationState.Failed)
					?.ToList();
				if (migrationErrorStates != null && migrationErrorStates.Any())
				{
					// Reads the failed items from the statistics repository, passing
					// Int32.MaxValue, 1, an empty search text, ascending order and the Failed
					// state list; only the UserId of each returned item is sent.
					var itemsToRestart = _dataAccessDependencies.StatisticMigrationRepository
						.GetMigrationItemsStatistics(parameters.ConfigurationId.ToString(), Int32.MaxValue, 1, string.Empty,
							SortDirection.Asc, null,
							migrationErrorStates).Items;
					if (itemsToRestart != null && itemsToRestart.Any())
					{
						// The process state is queried only when there are items to restart. If it
						// is not Running the request is logged and answered as a success.
						var migrationState = GetMigrationState(parameters.ConfigurationId.ToString());
						if (migrationState == MigrationProcessState.Running)
						{
							var address = new BulkRestartMigrationItems
							{
								MigrationProcessId = parameters.ConfigurationId.ToString(),
								EnableTrace = parameters.EnableTrace,
								UserIds = itemsToRestart.Select(e => e.UserId).ToList()
							};
							_serviceCaller.SendCommand(() => _migrationService.BulkRestartMigrationItems(address));
							var domain = GetUserExportDomainById(parameters.ConfigurationId);
							return new NotificationActionResult(
								PublishCustomerInfoNotification(
									NotificationMessage.Create("Multiple_Users_Migration_Restart_Title"),
									NotificationMessage.Create("Multiple_Users_Migration_Restart_Message", domain)),
								Dependencies.LocalizationProvider)
							{
								Status = new Status { Success = true }
							};
						}

						Log.Info("Can't restart users for configuration id {0}.", parameters.ConfigurationId);
					}
				}
			}
			catch (ServiceCommunicationException ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Restart_User_Error", ex);
				return CreateErrorResponse(
					"Restart_User_Error", GetServerLocalizationProvider().Get("Service_Not_Available_Message"));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Restart_User_Error", ex);
				return CreateErrorResponse(
					"Restart_User_Error", GetServerLocalizationProvider().Get("Restart_User_Error_Message"));
			}

			return new NotificationActionResult
			{
				Status = new Status { Success = true }
			};
		}

		/// <summary>
		/// Follows the same steps as RestartMigrateItem but sends StopMigrationItem with the
		/// decoded item id and no trace flag; errors are audited under Stop_User_Error.
		/// </summary>
		[HttpPost]
		[AuthorizeAction(AccessLevel.Configuration)]
		[AuditAction("Audit_Cancel_Migrate_Item_Action")]
		public NotificationActionResult CancelMigrateItem([FromBody]
			[ConfigBinding(ColumnRole.ConfigurationModel)] MigrationItemParameters parameters)
		{
			try
			{
				parameters.Id = EncodeUtil.DeNormalizeInternalData(parameters.Id);

				var configIdStr = parameters.ConfigurationId.ToString();
				var migrationState = GetMigrationState(configIdStr);
				if (migrationState == MigrationProcessState.Running)
				{
					_serviceCaller.SendCommand(() => _migrationService.StopMigrationItem(new ItemToMigrate
					{
						MigrationProcessId = configIdStr,
						Id = parameters.Id
					}));
					var domain = GetUserExportDomainById(parameters.ConfigurationId);
					return new NotificationActionResult(
						PublishCustomerInfoNotification(
							NotificationMessage.Create("Singe_User_Migration_Stop_Title"),
							NotificationMessage.Create("Singe_User_Migration_Stop_Message", parameters.Id, domain)),
						Dependencies.LocalizationProvider)
					{
						Status = new Status { Success = true }
					};
				}

				Log.Info("Can't cancel user {0} for configuration id {1}.", parameters.Id, parameters.ConfigurationId);
			}
			catch (ServiceCommunicationException ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Stop_User_Error", ex);
				return CreateErrorResponse(
					"Stop_User_Error", GetServerLocalizationProvider().Get("Service_Not_Available_Message"));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Stop_User_Error", ex);
				return CreateErrorResponse(
					"Stop_User_Error", GetServerLocalizationProvider().Get("Stop_User_Error_Message"));
			}

			return new NotificationActionResult
			{
				Status = new Status { Success = true }
			};
		}

		/// <summary>
		/// Sends Stop only while the process is Running, PreparingData or Stopping. In any other
		/// state it logs the state and publishes a "trying to stop" notification instead. Both
		/// paths return a success result carrying the notification.
		/// </summary>
		[HttpGet]
		[AuthorizeAction(AccessLevel.Configuration)]
		[AuditAction("Audit_Stop_Migration_Action")]
		public NotificationActionResult StopMigration(
			[ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId)
		{
			try
			{
				// The base request is built before the state check, and its ApplicationName is
				// what Stop receives.
				var baseServiceRequest = MigrationRequestHelper.BuildBaseServiceRequest(_configControllerDependencies.CommonDependencies.UserContext, configurationId);
				
				var migrationState = GetMigrationState(configurationId.ToString());
				var domain = GetUserExportDomainById(configurationId);

				NotificationMessage singleUserMigrationStop;
				NotificationMessage multipleUserMigrationStop;

				if (migrationState == MigrationProcessState.Running ||
				    migrationState == MigrationProcessState.PreparingData ||
				    migrationState == MigrationProcessState.Stopping)
				{
					Log.Debug("Stop migration with configuration id {0}.", configurationId);

					_serviceCaller.SendCommand(() => _migrationService.Stop(baseServiceRequest.ApplicationName));

					singleUserMigrationStop = NotificationMessage.Create("Stop_Migration_Request_Stop_Title");
					multipleUserMigrationStop = NotificationMessage.Create("Stop_Migration_Request_Stop_Message", domain);
				}
				else
				{
					singleUserMigrationStop = NotificationMessage.Create("Stop_Migration_Trying_Stop_Title");
					multipleUserMigrationStop = NotificationMessage.Create("Stop_Migration_Trying_Stop_Message", domain);
					
					Log.Debug("Migration state '{0}'; user '{1}'; configuration id '{2}'.", migrationState, CurrentCustomerId(), configurationId);
				}

				var stopMigration = PublishCustomerInfoNotification(singleUserMigrationStop, multipleUserMigrationStop);
				var result = new NotificationActionResult(stopMigration, this.Dependencies.LocalizationProvider)
				{
					Status = new Status(true, null)
				};

				return result;
			}
			catch (ServiceCommunicationException ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Stop_Migration_Error", ex);
				return CreateErrorResponse(
					"Stop_Migration_Error", GetServerLocalizationProvider().Get("Service_Not_Available_Message"));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Dependencies.AuditManager.AuditError("Stop_Migration_Error", ex);
				return CreateErrorResponse("Stop_Migration_Error",
					GetServerLocalizationProvider().Get("Trying_Stop_Migration_Error_Message"));
			}

		}

		/// <summary>
		/// Builds the end-of-run summary from an already filled TotalMigrationDataModel, so its
		/// TotalStatistics and Summary must be set first. Any exception is logged and the partly
		/// filled summary is returned, so later fields such as Title can stay empty.
		/// </summary>
		public MigrationCompleteSummary MigrationCompleteSummary(TotalMigrationDataModel totalMigrationData,
			Guid configurationId, ArchiveEntry archiveEntry)
		{
			MigrationCompleteSummary migrationCompleteSummary = new MigrationCompleteSummary();
			ILocalizationProvider localizationProvider = _configControllerDependencies.CommonDependencies
				.LocalizationProvider;
			try
			{
				migrationCompleteSummary.SourcePlatform = totalMigrationData.TotalStatistics.Summary.SourcePlatform;
				migrationCompleteSummary.DestinationPlatform =
					totalMigrationData.TotalStatistics.Summary.DestinationPlatform;
				migrationCompleteSummary.SourcePlatformImage = totalMigrationData.TotalStatistics.Summary
					.SourcePlatformImage;
				migrationCompleteSummary.DestinationPlatformImage = totalMigrationData.TotalStatistics.Summary
					.DestinationPlatformImage;
				// The grayscale path comes from a text replace: "/Images/Platforms/x.png" becomes
				// "/Images/Platforms/x-grayscale.png".
				migrationCompleteSummary.SourcePlatformImageGrayscale =
					totalMigrationData.TotalStatistics.Summary.SourcePlatformImage.Replace(".png", "-grayscale.png");
				migrationCompleteSummary.DestinationPlatformImageGrayscale =
					totalMigrationData.TotalStatistics.Summary.DestinationPlatformImage.Replace(".png",
						"-grayscale.png");

				migrationCompleteSummary.UsersFailedCount = totalMigrationData.TotalStatistics.Summary.FailedUsers;
				migrationCompleteSummary.UsersSuccessCount = totalMigrationData.TotalStatistics.Summary.CompletedUsers;

				// Trailing '%' characters are trimmed and the rest is parsed with the current
				// culture, so "87.5%" gives 87.5. A value that does not parse throws and ends the
				// method through the catch.
				migrationCompleteSummary.SuccessPercentage = float.Parse(totalMigrationData.TotalStatistics.ImportSuccessPercentage.TrimEnd('%'));

				migrationCompleteSummary.StatisticsInformation = string.Format(
					localizationProvider.Get("Statistics_Of_Migration_For_Period"),
					totalMigrationData.TotalStatistics.Summary.StartMigrationTime,
					totalMigrationData.TotalStatistics.Summary.RunningTime);

				// The throughput part of the speed line appears only when the average throughput
				// rate is above zero.
				if (totalMigrationData.TotalStatistics.Summary.AverageThroughputRate > 0)
				{
					migrationCompleteSummary.SpeedSummary = string.Format(localizationProvider.Get("Speed_Summary_Of_Migration_Throughput_Enabled"),
						totalMigrationData.TotalStatistics.Summary.AverageImport,
						totalMigrationData.TotalStatistics.Summary.AverageThroughput);
				}
				else
				{
					migrationCompleteSummary.SpeedSummary = string.Format(localizationProvider.Get("Speed_Summary_Of_Migration_Throughput_Disabled"),
						totalMigrationData.TotalStatistics.Summary.AverageImport);
				}

				// When SizeImported is above zero the summary line includes the formatted exported
				// size; otherwise the variant without any size is used.
				if (totalMigrationData.TotalStatistics.SizeImported > 0)
				{
					migrationCompleteSummary.StatisticsSummary = string.Format(
						localizationProvider.Get("Statistics_Summary_Of_Migration"),
						totalMigrationData.TotalStatistics.TotalImportSuccess,
						totalMigrationData.TotalStatistics.SizeExportedFormatted,
						totalMigrationData.TotalStatistics.ImportSuccessPercentage);
				}
				else
				{
					migrationCompleteSummary.StatisticsSummary = string.Format(
						localizationProvider.Get("Statistics_Summary_Of_Migration_Without_Size"),
						totalMigrationData.TotalStatistics.TotalImportSuccess,
						totalMigrationData.TotalStatistics.ImportSuccessPercentage);
				}


				migrationCompleteSummary.UsersSuccess = string.Format(
					localizationProvider.Get("Migration_Users_Success_Info"),
					totalMigrationData.TotalStatistics.Summary.CompletedUsers,
					totalMigrationData.TotalStatistics.Summary.TotalItems,
					totalMigrationData.TotalStatistics.Summary.FailedUsers);

				// The download link and cap details need an archive with a positive Id.
				if (archiveEntry != null && archiveEntry.Id > 0)
				{
					migrationCompleteSummary.DownloadResults = string.Format(localizationProvider.Get("ProcessState_Archive_Message"),
							configurationId, archiveEntry.Id);

					if (!string.IsNullOrEmpty(archiveEntry.SerializedArchiveSummaryData))
					{
						var archiveSummaryData =
							Newtonsoft.Json.JsonConvert.DeserializeObject<ArchiveSummaryData>(archiveEntry
								.SerializedArchiveSummaryData);
						
						// The cap banner and cap title appear only when the archived run stopped
						// because of the volume cap. IsOver holds when the archived document size
						// is at least the cap size.
						if (archiveSummaryData.VolumeCap != null &&
							archiveSummaryData.State == MigrationProcessState.Stopped &&
							archiveSummaryData.StopReason == StopReason.VolumeCap)
						{
							var volumeCapResult = VolumeCapMessages.VolumeCapExceededMessage(
								StringUtil.GetFormattedBytes(archiveSummaryData.VolumeCap.CapSize),
								StringUtil.GetFormattedBytes(archiveSummaryData.VolumeCap.SizeDocuments));

							migrationCompleteSummary.VolumeCap = new VolumeCapExceededModel
							{
								IsOver = archiveSummaryData.VolumeCap.SizeDocuments >= archiveSummaryData.VolumeCap.CapSize,
								SubTitle = volumeCapResult.Item1,
								Message = volumeCapResult.Item2
							};

							migrationCompleteSummary.Title = string.Format(localizationProvider.Get("ProcessState_Stopped_VolumeCap"),
								totalMigrationData.TotalStatistics.Summary.ProjectDomain);
						}
					}
				}

				// Without a cap title, the default title combines the project domain and the
				// ProcessState text.
				if (String.IsNullOrEmpty(migrationCompleteSummary.Title))
				{
					migrationCompleteSummary.Title = string.Format(
						localizationProvider.Get("Migration_For_Domain_With_State_Message_Title"),
						totalMigrationData.TotalStatistics.Summary.ProjectDomain,
						totalMigrationData.ProcessState);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return migrationCompleteSummary;
		}

		/// <summary>
		/// Drops the statistics and summary entries for this configuration and archive id, plus the
		/// configuration-wide summary, so the next request rebuilds them.
		/// </summary>
		private void RemoveFromCache(ProgressParameters parameters)
		{
			_cacheProvider.Remove(BuildMigrationDataCacheKey(parameters));
			_cacheProvider.Remove(SummaryKey(parameters));
			_cacheProvider.Remove(SummaryConfigurationKey(parameters.ConfigurationId));
		}

		/// <summary>
		/// Prepares the stored process data first, with one flag for each special mode (check users
		/// only, restart failed users, restart failed items). It then sends Start for the
		/// configuration id and only after that clears the cached summaries. In StartMigration mode
		/// all three flags are false.
		/// </summary>
		private void ProcessStartMigration(StartMigrationParameters parameters)
		{
			_configurationPreprocessor.PrepareMigrationProcessWebVersion(_configControllerDependencies.CommonDependencies.UserContext,
				parameters.ConfigurationId,
				parameters.Mode == StartMode.CheckUsersOnly,
				parameters.Mode == StartMode.RestartFailedUsers,
				parameters.Mode == StartMode.RestartFailedItems);

			_serviceCaller.SendMessageAsync(() => _migrationService.Start(new StartMigrationRequest
			{
				MigrationId = parameters.ConfigurationId.ToString()
			}));
			RemoveFromCache(parameters);
			Log.Debug("StartMigration: User {0}; Config {1}.", (object)CurrentCustomerId(), (object)parameters.ConfigurationId);
		}

		/// <summary>
		/// Asks the migration service for a configuration's process state. The call returns the
		/// state value itself, and the start, stop, restart and summary paths in this file all rely
		/// on it.
		/// </summary>
		private MigrationProcessState GetMigrationState(string configurationId)
		{
			var migrationProcessState = _serviceCaller.SendMessageAsync(
				() => _migrationService.GetMigrationProcessState(configurationId));

			return migrationProcessState;
		}

		/// <summary>
		/// Runs the builder below and copies the grid's Echo value onto the result.
		/// </summary>
		private StatisticsViewModel GetStatisticsViewModelFromMigrationDataTableParameters(
			MigrationDataTableParameters parameters)
		{
			var viewModel = GetStatisticsViewModelFromMigrationDataTableParametersImpl(parameters);
			viewModel.Echo = parameters.Echo;
			return viewModel;
		}

		/// <summary>
		/// ArchiveId -1 selects the live run and any other value selects an archived one. Only live
		/// views get summary fields filled. An archive is looked up only for Completed, Stopped or
		/// Error. Archived views always end with Start and Cancel disabled, overriding the
		/// state-based flags.
		/// </summary>
		private StatisticsViewModel GetStatisticsViewModelFromMigrationDataTableParametersImpl(
			MigrationDataTableParameters parameters)
		{
			StatisticsViewModel viewModel = parameters.ArchiveId == -1
							? GetStatisticsViewModel(parameters)
							: GetArchiveStatisticsViewModel(parameters);

			if (viewModel.TotalMigrationData.TotalStatistics.Summary == null)
			{
				viewModel.TotalMigrationData.TotalStatistics.Summary = new SummaryStatistic();
			}
			
			if (parameters.ArchiveId == -1)
			{
				FillSummaryStatistic(parameters.ConfigurationId, viewModel.TotalMigrationData.TotalStatistics.Summary);
			}

			FillMigrationDataModelStartCancelStates(viewModel);
			if (parameters.ArchiveId != -1) 
			{
				viewModel.TotalMigrationData.StartEnable = false;
				viewModel.TotalMigrationData.CancelEnable = false;
			}

			if (viewModel.TotalMigrationData != null)
			{
				ArchiveEntry archive = null;
				if (viewModel.TotalMigrationData.TotalStatistics != null &&
					viewModel.TotalMigrationData.TotalStatistics.Summary != null)
				{
					// A live run uses the latest archive, an archived view the requested one; a
					// found archive's Id is copied onto the model.
					if (viewModel.TotalMigrationData.MigrationProcessState == MigrationProcessState.Completed ||
						viewModel.TotalMigrationData.MigrationProcessState == MigrationProcessState.Stopped ||
						viewModel.TotalMigrationData.MigrationProcessState == MigrationProcessState.Error)
					{
						if (parameters.ArchiveId == -1)
						{
							archive = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetLatestArchive(
								parameters.ConfigurationId);
						}
						else
						{
							archive = _dataAccessDependencies.ArchiveStatisticMigrationRepository.GetArchive(
								parameters.ConfigurationId, parameters.ArchiveId);
						}

						if (archive != null)
						{
							viewModel.TotalMigrationData.ArchiveId = archive.Id;
						}
					}
				}

				viewModel.TotalMigrationData.MigrationCompleteSummary = MigrationCompleteSummary(viewModel.TotalMigrationData,
						parameters.ConfigurationId, archive);
				// Cleanup availability is computed only for a live run that is not running,
				// collecting metrics, preparing data or stopping.
				if (!IsStateForBeforeStartOrInProgress(viewModel.TotalMigrationData.MigrationProcessState) && parameters.ArchiveId == -1)
				{
					viewModel.TotalMigrationData.MigrationCompleteSummary.CleanupContactsAvailable = IsCleanupContactsAvailable(parameters.ConfigurationId);
				}
			}

			return viewModel;
		}

		/// <summary>
		/// Null-safe entry for a whole view model; the work is done by the overload below.
		/// </summary>
		private static void FillMigrationDataModelStartCancelStates(StatisticsViewModel viewModel)
		{
			if (viewModel != null && viewModel.TotalMigrationData != null)
			{
				FillMigrationDataModelStartCancelStates(viewModel.TotalMigrationData);
			}
		}

		/// <summary>
		/// NotStarted and the finished states allow Start only; the active states allow Cancel
		/// only. States not listed, such as CollectingMetrics, leave both flags unchanged.
		/// </summary>
		private static void FillMigrationDataModelStartCancelStates(TotalMigrationDataModel data)
		{
			if (data != null)
			{
				switch (data.MigrationProcessState)
				{
					case MigrationProcessState.NotStarted:
						data.StartEnable = true;
						data.CancelEnable = false;
						break;
					case MigrationProcessState.Error:
					case MigrationProcessState.Completed:
					case MigrationProcessState.Stopped:
						data.StartEnable = true;
						data.CancelEnable = false;
						break;
					case MigrationProcessState.Stopping:
					case MigrationProcessState.Running:
					case MigrationProcessState.PreparingData:
						data.StartEnable = false;
						data.CancelEnable = true;
						break;
				}
			}
		}

		/// <summary>
		/// One key per configuration, for example
		/// "ProgressController_Summary_Configuration_For_&lt;id&gt;", independent of any archive
		/// id.
		/// </summary>
		private string SummaryConfigurationKey(Guid configurationId)
		{
			return $"{nameof(ProgressController)}_Summary_Configuration_For_{configurationId}";
		}

		/// <summary>
		/// Returns names, domain, platform labels and images, and the item count for a
		/// configuration. The cache is read and written only when the state is not NotStarted, so a
		/// configuration that has never run is rebuilt from the repositories on every call. Cached
		/// entries expire two hours after they are added, using local time.
		/// </summary>
		private SummaryTotalInfo GetSummaryForConfiguration(Guid configurationId)
		{
			var summaryKey = SummaryConfigurationKey(configurationId);
			var migrationState = GetMigrationState(configurationId.ToString());

			SummaryTotalInfo summary = null;

			if (migrationState != MigrationProcessState.NotStarted)
			{
				summary = _cacheProvider.Get<SummaryTotalInfo>(summaryKey);
			}

			if (summary == null)
			{
				// fill statistics of configuration
				summary = new SummaryTotalInfo();

				var configurationEntry = _dataAccessDependencies.ConfigurationRepository.GetById(configurationId);
				var project = _dataAccessDependencies.ProjectRepository.GetById(configurationEntry.ProjectId);

				summary.ProjectConfigurationName = configurationEntry.Name;
				summary.ProjectDomain = project.Domain;

				var migrationInternalEntry =
					_dataAccessDependencies.MigrationProcessInternalRepository.Get(configurationId.ToString());
				Configuration configuration;
				// When internal migration data exists, the configuration saved with that data is
				// used after ConfigurationPreprocessor.TransformOut; otherwise the saved
				// configuration entry is deserialized.
				if (migrationInternalEntry != null)
				{
					configuration = ConfigurationUtils.DeserializeConfiguration(
						ConfigurationPreprocessor.TransformOut(migrationInternalEntry.MigrationData,
							configurationId.ToString()).SerializedConfigurationData,
						configurationId, true);
				}
				else
				{
					configuration =
						ConfigurationUtils.DeserializeConfiguration(configurationEntry.Configuration,
							configurationId, true);
				}

				MigrationPlatformInfo sourcePlatformInfo =
					PlatformsConverter.GetSourceMigrationPlatformInfo(configuration.MigrationPlatform);
				MigrationPlatformInfo destinationPlatformInfo =
					PlatformsConverter.GetDestinationMigrationPlatformInfo(configuration.MigrationPlatformImport);

				summary.SourcePlatform = sourcePlatformInfo.Name;
				// Image paths are a fixed folder plus the image name, so an image name "abc" gives
				// "/Images/Platforms/abc.png".
				summary.SourcePlatformImage = $"/Images/Platforms/{sourcePlatformInfo.PlatformImage}.png";

				summary.DestinationPlatform = destinationPlatformInfo.Name;
				summary.DestinationPlatformImage = $"/Images/Platforms/{destinationPlatformInfo.PlatformImage}.png";
				summary.TotalItems = configuration.UserConfigurations.Count;

				if (migrationState != MigrationProcessState.NotStarted)
				{
					_cacheProvider.Add(summaryKey, summary, DateTime.Now.AddHours(2));
				}
			}

			return summary;
		}

		/// <summary>
		/// StartMigrationTime is set only when StartTime is not DateTime.MinValue, as two-digit
		/// day.month.year and 24-hour hours:minutes:seconds. The remaining fields are copied from
		/// the configuration summary, which may come from the cache.
		/// </summary>
		private void FillSummaryStatistic(Guid configurationId, SummaryStatistic summary)
		{
			if (summary.StartTime != DateTime.MinValue)
			{
				summary.StartMigrationTime = summary.StartTime.ToString("dd.MM.yyyy HH:mm:ss");
			}
			
			SummaryTotalInfo summaryInfo = GetSummaryForConfiguration(configurationId);
			
			summary.ProjectConfigurationName = summaryInfo.ProjectConfigurationName;
			summary.ProjectDomain = summaryInfo.ProjectDomain;
			summary.SourcePlatformImage = summaryInfo.SourcePlatformImage;
			summary.SourcePlatform = summaryInfo.SourcePlatform;
			summary.DestinationPlatformImage = summaryInfo.DestinationPlatformImage;
			summary.DestinationPlatform = summaryInfo.DestinationPlatform;
			summary.TotalItems = summaryInfo.TotalItems;
		}

		/// <summary>
		/// Assembles the live statistics model from the process state, history chart data, mapped
		/// totals, percentages and a summary built from the latest history entry. The reader's
		/// result is mapped to TotalStatisticEntry and then to TotalStatisticsData, and the entry
		/// form feeds the percentage calculation. Report info is looked up only while Running.
		/// </summary>
		public TotalMigrationDataModel GetTotalMigrationDataModel(Guid configurationId,
			MigrationStateInfo migrationStateInfo)
		{
			this.Dependencies.ConnectionFactory.BuildConnectionStringForDatabase(configurationId.ToString());

			var totalStatistics = _totalStatisticsFactory.GetReader(configurationId).Get(null);
			var total = _dependencies.Mapper.Map<TotalStatisticEntry>(totalStatistics);

			var elementModel = new TotalMigrationDataModel
			{
				ProcessState = MigrationSummaryUtil.MapMigrationProcessState(migrationStateInfo.State,
					StopReason.None),
				MigrationProcessState = migrationStateInfo.State,
				ProcessHistory = GetMigrationProcessHistoryModel(configurationId),
				TotalStatistics = _dependencies.Mapper.Map<TotalStatisticsData>(total)
			};

			if (migrationStateInfo.State == MigrationProcessState.Running)
			{
				elementModel.ReportInfo = GetGenerateReportCompletedInfo(configurationId);
			}

			// When mapping produced no TotalStatistics, percentages are skipped and an empty
			// TotalStatisticsData takes its place below.
			CalculatePercentages(elementModel.TotalStatistics, total);

			var latestHistoryEntry =
				_dataAccessDependencies.MigrationProcessRepository.GetLatestHistoryEntry(
					configurationId.ToString());
			if (elementModel.TotalStatistics == null)
			{
				elementModel.TotalStatistics = new TotalStatisticsData();
			}
			var summaryStatistic = elementModel.TotalStatistics;
			// This summary replaces any mapped one. Without a history entry the rates read "NA",
			// so AverageExport becomes "NA GB/hr". With one, 1234.5 is formatted as "1,234.50
			// GB/hr" in a culture with comma grouping and a point decimal. CurrentUsers is "NA"
			// outside active states. A missing CompletedTime becomes DateTime's default before
			// conversion to local time.
			summaryStatistic.Summary = new SummaryStatistic
			{
				StartTime = migrationStateInfo.StartTime.ToLocalTime(),
				EndTime = migrationStateInfo.CompletedTime.GetValueOrDefault().ToLocalTime(),
				CurrentUsers = latestHistoryEntry != null && IsStateForBeforeStartOrInProgress(migrationStateInfo.State) ? latestHistoryEntry.CurrentUsers.ToString() : "NA",
				AverageExport = string.Format("{0} GB/hr", latestHistoryEntry != null ? latestHistoryEntry.AverageExport.ToString("#0,#.#0") : "NA"),
				AverageImport = string.Format("{0} GB/hr", latestHistoryEntry != null ? latestHistoryEntry.AverageImport.ToString("#0,#.#0") : "NA"),
				AverageThroughput = string.Format("{0} msg/s", GetFormattedBytes((latestHistoryEntry != null) ? latestHistoryEntry.AverageThroughput : 0)),
				AverageThroughputRate = latestHistoryEntry != null ? latestHistoryEntry.AverageThroughput : 0,
				CurrentExport = string.Format("{0} GB/hr", latestHistoryEntry != null ? latestHistoryEntry.CurrentExport.ToString("#0,#.#0") : "NA"),
				CurrentImport = string.Format("{0} GB/hr", latestHistoryEntry != null ? latestHistoryEntry.CurrentImport.ToString("#0,#.#0") : "NA"),
				CurrentThroughput = string.Format("{0} msg/s", GetFormattedBytes((latestHistoryEntry != null) ? latestHistoryEntry.CurrentThroughput : 0)),
				RunningTime = MigrationSummaryUtil.BuildRunningTime(migrationStateInfo.StartTime, migrationStateInfo.CompletedTime),
			};

			return elementModel;
		}

		/// <summary>
		/// Returns null when no total report is stored; otherwise copies its ids and date and marks
		/// it Generated.
		/// </summary>
		private GenerateReportCompletedInfo GetGenerateReportCompletedInfo(Guid configurationId)
		{
			GenerateReportCompletedInfo result = null;
			var entry = _dataAccessDependencies.ConfigurationReportRepository.GetTotalReportInfo(configurationId);
			if (entry != null)
			{
				result = new GenerateReportCompletedInfo
				{
					MigrationItemId = entry.MigrationItemId,
					ConfigurationId = entry.ConfigurationId,
					GeneratedOn = entry.GeneratedOn,
					GenerateReportState = GenerateReportState.Generated
				};
			}

			return result;
		}

		/// <summary>
		/// Same service pattern as GetMigrationState, returning the state info record with its
		/// times.
		/// </summary>
		private MigrationStateInfo GetMigrationStateInfo(Guid configurationId)
		{
			var migrationStateInfo =
				_serviceCaller.SendMessageAsync(() =>
					_migrationService.GetMigrationProcessStateInfo(configurationId.ToString()));
			return migrationStateInfo;
		}

		/// <summary>
		/// Same pattern again, returning the extended record that also carries the volume cap
		/// state.
		/// </summary>
		private MigrationStateInfoExtended GetMigrationStateInfoExtended(Guid configurationId)
		{
			var migrationStateInfo =
				_serviceCaller.SendMessageAsync(() =>
					_migrationService.GetMigrationProcessStateInfoExtended(configurationId.ToString()));
			return migrationStateInfo;
		}

		/// <summary>
		/// True for Running, CollectingMetrics, PreparingData and Stopping; NotStarted, Completed,
		/// Stopped and Error give false.
		/// </summary>
		private bool IsStateForBeforeStartOrInProgress(MigrationProcessState migrationProcessState)
		{
			return migrationProcessState == MigrationProcessState.Running ||
			       migrationProcessState == MigrationProcessState.CollectingMetrics ||
			       migrationProcessState == MigrationProcessState.PreparingData ||
				   migrationProcessState == MigrationProcessState.Stopping;
		}

		/// <summary>
		/// Each percentage uses success plus failure as its base. With 90 successful and 10 failed
		/// imports, CalculatePecentageMigration is called with (100, 90) and (100, 10). Exported
		/// and imported sizes also get formatted strings.
		/// </summary>
		private void CalculatePercentages(TotalStatisticsData data, TotalStatisticEntry total)
		{
			if (data != null)
			{
				data.TotalExportSuccess = TotalStatisticEntry.CalculateTotalExportSuccess(total);
				data.TotalExportFailure = TotalStatisticEntry.CalculateTotalExportFailure(total);

				data.TotalImportSuccess = TotalStatisticEntry.CalculateTotalImportSuccess(total);
				data.TotalImportFailure = TotalStatisticEntry.CalculateTotalImportFailure(total);

				data.ImportSuccessPercentage = MigrationSummaryUtil.CalculatePecentageMigration(
					data.TotalImportSuccess + data.TotalImportFailure, data.TotalImportSuccess);
				data.ImportFailurePercentage = MigrationSummaryUtil.CalculatePecentageMigration(
					data.TotalImportSuccess + data.TotalImportFailure, data.TotalImportFailure);

				data.ExportSuccessPercentage = MigrationSummaryUtil.CalculatePecentageMigration(
					data.TotalExportSuccess + data.TotalExportFailure, data.TotalExportSuccess);
				data.ExportFailurePercentage = MigrationSummaryUtil.CalculatePecentageMigration(
					data.TotalExportSuccess + data.TotalExportFailure, data.TotalExportFailure);

				data.SizeExportedFormatted = GetFormattedBytes(data.SizeExported);
				data.SizeImportedFormatted = GetFormattedBytes(data.SizeImported);
			}
		}

		private static string GetFormattedBytes(long sizeExported)
		{
			return StringUtil.GetFormattedBytes(sizeExported);
		}

		/// <summary>
		/// Keyed by configuration id and ArchiveId; the live run uses ArchiveId -1 and gives
		/// "ProgressController_Statistics_For_&lt;id&gt;_-1".
		/// </summary>
		private string BuildMigrationDataCacheKey(ProgressParameters parameters)
		{
			return $"{nameof(ProgressController)}_Statistics_For_{parameters.ConfigurationId}_{parameters.ArchiveId}";
		}

		/// <summary>
		/// Same pattern as the statistics key, using "_Summary_For_" so the two never collide.
		/// </summary>
		private string SummaryKey(ProgressParameters parameters)
		{
			return $"{nameof(ProgressController)}_Summary_For_{parameters.ConfigurationId}_{parameters.ArchiveId}";
		}

		/// <summary>
		/// Loads the whole process history, maps it to chart items and derives the chart axis
		/// maximums.
		/// </summary>
		private MigrationProcessHistoryModel GetMigrationProcessHistoryModel(Guid configurationId)
		{
			List<MigrationProcessHistoryEntry> migrationProcessHistoryEntryList =
				_dataAccessDependencies.MigrationProcessRepository.GetMigrationProcessHistory(
					configurationId.ToString()).ToList();

			List<MigrationProcessHistoryItemModel> migrationProcessHistoryItemModelList =
				_dependencies.Mapper.Map<List<MigrationProcessHistoryItemModel>>(migrationProcessHistoryEntryList);

			// Short histories are padded at the front with Id -1 placeholders. Because the loop
			// runs while Count <= 20, 5 entries get 16 placeholders for a total of 21, while
			// exactly 20 entries are left unchanged.
			if (migrationProcessHistoryItemModelList.Count < 20)
			{
				while (migrationProcessHistoryItemModelList.Count <= 20)
				{
					migrationProcessHistoryItemModelList.Insert(0, new MigrationProcessHistoryItemModel
					{
						Id = -1,
					});
				}
			}

			// Each axis maximum is 1.3 times the largest current value, rounded to two decimals,
			// so a top CurrentExport of 10 gives 13. The throughput value is then cast to long,
			// which drops any fraction.
			var model = new MigrationProcessHistoryModel
			{
				Items = migrationProcessHistoryItemModelList,
				AverageExportMax = migrationProcessHistoryItemModelList.Count > 0
					? Math.Round(migrationProcessHistoryItemModelList.Max(ex => ex.CurrentExport) * 1.3, 2)
					: 1,
				AverageImportMax = migrationProcessHistoryItemModelList.Count > 0
					? Math.Round(migrationProcessHistoryItemModelList.Max(id => id.CurrentImport) * 1.3, 2)
					: 1,
				AverageThroughputMax = migrationProcessHistoryItemModelList.Count > 0
					? (long)Math.Round(migrationProcessHistoryItemModelList.Max(@if => @if.CurrentThroughput) * 1.3, 2)
					: 1,
			};

			// A maximum of zero or less is replaced by 1, so an all-zero history still yields a
			// positive axis range.
			if (model.AverageExportMax <= 0)
			{
				model.AverageExportMax = 1;
			}

			if (model.AverageImportMax <= 0)
			{
				model.AverageImportMax = 1;
			}

			if (model.AverageThroughputMax <= 0)
			{
				model.AverageThroughputMax = 1;
			}

			return model;
		}

		private ILocalizationProvider GetServerLocalizationProvider()
		{
			return _configControllerDependencies.CommonDependencies.LocalizationProvider;
		}

		/// <summary>
		/// These three properties are resolved from the injected dependencies on every access
		/// rather than stored in fields.
		/// </summary>
		private IPrimaryMigrationServiceClient _migrationService
		{
			get { return _configControllerDependencies.MigrationService; }
		}

		private IServiceCaller _serviceCaller
		{
			get { return _configControllerDependencies.ServiceCaller; }
		}

		private IUserInfoProvider _userInfoProvider
		{
			get { return _configControllerDependencies.CommonDependencies.UserInfoProvider; }
		}

		/// <summary>
		/// Turns grid paging into a page index by rounding the start row up to whole pages. Start
		/// 25 with length 10 gives 2 with a remainder, so 3; start 20 gives exactly 2.
		/// DisplayLength must not be zero when DisplayStart is nonzero, since it is the divisor.
		/// </summary>
		private MigrationDataQuery GetParsedMigrationDataTableParameters(MigrationDataTableParameters parameters)
		{
			int skip = 0;
			if (parameters.DisplayStart != 0)
			{
				skip = parameters.DisplayStart / parameters.DisplayLength;
				if (parameters.DisplayStart% parameters.DisplayLength > 0) {
					skip++;
				}
			}

			List<MigrationState> states = new List<MigrationState>();
			// States are collected only when at least one of the four flags is off. Completed adds
			// both Success and Warning, and the other flags add their own state. With all four
			// flags on, or all four off, the list stays empty.
			if (!parameters.Completed || !parameters.Failed || !parameters.Waiting || !parameters.InProgress)
			{
				if (parameters.Completed)
				{
					states.Add(MigrationState.Success);
					states.Add(MigrationState.Warning);
				}

				if (parameters.Failed)
				{
					states.Add(MigrationState.Failed);
				}

				if (parameters.Waiting)
				{
					states.Add(MigrationState.Waiting);
				}

				if (parameters.InProgress)
				{
					states.Add(MigrationState.InProgress);
				}
			}

			// Only "asc", in any letter case, selects ascending; any other value, null included,
			// gives descending.
			SortDirection sortDirection =
				string.Compare(parameters.SortingDirection, "asc", StringComparison.CurrentCultureIgnoreCase) == 0
					? SortDirection.Asc
					: SortDirection.Desc;

			MigrationDataQuery result = new MigrationDataQuery();
			result.SetSearchText(parameters.Search);
			result.SetPageIndex(skip);
			result.SetDisplayLength(parameters.DisplayLength);
			result.SetSortDirection(sortDirection);
			result.SetSortColumn(parameters.SortingColumn);
			result.SetMigrationStates(states);

			return result;
		}

		/// <summary>
		/// Awaits the service request to generate a report for the configuration and item. Any
		/// failure is logged and answered with the server error keys.
		/// </summary>
		[HttpPost]
		[AuthorizeAction(AccessLevel.Configuration)]
		public async Task<NotificationActionResult> GenerateReport([FromBody][ConfigBinding(ColumnRole.ConfigurationModel)] GenerateReportModel parameters)
		{
			try
			{
				await _migrationService.GenerateReportProcessingMigration(parameters.ConfigurationId.ToString(), parameters.MigrationItemId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "An error occurred during sending generating report messages.");
				return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
			}

			return CreateSuccessResponse();
		}

		/// <summary>
		/// Streams a stored Excel report as an attachment. A null or empty migrationItemId picks
		/// the total report named "total_&lt;configuration name&gt;.xls"; otherwise the individual
		/// report "individual_&lt;name&gt;_&lt;item&gt;.xls" is used. A missing report is thrown as
		/// FileNotFoundException so it takes the same catch path, which logs it and answers 500
		/// with no content.
		/// </summary>
		[HttpGet]
		[AuthorizeAction(AccessLevel.Configuration)]
		[Marker]
		public Task<HttpResponseMessage> DownloadReport(
			[ConfigBinding(ColumnRole.ConfigurationId)] Guid configurationId, string migrationItemId = null)
		{
			var result = new HttpResponseMessage();

			try
			{
				ConfigurationReportEntry entry;
				string reportName;
				if (string.IsNullOrEmpty(migrationItemId))
				{
					entry = _dataAccessDependencies.ConfigurationReportRepository.GetTotalReport(configurationId);
					reportName = $"total_{GetUserExportDomainById(configurationId)}.xls";
				}
				else
				{
					entry = _dataAccessDependencies.ConfigurationReportRepository.GetIndividualReport(configurationId,
						migrationItemId);
					reportName = $"individual_{GetUserExportDomainById(configurationId)}_{migrationItemId}.xls";
				}

				if (entry != null)
				{
					result.Content = new StreamContent(new MemoryStream(entry.ReportData));
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
					result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
					result.Content.Headers.ContentDisposition.FileName = reportName;
					result.StatusCode = HttpStatusCode.OK;
				}
				else
				{
					throw new System.IO.FileNotFoundException(
						$"Can't find report '{configurationId}', item '{migrationItemId}'.");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				result.StatusCode = HttpStatusCode.InternalServerError;
			}

			return Task.FromResult(result);
		}
		    
		/// <summary>
		/// Reports the cap state for a given project, using its stored domain and its license key
		/// (null when it has no license) with the default license type.
		/// </summary>
		[HttpGet]
		[AuthorizeAction(AccessLevel.Project)]
		public NotificationActionResult<VolumeCapExceededModel> GetVolumeCapExceeded(
			[ConfigBinding(ColumnRole.ProjectId)]Guid projectId)
		{
			try
			{
				var domain = _dataAccessDependencies.ProjectRepository
					.GetById(projectId).Domain;
				var licenseKey = _dataAccessDependencies.ProjectRepository.GetLicense(projectId)?.LicenseKey;
				return CreateSuccessResponse(GetVolumeSizeValidationResult(new VolumeCapRequestParameters(domain, licenseKey, default)));
			}
			catch (Exception ex)
			{
				Log.Error(ex, "An exception occurred while getting volume cap exceeded.");
				return CreateErrorResponse<VolumeCapExceededModel>(ServerErrorTitleKey, ServerErrorMessageKey);
			}
		}

		[HttpGet]
		[AuthorizeAction(AccessLevel.Authenticated)]
		public NotificationActionResult<VolumeCapExceededModel> GetVolumeCapExceeded()
		{
			try
			{
				var configurationProvider = Dependencies.ConfigurationProvider;

				var projectId = configurationProvider.CurrentProjectId;
				if (projectId == Guid.Empty)
				{
					// skip validation - project not yet selected 
					return CreateSuccessResponse(new VolumeCapExceededModel());
				}

				// Here the current project name stands in for the domain, whereas the project-id
				// overload reads Domain from the repository.
				var domain = configurationProvider.CurrentProjectName;
				var licenseKey = _dataAccessDependencies.ProjectRepository.GetLicense(projectId)?.LicenseKey;

				return CreateSuccessResponse(GetVolumeSizeValidationResult(new VolumeCapRequestParameters(domain, licenseKey, default)));
			}
			catch (Exception ex)
			{
				Log.Error(ex, "An exception occurred while getting volume cap exceeded.");
				return CreateErrorResponse<VolumeCapExceededModel>(ServerErrorTitleKey, ServerErrorMessageKey);
			}
		}

		/// <summary>
		/// Only a capped result fills the model; otherwise it is returned as constructed. IsOver
		/// becomes true once document size reaches the cap, so 5 GB used of a 5 GB cap counts as
		/// over. Subtitle and message come from the formatted cap and size.
		/// </summary>
		private VolumeCapExceededModel GetVolumeSizeValidationResult(VolumeCapRequestParameters param)
		{
			var volumeCapData = _volumeCapRequester.GetVolumeCapData(param, false);
			var volumeCapResult = new VolumeCapExceededModel();
			if (volumeCapData.Capped)
			{
				var volumeCapMessages = VolumeCapMessages.VolumeCapExceededMessage(
					StringUtil.GetFormattedBytes(volumeCapData.CapSize),
					StringUtil.GetFormattedBytes(volumeCapData.SizeDocuments));

				volumeCapResult.IsOver = volumeCapData.SizeDocuments >= volumeCapData.CapSize;
				volumeCapResult.SubTitle = volumeCapMessages.Item1;
				volumeCapResult.Message = volumeCapMessages.Item2;
			}

			return volumeCapResult;
		}

		/// <summary>
		/// True only when co-existence is available, no co-existence run is in progress for the
		/// built transaction id, and the utility reports cleanup as available. A run in progress
		/// short-circuits the last call.
		/// </summary>
		private bool IsCleanupContactsAvailable(Guid configurationId)
		{
			bool cleanupContactsAvailable = false;

			var configuration = GetConfiguration(configurationId);

			if (_officeCoExistenceUtils.CoExistenceAvailable(configuration))
			{
				var transactionId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);

				cleanupContactsAvailable = !_officeCoExistenceUtils.IsCoExistenceInProgress(transactionId) &&
					_officeCoExistenceUtils.IsCleanupContactsAvailable(transactionId, null);
			}

			return cleanupContactsAvailable;
		}

		/// <summary>
		/// A null or uncapped state never applies. A capped trial always applies whatever its
		/// status; otherwise only Close, ReachedCap and ExceededCap apply.
		/// </summary>
		internal static bool IsVolumeCapApplicable(VolumeCapState volumeCapState)
		{
			bool result = false;
			if (volumeCapState != null && volumeCapState.Capped)
			{
				result = volumeCapState.Trial ||
				(volumeCapState.Status == VolumeCapStatus.Close ||
				volumeCapState.Status == VolumeCapStatus.ReachedCap ||
				volumeCapState.Status == VolumeCapStatus.ExceededCap);
			}

			return result;
		}

		/// <summary>
		/// Mutable holder for a parsed grid query, filled through its setters by
		/// GetParsedMigrationDataTableParameters.
		/// </summary>
		private sealed class MigrationDataQuery
		{
			private List<MigrationState> _migrationStates;
			private int _displayLength;
			private int _pageIndex;
			private string _sortColumn;
			private SortDirection _sortDirection;
			private string _searchText;

			public List<MigrationState> GetMigrationStates()
			{
				return _migrationStates;
			}

			public void SetMigrationStates(List<MigrationState> migrationStates)
			{
				_migrationStates = migrationStates;
			}

			public int GetDisplayLength()
			{
				return _displayLength;
			}

			public void SetDisplayLength(int displayLength)
			{
				_displayLength = displayLength;
			}

			public int GetPageIndex()
			{
				return _pageIndex;
			}

			public void SetPageIndex(int pageIndex)
			{
				_pageIndex = pageIndex;
			}

			public string GetSortColumn()
			{
				return _sortColumn;
			}

			public void SetSortColumn(string sortColumn)
			{
				_sortColumn = sortColumn;
			}

			public SortDirection GetSortDirection()
			{
				return _sortDirection;
			}

			public void SetSortDirection(SortDirection sortDirection)
			{
				_sortDirection = sortDirection;
			}

			public string GetSearchText()
			{
				return _searchText;
			}

			public void SetSearchText(string searchText)
			{
				_searchText = searchText;
			}

			/// <summary>
			/// Formats every field on one line, with the states joined by ", ", so two states print
			/// as "States=[Failed, Waiting]".
			/// </summary>
			public string Describe()
			{
				return string.Format(
					"DisplayLength={0}, PageIndex={1}, SortColumn={2}, SortDirection={3}, Search={4}, States=[{5}]",
					GetDisplayLength(), GetPageIndex(), GetSortColumn(), GetSortDirection(), GetSearchText(),
					string.Join(", ", GetMigrationStates()));
			}
		}
	}
}
