/*
 * Serves the paged, sorted and filtered log table for a project's cloud configuration imports.
 * GetItems turns the table request parameters into a filter object and a Paging object, asks the
 * log repository for one page plus the total count, and maps each stored entry to a row with
 * CloudConfigLogsEntryMapperFunction. Any exception on the way is logged, audited and turned into
 * an internal-server-error response carrying a localized message, so callers get a response object
 * rather than an exception.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using ActionType = CloudConfig.Common.Models.ActionType;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Common;
using NLog;
using PoweredBy.Localization;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using mireza.Common.Database;
using PoweredBy.Common;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class CloudConfigLogsController : BaseApiController
    {
        /// <summary>
        /// Both dependency sets are required, and a null one throws ArgumentNullException. The
        /// common dependencies serve auditing and localization in the error path, and the data
        /// access ones supply the log repository.
        /// </summary>
        public CloudConfigLogsController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies) : base(dependencies)
        {
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            _dependencies = dependencies;
            _dataAccessDependencies = dataAccessDependencies;
        }

        private readonly ICommonDependencies _dependencies;
        private readonly IDataAccessDependencies _dataAccessDependencies;

        private static readonly Logger _logger = LogManager.GetLogger("CloudConfigLogsController");

        #region API Methods

        [HttpGet]
        [TrackingRequest(UsingIpAddress = false)]
        public ActionResult<CloudConfigLogsDataTableModel> GetItems([ModelBinder(typeof(CloudConfigLogsParametersModelBinder))] CloudConfigLogsDataTableParameters parameters)
        {
            ActionResult<CloudConfigLogsDataTableModel> response;
            try
            {
                // An action value not defined in ActionType becomes null. A defined one is sent as
                // the member name, not as its number.
                CloudConfigLogsFilterParams filters = new CloudConfigLogsFilterParams
                {
                    Action = Enum.IsDefined(typeof(ActionType), parameters.FilterAction) ? ((ActionType)parameters.FilterAction).ToString() : null,
                    ClientVersion = parameters.FilterClientVersion,
                    Description = parameters.FilterDescription,
                    ImportName = parameters.FilterImportName,
                    CloudConfigItemType = parameters.FilterCloudConfigItemType
                };

                Paging paging = new Paging
                {
                    PageSize = parameters.DisplayLength,
                    SortColumns =
                        new List<SortColumn>
                        {
                            new SortColumn
                            {
                                // Any direction other than "asc" in any letter case, including
                                // null or empty, sorts descending.
                                ColumnName = parameters.SortingColumn,
                                SortDirection = string.Compare(parameters.SortingDirection, "asc", StringComparison.InvariantCultureIgnoreCase) == 0  ? SortDirection.Ascending : SortDirection.Descending,
                            }
                        }
                };

                // Converts the row offset into a page index by dividing by the page size and
                // rounding up. Start 20 with length 10 gives page 2, while start 25 gives 2 and
                // then 3 because of the remainder. A DisplayLength of zero with a nonzero start
                // throws DivideByZeroException, which the catch below turns into an error
                // response.
                if (parameters.DisplayStart == 0)
                {
                    paging.PageNumber = 0;
                }
                else
                {
                    paging.PageNumber = parameters.DisplayStart / parameters.DisplayLength;
                    if (parameters.DisplayStart != 0 && parameters.DisplayStart % parameters.DisplayLength > 0)
                    {
                        paging.PageNumber++;
                    }
                }

                // With no sorting column the request falls back to newest first by Date,
                // overriding whatever direction was parsed above.
                if (string.IsNullOrEmpty(parameters.SortingColumn))
                {
                    paging.SortColumns[0].ColumnName = "Date";
                    paging.SortColumns[0].SortDirection = SortDirection.Descending;
                }

                int totalRecords = 0;

                List<CloudConfigLogsModel> items = new List<CloudConfigLogsModel>();

                // An empty ProjectId skips the repository call and still succeeds, returning zero
                // totals and no rows.
                if (parameters.ProjectId != Guid.Empty)
                {
                    TotalCloudConfigLogsEntry logsEntries = _dataAccessDependencies.CloudConfigLogsRepository.GetByProjectIdAndImportName(parameters.ProjectId, parameters.ImportName, paging, filters);

                    totalRecords = logsEntries.Total;

                    if (logsEntries.Items != null)
                    {
                        items.AddRange(logsEntries.Items.Select(CloudConfigLogsEntryMapperFunction).ToList());
                    }
                }

                // Echo is copied back unchanged from the request. The repository returns a single
                // Total, so the filtered and unfiltered counts are reported as equal.
                var result = new CloudConfigLogsDataTableModel()
                {
                    Echo = parameters.Echo,
                    TotalDisplayRecords = totalRecords,
                    TotalRecords = totalRecords,
                    Items = items,
                };

                response = CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _dependencies.AuditManager.AuditError($"Error retrieving ClientLogs.", ex);
                response = this.InternalServerErrorResponse<CloudConfigLogsDataTableModel>(_dependencies.LocalizationProvider.Get("CloudConfigLogs_Controller_GetItem_Retrieving_Logs_Error"));
            }

            return response;
        }

        #endregion API Methods

        #region Mapping Functions

        /// <summary>
        /// Maps a stored log entry to the table row model; Action is stored as the ActionType
        /// member name already.
        /// </summary>
        private CloudConfigLogsModel CloudConfigLogsEntryMapperFunction(CloudConfigLogsEntry entry)
        {
            // ActionTime uses a 12-hour clock with an AM/PM designator, and its separators and
            // designator come from the current culture. CloudConfigItemType is true when the
            // administration item id is zero or negative.
            return new CloudConfigLogsModel
            {
                Action = entry.Action,
                Date = entry.Date,
                ActionTime = entry.Date.ToString("MM/dd/yyyy hh:mm:ss tt"),
                Description = entry.Description,
                IpAddress = entry.IpAddress,
                ImportName = entry.ImportName,
                ClientVersion = entry.ClientVersion,
                CloudConfigItemType = entry.CloudConfigAdministrationItemId <= 0
            };
        }

        #endregion Mapping Functions
    }
}
