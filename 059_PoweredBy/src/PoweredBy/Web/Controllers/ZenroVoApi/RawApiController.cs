/*
 * Holds two private helpers for the raw configuration API, which sits under the same access-token
 * and RFC 7807 attributes as the other automation controllers. ValidateUserConfiguration turns a
 * list of items with import and export names into error details. CreateConnection picks how a
 * database connection is built, based on the provider reported by the connection factory in the
 * shared dependencies.
 */
using AutoMapper;
using NLog;
using PoweredBy.DataAccess.Models.Postgre;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.RFC7807;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Services.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using Configuration = mireza.Migration.Core.Configuration;
using Npgsql;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    /// <summary>
    /// Raw configuration api
    /// </summary>
    [RoutePrefix("api/v1/automation/raw")]
    [AuthAccessTokenApi]
    [ApiControllerConfig]
    [RFC7807ExceptionFilter("RawApi/RawApi_")]
    public class RawApiController : BaseApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger("RawApi/RawApiController/");
        private readonly IProjectConnectionRepository _projectConnectionRepository;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="apiDependencies"></param>
        /// <param name="projectConnectionRepository"></param>
        public RawApiController(IApiDependencies apiDependencies, IProjectConnectionRepository projectConnectionRepository) : base(
            apiDependencies)
        {
            // A missing repository fails at construction with ArgumentNullException rather than at
            // first use; apiDependencies goes to the base constructor and is not checked here.
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
        }

        /// <summary>
        /// Returns an empty list for null or empty input. Otherwise it returns at most three
        /// errors, one per rule, however many items break that rule. The sequence is enumerated
        /// several times, so a lazy source runs once per check.
        /// </summary>
        private IList<ErrorDetail> ValidateUserConfiguration(IEnumerable<UserConfiguration> userConfigurations)
        {
            List<ErrorDetail> errorList = new List<ErrorDetail>();
            if (userConfigurations == null || userConfigurations.Count() == 0)
            {
                return errorList;
            }

            if (userConfigurations.Any(c => string.IsNullOrEmpty(c.ImportName)))
            {
                errorList.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message =
                        "The user configuration items render invalid, let's make sure each item contains the valid importName"
                });
            }

            if (userConfigurations.Any(c => string.IsNullOrEmpty(c.ExportName)))
            {
                errorList.Add(new ErrorDetail
                {
                    Reason = ErrorReason.Required,
                    Message =
                        "The user configuration items render invalid, let's make sure each item contains the valid exportName"
                });
            }

            // Items with an empty import name are left out before grouping, so they raise only the
            // Required error. Names compare with default string equality, so case matters.
            // Example: import names "a", "a" and "" give one Required error and one UniqueKey
            // error.
            if (userConfigurations.Where(uc => !string.IsNullOrEmpty(uc.ImportName)).GroupBy(g => g.ImportName).Any(ex => ex.Count() > 1))
            {
                errorList.Add(new ErrorDetail
                {
                    Reason = ErrorReason.UniqueKey,
                    Message =
                        "The user configuration items each item should have an unique import name"
                });
            }

            return errorList;
        }
        /// <summary>
        /// For PostgreSQL, the connection comes from a data source obtained through
        /// NpgsqlDataSourceCache for the factory's connection string, typed by MigrationItemPostgre
        /// and named "MigrationItem". Every other provider gets its connection straight from the
        /// factory.
        /// </summary>
        private IDbConnection CreateConnection()
        {
            if (_dependencies.ConnectionFactory.DatabaseProvider == DatabaseProvider.PostgreSql)
            {
                return NpgsqlDataSourceCache.GetDataSource<MigrationItemPostgre>(_dependencies.ConnectionFactory.ConnectionString, "MigrationItem").CreateConnection();
            }
            return  _dependencies.ConnectionFactory.CreateConnection();
        }
    }
}
