/*
 * Exposes migration statistics for a stored configuration in two forms: a whole-migration summary,
 * and per-item counters in pages, requested either by query string or by a posted body. Each
 * endpoint first loads the configuration record by id and answers 404 when it is absent. The
 * summary combines the process state from the migration service with totals that the statistics
 * component computes from the deserialized configuration, passed through AutoMapper twice. Both
 * paged endpoints normalize paging, query the statistic repository sorted by Id ascending, and
 * turn each row into a model with MapItemStat.
 */
using AutoMapper;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Models.ZenroVoApi.Statistics;
using PoweredBy.Web.RFC7807;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    /// <summary>
    /// Statistic api
    /// </summary>
    [RoutePrefix("api/v1/automation/statistic")]
    [AuthAccessTokenApi]
    [ApiControllerConfig]
    [RFC7807ExceptionFilter("StatisticApi/StatisticApi_")]
    public class StatisticApiController : BaseApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger("StatisticApi/StatisticApiController/");

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="apiDependencies"></param>
        public StatisticApiController(IApiDependencies apiDependencies): base(apiDependencies)
        {
        }

        /// <summary>
        /// Statistic detail
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{id:guid}")]
        [HttpGet]
        public async Task<StatisticModel> Statistics(Guid id)
        {
            try
            {
                // The record is needed even though the state lookup uses only the id, because the
                // totals are computed from its serialized configuration.
                var configurationEntry = _dependencies.ConfigurationRepository.GetById(id);

                if (configurationEntry == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }
                
                // Deserialization happens before the state is known, so an unreadable stored
                // configuration fails the request even for a migration that has not started.
                var configuration = ConfigurationUtils.DeserializeConfiguration(
                    configurationEntry.Configuration, configurationEntry.Id, true);
                
                // The connection string, provider and application name are overwritten with this
                // application's connection factory values and the record id, whatever the stored
                // configuration held. This happens before the configuration is handed to
                // GetTotalStatistics.
                configuration.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
                configuration.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;
                configuration.ApplicationName = configurationEntry.Id.ToString();
                
                // The process state is fetched by the id's string form, the same value set as
                // ApplicationName above.
                MigrationStateInfo migrationState = await _dependencies.MigrationService.GetMigrationProcessStateInfo(id.ToString());

                // Source and destination come from the state info, not from the deserialized
                // configuration.
                StatisticModel statModel = new StatisticModel
                {
                    Id = id,
                    MigrationProcessState = migrationState.State,
                    Source = migrationState.Source,
                    Destination = migrationState.Destination,
                };
                
                // For NotStarted the model keeps only id, state, source and destination;
                // StartedOn, EndOn and Statistics stay at their defaults.
                if (migrationState.State != MigrationProcessState.NotStarted)
                {
                    // A value of DateTime.MinValue is treated as not set and left out, so a
                    // process that has started but not completed reports no EndOn.
                    if (migrationState.StartTime != DateTime.MinValue)
                    {
                        statModel.StartedOn = migrationState.StartTime;
                    }
                    if (migrationState.CompletedTime != DateTime.MinValue)
                    {
                        statModel.EndOn = migrationState.CompletedTime;
                    }
                    
                    // Totals are mapped in two steps, first to TotalStatisticEntry and then to
                    // TotalStatisticsModel, so both AutoMapper maps must exist for this call to
                    // succeed.
                    var stat = _dependencies.MigrationStatistics.GetTotalStatistics(configuration);
                    var statDbEntry = _dependencies.Mapper.Map<TotalStatisticEntry>(stat);

                    statModel.Statistics = _dependencies.Mapper.Map<PoweredBy.Domain.Models.Statistics.TotalStatisticsModel>(statDbEntry);
                }

                return statModel;
            }
            catch (Exception e)
            {
                // Every exception, including the 404 above, is logged as an error and rethrown
                // unchanged.
                _logger.Error(e, "Retrieve statistic error");
                throw;
            }
        }

        /// <summary>
        /// Statistic detail for migration items
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="filter"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        [Route("{id:guid}/migrationitems")]
        [HttpGet]
        public ListItemStatisticModel MigrationItemsStatistic(Guid id, int pageNumber = 0, int pageSize = 20, string filter = null, MigrationState? state = null)
        {
            try
            {
                // As in Statistics, an unknown id gives 404 before any paging work.
                var configurationEntry = _dependencies.ConfigurationRepository.GetById(id);

                if (configurationEntry == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                // Page number and size go through PagerHelper before use. The normalized values,
                // not the raw query values, are echoed in the result.
                pageNumber = PagerHelper.NormalizePageNumber(pageNumber);
                pageSize = PagerHelper.NormalizePageSize(pageSize);

                var states = new List<MigrationState>();
                // Null and MigrationState.None both leave the list empty, so the two reach the
                // repository the same way; any other value becomes a single-element filter.
                if (state != null && state != MigrationState.None)
                {
                    states.Add(state.Value);
                }

                // The repository receives a page index one lower than the normalized page number,
                // so page 3 asks for index 2.
                var searchPageNumber = pageNumber - 1;

                // Sort column and direction are fixed here as Id ascending; the client cannot
                // change them.
                var itemsStat = _dependencies.StatisticRepository.GetMigrationItemsStatistics(
                    id.ToString(),
                    pageSize, 
                    searchPageNumber,
                    "Id", 
                    SortDirection.Asc, 
                    filter, 
                    states);

                // Total pages come from the repository's overall Total, not from the number of
                // items on this page.
                var totalPages = PagerHelper.CalculateTotalPages(itemsStat.Total, pageSize);
                var items = itemsStat.Items.Select(i => MapItemStat(id, i)).ToList();

                // The anonymous object carries the filter and state as the client sent them, None
                // included, not the list built above.
                var result = new ListItemStatisticModel(
                    items,
                    itemsStat.Total,
                    totalPages,
                    pageNumber,
                    pageSize,
                    new
                    {
                        filter,
                        state
                    });

                return result;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Retrieve user statistic error");
                throw;
            }
        }

        /// <summary>
        /// Statistic detail for migration items
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [Route("migrationitemsbystates")]
        [HttpPost]
        public ListItemStatisticModel MigrationItemsStatisticByStates(ItemStatisticsByStatesApiRequestModel model)
        {
            try
            {
                // A null body is answered with 400.
                if (model == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.BadRequest);
                }

                var id = model.ConfigurationId;
                // The configuration id comes from the body; an id that matches no record gets 404.
                var configurationEntry = _dependencies.ConfigurationRepository.GetById(id);

                if (configurationEntry == null)
                {
                    throw new RFC7807Exception(HttpStatusCode.NotFound);
                }

                var pageNumber = PagerHelper.NormalizePageNumber(model.PageNumber);
                var pageSize = PagerHelper.NormalizePageSize(model.PageSize);

                // States are passed on as posted. None is not removed and a null list is not
                // replaced, unlike the GET endpoint, which builds its own list.
                var states = model.States;

                // As in the GET endpoint, the repository gets a page index one below the
                // normalized page number.
                var searchPageNumber = pageNumber - 1;

                var itemsStat = _dependencies.StatisticRepository.GetMigrationItemsStatistics(
                    id.ToString(),
                    pageSize,
                    searchPageNumber,
                    "Id",
                    SortDirection.Asc,
                    model.Filter,
                    states);

                // Each row is mapped with the posted ConfigurationId, which was matched to a
                // stored record above.
                var items = itemsStat.Items.Select(i => MapItemStat(model.ConfigurationId, i)).ToList();

                var totalPages = PagerHelper.CalculateTotalPages(itemsStat.Total, pageSize);

                // The echoed filter and states are the posted ones, under the property names
                // filter and states.
                var result = new ListItemStatisticModel(
                    items,
                    itemsStat.Total,
                    totalPages,
                    pageNumber,
                    pageSize,
                    new
                    {
                        filter = model.Filter,
                        states
                    });

                return result;
            }
            catch (Exception e)
            {
                // Unlike the other endpoints, this one replaces every other exception with a plain
                // 500; the 400 and 404 thrown above reach the client as they are.
                _logger.Error(e, "Retrieve user statistic by status error", nameof(model));
                if (e is RFC7807Exception)
                {
                    throw;
                }
                throw new RFC7807Exception(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Copies one repository row into the API model field by field, by hand rather than with
        /// AutoMapper. A counter added to UserStatisticEntry therefore appears here only once it is
        /// added to this initializer. UserId becomes ItemId, and the configuration id comes from
        /// the caller, not from the row.
        /// </summary>
        private ItemStatisticModel MapItemStat(Guid configurationId, UserStatisticEntry s)
        {
            // Every nullable counter becomes 0 when it has no value, so a missing count and a real
            // zero look the same to the client. The durations and the start and end times are
            // copied as they are.
            var model = new ItemStatisticModel
            {
                ItemId = s.UserId,
                ConfigurationId = configurationId,
                SizeImported = s.SizeImported.GetValueOrDefault(),
                SlaveId = s.SlaveId,
                State = s.State,
                Status = s.Status,
                TotalExportFailure = s.TotalExportFailure.GetValueOrDefault(),
                TotalExportSuccess = s.TotalExportSuccess.GetValueOrDefault(),
                TotalImportFailure = s.TotalImportFailure.GetValueOrDefault(),
                TotalImportSuccess = s.TotalImportSuccess.GetValueOrDefault(),
                AppointmentExportFailure = s.AppointmentExportFailure.GetValueOrDefault(),
                AppointmentExportSuccess = s.AppointmentExportSuccess.GetValueOrDefault(),
                AppointmentImportFailure = s.AppointmentImportFailure.GetValueOrDefault(),
                AppointmentImportSuccess = s.AppointmentImportSuccess.GetValueOrDefault(),
                ContactExportFailure = s.ContactExportFailure.GetValueOrDefault(),
                ContactExportSuccess = s.ContactExportSuccess.GetValueOrDefault(),
                ContactImportFailure = s.ContactImportFailure.GetValueOrDefault(),
                ContactImportSuccess = s.ContactImportSuccess.GetValueOrDefault(),
                DocumentExportFailure = s.DocumentExportFailure.GetValueOrDefault(),
                DocumentExportSuccess = s.DocumentExportSuccess.GetValueOrDefault(),
                DocumentImportFailure = s.DocumentImportFailure.GetValueOrDefault(),
                DocumentImportSuccess = s.DocumentImportSuccess.GetValueOrDefault(),
                DocumentFolderExportFailure = s.DocumentFolderExportFailure.GetValueOrDefault(),
                DocumentFolderExportSuccess = s.DocumentFolderExportSuccess.GetValueOrDefault(),
                DocumentFolderImportFailure = s.DocumentFolderImportFailure.GetValueOrDefault(),
                DocumentFolderImportSuccess = s.DocumentFolderImportSuccess.GetValueOrDefault(),
                EmailExportFailure = s.EmailExportFailure.GetValueOrDefault(),
                EmailExportSuccess = s.EmailExportSuccess.GetValueOrDefault(),
                EmailImportFailure = s.EmailImportFailure.GetValueOrDefault(),
                EmailImportSuccess = s.EmailImportSuccess.GetValueOrDefault(),
                ExportDuration = s.ExportDuration,
                ExportEndTime = s.ExportEndTime,
                ExportStartTime = s.ExportStartTime,
                ExportWarning = s.ExportWarning.GetValueOrDefault(),
                FolderExportFailure = s.FolderExportFailure.GetValueOrDefault(),
                FolderImportFailure = s.FolderImportFailure.GetValueOrDefault(),
                GroupExportFailure = s.GroupExportFailure.GetValueOrDefault(),
                GroupExportSuccess = s.GroupExportSuccess.GetValueOrDefault(),
                GroupImportFailure = s.GroupImportFailure.GetValueOrDefault(),
                GroupImportSuccess = s.GroupImportSuccess.GetValueOrDefault(),
                GroupMemberExportFailure = s.GroupMemberExportFailure.GetValueOrDefault(),
                GroupMemberExportSuccess = s.GroupMemberExportSuccess.GetValueOrDefault(),
                GroupMemberImportFailure = s.GroupMemberImportFailure.GetValueOrDefault(),
                GroupMemberImportSuccess = s.GroupMemberImportSuccess.GetValueOrDefault(),
                ImportDuration = s.ImportDuration,
                ImportEndTime = s.ImportEndTime,
                ImportStartTime = s.ImportStartTime,
                ImportWarning = s.ImportWarning.GetValueOrDefault(),
                NoteExportFailure = s.NoteExportFailure.GetValueOrDefault(),
                NoteExportSuccess = s.NoteExportSuccess.GetValueOrDefault(),
                NoteImportFailure = s.NoteImportFailure.GetValueOrDefault(),
                NoteImportSuccess = s.NoteImportSuccess.GetValueOrDefault(),
                OtherExportFailure = s.OtherExportFailure.GetValueOrDefault(),
                OtherExportSuccess = s.OtherExportSuccess.GetValueOrDefault(),
                OtherImportFailure = s.OtherImportFailure.GetValueOrDefault(),
                OtherImportSuccess = s.OtherImportSuccess.GetValueOrDefault(),
                TaskExportFailure = s.TaskExportFailure.GetValueOrDefault(),
                TaskExportSuccess = s.TaskExportSuccess.GetValueOrDefault(),
                TaskImportFailure = s.TaskImportFailure.GetValueOrDefault(),
                TaskImportSuccess = s.TaskImportSuccess.GetValueOrDefault(),
                TotalImportWarnings = s.TotalImportWarnings.GetValueOrDefault(),
                ChatMessageImportFailure = s.ChatMessageImportFailure.GetValueOrDefault(),
                ChatMessageImportSuccess = s.ChatMessageImportSuccess.GetValueOrDefault(),
                ChatMessageExportFailure = s.ChatMessageExportFailure.GetValueOrDefault(),
                ChatMessageExportSuccess = s.ChatMessageExportSuccess.GetValueOrDefault(),
            };

            return model;
        }
    }
}
