/*
 * Configures how AutoMapper fills three members of ConnectionsDestinationModel from a
 * PlatformConnectionEntry. Each method takes that member's configuration expression and attaches a
 * lambda reading the source entry: tags go from one comma-separated value to a sequence, while
 * creation time and platform are copied straight across.
 */
#region Usings

using System;
using System.Collections.Generic;
using AutoMapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Projects;

using PoweredBy.DataAccess.Repositories;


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
                // The destination wants a sequence, so the stored comma-separated text is split by
                // SplitCommaList; empty or null tags behave however that helper handles them.
                options.MapFrom<IEnumerable<string>>(source => SplitCommaList(source.Tags));
            }

            internal void MapCreatedOn(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, DateTime> options)
            {
                options.MapFrom(source => source.CreatedOn);
            }

            internal void MapPlatform(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int> options)
            {
                // Platform is read as-is into the int destination member, with no lookup or
                // conversion here.
                options.MapFrom(source => source.Platform);
            }
        }
    }
}
