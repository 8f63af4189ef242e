#region Usings

using System;
using System.Collections.Generic;
using AutoMapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Dto;
using PoweredBy.DataAccess.Models.ReportModels;
using PoweredBy.Domain.Model.Configurations;
using PoweredBy.Tools.Common.Models.SettingsModel;
using PoweredBy.Web.Controllers.Api;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.CategoryCriterias;
using PoweredBy.Web.Models.ConfigurationFiles;
using PoweredBy.Web.Models.Configurations;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Dto;
using PoweredBy.Web.Models.Files;
using PoweredBy.Web.Models.Migration;
using PoweredBy.Web.Models.Projects;
using MigrationStatus = PoweredBy.DataAccess.Models.MigrationStatus;

using mireza.Common.Model.PlatformSettings;
using mireza.Common.Model.Settings;
using PoweredBy.Web.Models.Licensing;
using PoweredBy.Web.Utils.Reporting;
using PoweredBy.Common.ServiceAction;
using PoweredBy.DataAccess.Repositories;

using mireza.Common.Model.Attributes;
using mireza.Common.Model.Criteria;
using PoweredBy.Web.Models.EntityFilters;

using GrpcMigrationStatus = MelveVia.Grpc.Common.Models.MigrationStatus;
using MigrationStatusModel = MelveVia.Grpc.Common.Models.MigrationStatusModel;

#endregion

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        private sealed partial class ConnectionEntryMappings
        {
            internal void MapTags(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, IEnumerable<string>> options)
            {
                options.MapFrom<IEnumerable<string>>(source => SplitCommaList(source.Tags));
            }

            internal void MapCreatedOn(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, DateTime> options)
            {
                options.MapFrom(source => source.CreatedOn);
            }

            internal void MapPlatform(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int> options)
            {
                options.MapFrom(source => source.Platform);
            }
        }
    }
}
