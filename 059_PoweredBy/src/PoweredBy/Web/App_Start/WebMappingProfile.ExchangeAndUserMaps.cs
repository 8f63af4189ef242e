/*
 * Configures AutoMapper member mappings for the web profile: each method receives the
 * configuration expression for one destination member and records which source value fills it. The
 * mappings cover Exchange endpoint URLs moved between the hosted-export models and the advanced
 * new-version models in both directions, translation between a selected Exchange version and a
 * migration platform import, and copying user configuration fields onto a UserModel or a
 * MigrationItem. The methods keep no state and do nothing on their own; the mapping behaviour is
 * fixed once the expressions they set are used while the profile is built.
 */
using AutoMapper;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Web.Models.Users;
using System;

namespace PoweredBy.Web.App_Start
{
    public partial class WebMappingProfile : Profile
    {
        private sealed partial class ConnectionEntryMappings
        {
            internal void MapHostedExchangeAutoDiscoveryUrl(IMemberConfigurationExpression<HostedExchangeExport, HostedExchangeExportModel, string> e)
            {
                e.MapFrom(source => source.AutoDiscoveryUrl);
            }

            /// <summary>
            /// The two directions read differently named members, DirectExchangeEwsUrl one way and
            /// DirectEwsUrl the other, so renaming either property means updating the matching
            /// method here.
            /// </summary>
            internal void MapAdvancedExchangeEwsUrl(IMemberConfigurationExpression<HostedExchangeExportAdvancedModel, ExchangeNewVersionExportAdvanced, string> e)
            {
                e.MapFrom(source => source.DirectExchangeEwsUrl);
            }

            internal void MapAdvancedDirectEwsUrl(IMemberConfigurationExpression<ExchangeNewVersionExportAdvanced, HostedExchangeExportAdvancedModel, string> e)
            {
                e.MapFrom(source => source.DirectEwsUrl);
            }

            /// <summary>
            /// The mapping only forwards SelectedExchangeVersion; the actual version-to-platform
            /// choice is made by GetMigrationPlatformFromExchangeVersionImport.
            /// </summary>
            internal void MapSelectedExchangeVersionToPlatform(IMemberConfigurationExpression<ExchangeImportModel, ExchangeNewVersionImport, MigrationPlatformImport> e)
            {
                e.MapFrom(source => GetMigrationPlatformFromExchangeVersionImport(source.SelectedExchangeVersion));
            }

            /// <summary>
            /// This is the inverse of MapSelectedExchangeVersionToPlatform, so a version survives a
            /// round trip only if ImportToExchangeVersion and
            /// GetMigrationPlatformFromExchangeVersionImport agree on every value.
            /// </summary>
            internal void MapPlatformImportToExchangeVersion(IMemberConfigurationExpression<ExchangeNewVersionImport, ExchangeImportModel, mireza.Common.ExchangeVersion> e)
            {
                e.MapFrom(source => ImportToExchangeVersion(source.MigrationPlatformImport));
            }

            /// <summary>
            /// This method and MapObjectType both fill a UserType member but read different source
            /// fields, ExportObjectType here and ObjectType there, so the method applied to a
            /// member decides which field wins.
            /// </summary>
            internal void MapExportObjectType(IMemberConfigurationExpression<UserConfiguration, UserModel, UserType> e)
            {
                e.MapFrom(source => source.ExportObjectType);
            }

            internal void MapObjectType(IMemberConfigurationExpression<UserConfiguration, UserModel, UserType> e)
            {
                e.MapFrom(source => source.ObjectType);
            }

            internal void MapGivenName(IMemberConfigurationExpression<UserConfiguration, UserModel, string> e)
            {
                e.MapFrom(source => source.GivenName);
            }

            internal void MapFamilyName(IMemberConfigurationExpression<UserConfiguration, UserModel, string> e)
            {
                e.MapFrom(source => source.FamilyName);
            }

            internal void MapProcessDocuments(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessDocuments);
            }

            internal void MapProcessMail(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessMail);
            }

            internal void MapProcessContacts(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessContacts);
            }

            internal void MapProcessTasks(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessTasks);
            }

            internal void MapProcessCalendar(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessCalendar);
            }

            internal void MapProcessSites(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessSites);
            }

            internal void MapProcessChannels(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessChannels);
            }

            internal void MapNodeId(IMemberConfigurationExpression<UserConfiguration, UserModel, int> e)
            {
                e.MapFrom(source => source.NodeId);
            }

            internal void MapProcessUser(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.ProcessUser);
            }

            internal void MapIsPriority(IMemberConfigurationExpression<UserConfiguration, UserModel, bool> e)
            {
                e.MapFrom(source => source.IsPriority);
            }

            /// <summary>
            /// Guarantees the MigrationItem receives a GUID-shaped identifier even when the user's
            /// NodeId is not one.
            /// </summary>
            internal void MapNodeIdOrNewGuid(IMemberConfigurationExpression<UserConfiguration, MigrationItem, string> e)
            {
                // The two-argument resolver overload is used, but only the source is consulted;
                // the destination's current value never affects the result.
                e.MapFrom<string>((UserConfiguration source, MigrationItem destination) =>
                {
                    Guid parsed;
                    // A null, empty or non-GUID NodeId such as "abc" fails TryParse and gets a
                    // fresh random GUID, so mapping the same invalid user twice yields two
                    // different identifiers.
                    if (!Guid.TryParse(source.NodeId, out parsed))
                    {
                        return Guid.NewGuid().ToString();
                    }
                    // The original text is returned rather than parsed.ToString(), so a valid GUID
                    // keeps whatever casing or brace format TryParse accepted.
                    return source.NodeId;
                });
            }

            /// <summary>
            /// The MigrationItem name and flag mappings mirror the UserModel ones above, reading
            /// the same UserConfiguration fields.
            /// </summary>
            internal void MapMigrationItemGivenName(IMemberConfigurationExpression<UserConfiguration, MigrationItem, string> e)
            {
                e.MapFrom(source => source.GivenName);
            }

            internal void MapMigrationItemFamilyName(IMemberConfigurationExpression<UserConfiguration, MigrationItem, string> e)
            {
                e.MapFrom(source => source.FamilyName);
            }

            internal void MapMigrationItemProcessUser(IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool> e)
            {
                e.MapFrom(source => source.ProcessUser);
            }

            internal void MapMigrationItemIsPriority(IMemberConfigurationExpression<UserConfiguration, MigrationItem, bool> e)
            {
                e.MapFrom(source => source.IsPriority);
            }
        }
    }
}
