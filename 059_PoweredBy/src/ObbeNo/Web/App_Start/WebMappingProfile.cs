/*
 * Holds per-member AutoMapper options that copy fields of a PlatformConnectionEntry into three
 * connection view models: ConnectionsBaseModel, ConnectionsSourceModel and
 * ConnectionsDestinationModel. Each method receives the option object that a ForMember callback
 * gets for one destination member, and binds it with MapFrom to an expression over the entry. The
 * third type argument fixes the destination member type, and the second fixes the model, so a
 * method fits only a member of that type on that model. The methods keep no state, and the
 * enclosing profile decides which destination member each one is attached to.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Models;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Connections;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        private sealed partial class ConnectionEntryMappings
        {
            /// <summary>
            /// Copies ConnectionType unchanged. The option's member type is PlatformConnectionType,
            /// so the target member passed to ForMember must have that same type for this method to
            /// be accepted as its callback.
            /// </summary>
            internal void MapBaseConnectionType(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, PlatformConnectionType> opt)
            {
                opt.MapFrom(src => src.ConnectionType);
            }

            internal void MapBaseTestStatus(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, PlatformConnectionStatus> opt)
            {
                opt.MapFrom(src => src.TestStatus);
            }

            /// <summary>
            /// The count is copied as stored on the entry. Nothing here recomputes
            /// NumberOfConnectedProjects from related data, so the model shows whatever value the
            /// entry already holds.
            /// </summary>
            internal void MapBaseNumberOfConnectedProjects(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, int> opt)
            {
                opt.MapFrom(src => src.NumberOfConnectedProjects);
            }

            internal void MapBaseDomain(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, string> opt)
            {
                opt.MapFrom(src => src.Domain);
            }

            internal void MapBaseName(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, string> opt)
            {
                opt.MapFrom(src => src.Name);
            }

            /// <summary>
            /// Tags is the only base member that is not copied as is. The stored Tags value is
            /// passed through SplitCommaList, and the result fills a member typed
            /// IEnumerable&lt;string&gt;.
            /// </summary>
            internal void MapBaseTags(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, IEnumerable<string>> opt)
            {
                opt.MapFrom(src => SplitCommaList(src.Tags));
            }

            /// <summary>
            /// Platform goes to a member typed int, as set by the method's third type argument.
            /// </summary>
            internal void MapBasePlatform(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, int> opt)
            {
                opt.MapFrom(src => src.Platform);
            }

            internal void MapBaseCreatedOn(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsBaseModel, DateTime> opt)
            {
                opt.MapFrom(src => src.CreatedOn);
            }

            /// <summary>
            /// The source and destination models also receive the entry's Id. None of the
            /// base-model methods maps an Id.
            /// </summary>
            internal void MapSourceId(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int> opt)
            {
                opt.MapFrom(src => src.Id);
            }

            internal void MapSourceConnectionType(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, PlatformConnectionType> opt)
            {
                opt.MapFrom(src => src.ConnectionType);
            }

            internal void MapSourceTestStatus(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, PlatformConnectionStatus> opt)
            {
                opt.MapFrom(src => src.TestStatus);
            }

            internal void MapSourceNumberOfConnectedProjects(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int> opt)
            {
                opt.MapFrom(src => src.NumberOfConnectedProjects);
            }

            internal void MapSourceDomain(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, string> opt)
            {
                opt.MapFrom(src => src.Domain);
            }

            internal void MapSourceName(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, string> opt)
            {
                opt.MapFrom(src => src.Name);
            }

            /// <summary>
            /// Uses the same tag conversion as the base mapping, here for the source model. Both
            /// call the same SplitCommaList helper, so changing that helper changes both views.
            /// </summary>
            internal void MapSourceTags(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, IEnumerable<string>> opt)
            {
                opt.MapFrom(src => SplitCommaList(src.Tags));
            }

            internal void MapSourceCreatedOn(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, DateTime> opt)
            {
                opt.MapFrom(src => src.CreatedOn);
            }

            internal void MapSourcePlatform(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsSourceModel, int> opt)
            {
                opt.MapFrom(src => src.Platform);
            }

            /// <summary>
            /// The destination methods repeat the source pattern member for member, but target
            /// ConnectionsDestinationModel. Because each method is tied to its model by the second
            /// type argument, a source or base method cannot be swapped in here.
            /// </summary>
            internal void MapDestinationId(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int> opt)
            {
                opt.MapFrom(src => src.Id);
            }

            internal void MapDestinationConnectionType(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, PlatformConnectionType> opt)
            {
                opt.MapFrom(src => src.ConnectionType);
            }

            internal void MapDestinationTestStatus(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, PlatformConnectionStatus> opt)
            {
                opt.MapFrom(src => src.TestStatus);
            }

            internal void MapDestinationNumberOfConnectedProjects(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, int> opt)
            {
                opt.MapFrom(src => src.NumberOfConnectedProjects);
            }

            internal void MapDestinationDomain(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, string> opt)
            {
                opt.MapFrom(src => src.Domain);
            }

            /// <summary>
            /// The entry's Name is copied as is, with no trimming or default applied by this
            /// expression.
            /// </summary>
            internal void MapDestinationName(IMemberConfigurationExpression<PlatformConnectionEntry, ConnectionsDestinationModel, string> opt)
            {
                opt.MapFrom(src => src.Name);
            }
        }
    }
}
