/*
 * Serves the web API for managing platform connections. It reads one stored connection as a view
 * model, deletes a connection (for CSV-based export platforms, the stored connection file goes
 * first), and builds grouped lists of selectable platforms from attributes on the migration
 * platform enums. It also lists a connection's batch configurations with live migration state from
 * the primary migration service, and clears cached Dropbox tokens through the tools service. Every
 * action follows one pattern: on success it publishes a customer notification and returns it, and
 * on any exception it logs, audits with an action-specific context and returns a generic error
 * response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Messaging.Extensions;
using MelveVia.Grpc.Common.MessagingModels;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Extensions;
using mireza.Common;
using mireza.Common.Configs;
using mireza.Common.Extensions;
using mireza.Common.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.Attributes;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Utils;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Utils;
using PoweredBy.Domain;
using PoweredBy.Domain.Interfaces;
using NLog;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Every action needs an authenticated caller. Each action also carries its own user-level
    /// authorization attribute and an audit key, so both apply per request on top of this
    /// class-wide check.
    /// </summary>
    [Authorize]
    public class ConnectionsManagementController : BaseApiController
    {
        /// <summary>
        /// Static, so all controller instances and requests share this one logger under the name
        /// given here.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger( "TestElasticSearchClusterStatusController" );

        /// <summary>The name of the method that reads it, for the trace lines.</summary>
        private static string CurrentMethodName
        {
            // NoInlining keeps the getter in its own stack frame, so StackFrame(1) is the method
            // that read the property. If the getter were inlined, frame 1 would be one level too
            // high and the trace lines would name the wrong method. If the frame has no method,
            // the name is null.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => new System.Diagnostics.StackFrame(1).GetMethod()?.Name;
        }
        /// <summary>
        /// Filled once in the constructor and never reassigned, so every action on this instance
        /// shares the same collaborators.
        /// </summary>
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IConfigurationRepository _configRepository;
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly IPlatformConnectionFileRepository _connectionFileRepository;
        private readonly Dictionary<string, Func<ConnectionsBaseModel, object>> _convertDictionary;
        private readonly IToolsService _toolsService;
        private readonly IServiceCaller _serviceCaller;
        private readonly ICacheProvider _cacheProvider;
        private readonly IEmailNotificationsManager _emailNotificationsManager;
        private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
        private readonly IAvailableHostedPlatformRepository _availableHostedPlatformRepository;
        private readonly IFeaturesConfiguration _featuresConfiguration;

        /// <summary>
        /// The base constructor receives the shared dependencies first, then the collaborators are
        /// checked and stored. The two gRPC clients are built here from the factory rather than
        /// injected directly.
        /// </summary>
        public ConnectionsManagementController(
            ICommonWebDependencies dependencies,
            IGrpcClientsFactory grpcClientsFactory,
            ICacheProvider cacheProvider,
            IServiceCaller serviceCaller,
            IConfigurationRepository configurationRepository,
            IPlatformConnectionRepository connectionRepository,
            IPlatformConnectionFileRepository connectionFileRepository,
            IEmailNotificationsManager emailNotificationManager,
            IAvailableHostedPlatformRepository availableHostedPlatformRepository)
            : base( dependencies )
        {
            // Each required collaborator is null-checked before any client is built or field
            // assigned, so a missing registration fails when the controller is constructed, not on
            // the first request that needs it.
            if( connectionRepository == null )
            {
                throw new ArgumentNullException( "connectionRepository" );
            }

            if( connectionFileRepository == null )
            {
                throw new ArgumentNullException( "connectionFileRepository" );
            }

            if( cacheProvider == null )
            {
                throw new ArgumentNullException( "CacheProvider" );
            }

            if( serviceCaller == null )
            {
                throw new ArgumentNullException( "serviceCaller" );
            }

            if( emailNotificationManager == null )
            {
                throw new ArgumentNullException( "emailNotificationManager must not be null!" );
            }

            if( availableHostedPlatformRepository == null )
            {
                throw new ArgumentNullException( nameof( availableHostedPlatformRepository ) + " must be not null!" );
            }

            if( grpcClientsFactory == null )
            {
                throw new ArgumentNullException( nameof( grpcClientsFactory ) );
            }

            _configurationProvider = dependencies.ConfigurationProvider;
            // The tools client is built once per controller instance. ClearConnectionDropboxToken
            // then reuses it for its service call.
            _toolsService = grpcClientsFactory.BuildToolsClientService();

            _cacheProvider = cacheProvider;
            _serviceCaller = serviceCaller;


            _configRepository = configurationRepository;
            _emailNotificationsManager = emailNotificationManager;
            _connectionRepository = connectionRepository;
            // The migration client is built once per controller instance.
            // GetBatchConfigurationsForConnection awaits it for the running migrations.
            _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
            _connectionFileRepository = connectionFileRepository;
            _availableHostedPlatformRepository = availableHostedPlatformRepository;
            _featuresConfiguration = Dependencies.FeaturesConfiguration;

            // Created empty here.
            _convertDictionary = new Dictionary<string, Func<ConnectionsBaseModel, object>>();
        }


        /// <summary>
        /// Keeps only entries of the requested connection type, orders them by Platform and then by
        /// Name, and maps the ordered sequence to models of type T. For example, export entries
        /// (2,"b"), (1,"z"), (2,"a") come out as (1,"z"), (2,"a"), (2,"b"). When nothing matches, a
        /// new empty list is returned and the mapper is not called.
        /// </summary>
        private List<T> ProcessConnections<T>( IEnumerable<PlatformConnectionEntry> connections,
            PlatformConnectionType platformConnectionType )
            where T : ConnectionsBaseModel
        {
            var result = connections
                .Where( e => e.ConnectionType == platformConnectionType )
                .OrderBy( e => e.Platform )
                .ThenBy( ex => ex.Name );

            // Any() runs the deferred query once to test for matches, and the mapper runs it again
            // to produce the list.
            return result.Any()
                ? _dependencies.Mapper.Map<List<T>>( result )
                : new List<T>();
        }


        /// <summary>
        /// Gets Connection Model from Database
        /// </summary>
        /// <param name="id">Instance Id</param>
        /// <returns>connection model</returns>
        [HttpGet]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Get_Connection_Model_Action" )]
        public NotificationActionResult<ConnectionsBaseModel> GetConnectionModel( int id )
        {
            try
            {
                // The whole connection record is loaded by its database id and then mapped to the
                // base view model.
                var connection = _connectionRepository.GetById( id );
                var connectionViewModel = _dependencies.Mapper.Map<ConnectionsBaseModel>( connection );
                return CreateSuccessResponse( connectionViewModel );
            }
            catch( Exception ex )
            {
                // This is the shared failure path for all actions here. The logger gets the full
                // exception, the audit manager records it under an action-specific context, and
                // the client gets only the generic server error title and message keys.
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        PoweredBy.Common.Resources.Strings.GetConnectionModelContext,
                        ex );

                return CreateErrorResponse<ConnectionsBaseModel>(
                    ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }


        /// <summary>
        /// POST: handles new platform add
        /// </summary>
        /// <param name="connection">the platform connection model</param>
        /// <returns>action result</returns>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Add_Connection_Action" )]
        public NotificationActionResult AddConnection( [FromBody] ConnectionsBaseModel connection )
        {
            
            try
            {
                // Builds the success popup from the posted Domain and the current configuration
                // name, and publishes it to the customer. A null body makes connection.Domain
                // throw, and the catch below turns that into the generic server error.
                var message = PublishCustomerInfoNotification(
                    NotificationMessage.Create(@"Connection_Add_Success_Popup_Title"),
                    NotificationMessage.Create(@"Connection_Add_Success_Popup_Text",
                        connection.Domain,
                        Dependencies.ConfigurationProvider.CurrentConfigurationName),
                    MetaType.None);

                // The published notification is returned to the client as the payload.
                return CreateSuccessResponse( message );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.AddConnectionContext,
                        ex );

                return CreateErrorResponse( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }


        /// <summary>
        /// POST: handles platform update
        /// </summary>
        /// <param name="connection">the platform connection model</param>
        /// <returns>action result</returns>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Update_Connection_Action" )]
        public NotificationActionResult UpdateConnection( [FromBody] ConnectionsBaseModel connection )
        {
            try
            {
                // Same flow as AddConnection, but with the update title and text keys. The popup
                // text takes the posted Domain and the current configuration name.
                var message = PublishCustomerInfoNotification(
                    NotificationMessage.Create(@"Connection_Update_Success_Popup_Title"),
                    NotificationMessage.Create(@"Connection_Update_Success_Popup_Text",
                        connection.Domain,
                        Dependencies.ConfigurationProvider.CurrentConfigurationName),
                    MetaType.None);

                return CreateSuccessResponse( message );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.UpdateConnectionContext,
                        ex );

                return CreateErrorResponse( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }


        /// <summary>
        /// POST: handles platform delete
        /// </summary>
        /// <param name="id">the platform to delete</param>
        /// <returns>action result</returns>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Delete_Connection_Action" )]
        public NotificationActionResult DeleteConnections( [FromBody] int id )
        {
            try
            {
                // The connection is loaded before anything is deleted so its name is still
                // available for the success popup after the row is gone.
                var connection = _connectionRepository.GetById( id );
                var connectionName = connection.Name;

                // Only connections that IsCsvBasedPlatform accepts can own a stored connection
                // file. For all others the file lookup is skipped entirely.
                if (IsCsvBasedPlatform(connection.ConnectionType, connection.Platform))
                {
                    // The file is looked up by connection id and the current instance id. A null
                    // result means there is no file to remove, and deletion of the connection goes
                    // ahead.
                    var connectionFiles = _connectionFileRepository.GetConnectionFileByConnectionId(id, InstanceHelper.GetInstanceId());
                    if (connectionFiles != null)
                    {
                        // Deletes the file row by its own Id, not by the connection id, and does
                        // this before the connection row is removed.
                        _connectionFileRepository.Delete(connectionFiles.Id);
                    }
                }

                // Runs whether or not a file existed. If any earlier step throws, this line is
                // never reached and the connection stays.
                _connectionRepository.Delete( id );

                var message = PublishCustomerInfoNotification(
                    NotificationMessage.Create( "Connection_Delete_Success_Popup_Title" ),
                    NotificationMessage.Create( "Connection_Delete_Success_Popup_Text", connectionName ),
                    MetaType.None );

                return CreateSuccessResponse( message );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.DeleteConnectionContext,
                        ex );

                return CreateErrorResponse( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }

        /// <summary>
        /// Check if the connection platform is CSV based
        /// </summary>
        private bool IsCsvBasedPlatform(PlatformConnectionType connectionType, int platform)
        {
            // The platform int is cast to the export enum only for export connections. Every other
            // connection type, and every export value not listed in the switch, returns false. For
            // those, DeleteConnections skips the file cleanup.
            if (connectionType == PlatformConnectionType.Export)
            {
                switch ((MigrationPlatformExport)platform)
                {
                    // the forum exports read from CSV files; of HCS, Jive (Grouphare/Classic/Cloud),
                    // SocialXDrupal, Lithium and CSVGenericForum the engine has JiveForums only
                    case MigrationPlatformExport.JiveForums:
                        return true;
                }
            }
            // the CSV-based imports (Jive Classic/Cloud/Grouphare/SE, Lithium) are no
            // MigrationPlatformImport of the engine, so no import connection has a connection file

            return false;
        }


        /// <summary>
        /// POST: create a new platform connection
        /// </summary>
        /// <param name="model">the platform connection model</param>
        /// <returns>action result</returns>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Create_Connection_Action" )]
        public NotificationActionResult CreateConnection( [FromBody] ConnectionsBaseModel model )
        {
            // Returns a success response with no notification attached. The catch only handles
            // failures from building that response.
            try
            {
                return CreateSuccessResponse();
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.CreateConnectionContext,
                        ex );

                return CreateErrorResponse( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }


        /// <summary>
        /// Exports the connections from a csv file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>exported connections count</returns>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Export_Connection_Action" )]
        public NotificationActionResult ExportConnectionsFromFile( [FromBody] string fileName )
        {
            
            try
            {
                // Publishes a success popup whose text arguments are only the current
                // configuration name. It reuses the update text key, and the result goes back as
                // the response payload.
                var infoData = PublishCustomerInfoNotification(
                    NotificationMessage.Create( "Action_Success_Title" ),
                    NotificationMessage.Create( "Connection_Update_Success_Popup_Text", Dependencies.ConfigurationProvider.CurrentConfigurationName ),
                    MetaType.None );
                       
                return CreateSuccessResponse( infoData );
            }
            catch( InvalidDataException ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.ExportConnectionContext,
                        ex );

                // Unlike the other error paths, this one resolves the localized text here and
                // passes that text as both the title and the message.
                var errorTitle = Dependencies.LocalizationProvider.Get( "Connection_Import_Invalid_File_Title" );
                return CreateErrorResponse( errorTitle, errorTitle );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.ExportConnectionContext,
                        ex );

                return CreateErrorResponse( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }

        /// <summary>
        /// Gets the platform list.
        /// </summary>
        /// <param name="connectionType">Type of the platform connection.</param>
        [HttpGet]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Get_Platform_List_Action" )]
        public NotificationActionResult<AvailablePlatformListModel> GetPlatformList( string connectionType )
        {
            try
            {
                var result = new AvailablePlatformListModel();
                // Enum.TryParse matches member names (case-sensitive with this overload) and also
                // accepts numeric strings. A name that does not match throws a
                // ConfigurationException, which the catch below turns into the generic error. A
                // numeric string such as "42" parses even if it names no member, and then
                // GetPlatformListOld throws ArgumentOutOfRangeException, which ends in the same
                // generic error.
                if( !Enum.TryParse<PlatformConnectionType>( connectionType, out var platformType ) )
                {
                    throw new ConfigurationException( "Invalid connection type: " + connectionType );
                }

                // This list is built only from the enum attributes and is not narrowed by the
                // customer's available hosted platforms.
                var groups = GetPlatformListOld( platformType );
                result.PlatformConnectionType = platformType;
                result.Items = groups;
                return CreateSuccessResponse( result );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.GetPlatformListContext,
                        ex );

                return CreateErrorResponse<AvailablePlatformListModel>( ServerErrorTitleKey,
                    ServerErrorMessageKey );
            }
        }


        /// <summary>
        /// Filters the platform items by available platform ids.
        /// </summary>
        /// <param name="platformItems">The platform items.</param>
        /// <param name="availablePlatforms">The available platforms.</param>
        /// <returns>Returns multable list of filtered <see cref="PlatformItem"/>.</returns>
        private IEnumerable<PlatformItem> FilterPlatformItemsByAvailablePlatformIds( IEnumerable<PlatformItem> platformItems, IEnumerable<AvailableHostedPlatformEntry> availablePlatforms )
        {
            // Keeps an item when any available entry has a PlatformId equal to the item's Id,
            // which is the enum value. Input order is preserved. Duplicate available entries never
            // add an item twice, and an empty available list gives an empty result. Each item
            // scans the whole available list.
            var resultPlatformItems = new List<PlatformItem>();
            foreach( var platformItem in platformItems )
            {
                if( availablePlatforms.Any( e => e.PlatformId == platformItem.Id ) )
                {
                    resultPlatformItems.Add( platformItem );
                }
            }

            return resultPlatformItems;
        }

        /// <summary>
        /// Builds the candidate items for the connection type, then keeps only those the current
        /// customer has as available hosted platforms of the matching type, then groups them by
        /// PlatformGroup. Any type other than Import takes the export list and the export filter.
        /// </summary>
        private IEnumerable<PlatformGroup> GetPlatformsForConnectionType( PlatformConnectionType connectionType )
        {
            var result = new List<PlatformGroup>();
            var platformItems
                = connectionType == PlatformConnectionType.Import
                  ? GetImportPlatformList( connectionType )
                  : GetExportPlatformList();

            // All of the customer's available platforms are fetched in one call and split by
            // connection type in memory below.
            var availablePlatformsByConnectionType = _availableHostedPlatformRepository.GetByCustomerId( _dependencies.UserContext.CustomerId );

            _logger.Trace( $"{CurrentMethodName}. ConnectionType {connectionType} of platform list for customerId {_dependencies.UserContext.CustomerId}. Length of platforms: {availablePlatformsByConnectionType.Count()}" );
            //Filter available platforms by connectionType PlatformConnectionType.Import

            if( connectionType == PlatformConnectionType.Import )
            {
                // Only Import entries are used here, so a platform the customer has available only
                // for export is dropped from the import list.
                var importPlatform = availablePlatformsByConnectionType.Where(e => e.ConnectionType == PlatformConnectionType.Import);
                _logger.Trace( $"{CurrentMethodName}. Filtered available Platform list for the Connection Type Import has the length {importPlatform.Count()}" );
                platformItems = FilterPlatformItemsByAvailablePlatformIds(platformItems, importPlatform);
            }
            else
            {
                //PlatformConnectionType.Export
                var exportPlatforms = availablePlatformsByConnectionType.Where(e => e.ConnectionType == PlatformConnectionType.Export);
                _logger.Trace($"{CurrentMethodName}. Filtered available Platform list for the Connection Type Export has the length {exportPlatforms.Count()}");
                platformItems = FilterPlatformItemsByAvailablePlatformIds(platformItems, exportPlatforms);
            }

            _logger.Trace($"{CurrentMethodName}. Filtered Platform list has the length {platformItems.Count()}");

            // GroupBy yields groups in the order their keys first appear in the filtered items,
            // and items keep their order inside each group. No SortOrder ordering is applied here.
            foreach (var group in platformItems.GroupBy(to => to.PlatformGroup))
            {
                if (group.Any())
                {
                    _logger.Trace($"{CurrentMethodName}. Add to Platform Group: '{group.Key}' the platform items: {string.Join(",", group.Select(e => e.Name))}");
                    var platformGroup = new PlatformGroup
                    {
                        PlatformName = group.Key,
                        PlatformItems = group.ToList()
                    };

                    result.Add(platformGroup);

                }
                else
                {
                    _logger.Trace($"{CurrentMethodName}. No Platform Items in the  Platform List for Group");
                }

            }

            // Logs how many groups were produced, not how many items.
            _logger.Info($"{CurrentMethodName}. ConnectionType {connectionType}. ConfigurationList has the length {result.Count}");
            return result;
        }

        /// <summary>
        /// Получает конфигурации для подключения
        /// </summary>
        /// <param name="connectionId">id подключения</param>
        /// <returns>Модель с конфигурациями</returns>
        [HttpGet]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction("Audit_Get_BatchConfigs_For_Connection_Action")]
        public async Task<NotificationActionResult<List<ConnectionBatchModel>>> GetBatchConfigurationsForConnection(
            int connectionId, PlatformConnectionType connectionType)
        {
            try
            {
                // When the connection has no configurations, the empty list is returned and the
                // migration service is never called.
                var result = new List<ConnectionBatchModel>();
                var configs = _configRepository.GetConfigsByConnectionId(connectionId, connectionType).ToList();
                if (!configs.IsNullOrEmpty())
                {
                    // Every configuration starts in state None. It changes only if the
                    // running-migrations map has an entry for it.
                    result = configs.Select(e => new ConnectionBatchModel
                    {
                        Id = e.Id,
                        Name = e.Name,
                        MigrationState = MigrationProcessState.None
                    }).ToList();

                    // The service call is awaited only when there are configurations. A failure
                    // here goes to the catch and returns the generic error, not a partial list.
                    var inProgress = await _primaryMigrationServiceClient.GetRunningOverallMigrations();
                    if (!inProgress.IsNullOrEmpty())
                    {
                        foreach (var connection in result)
                        {
                            // The running-migrations map is keyed by the configuration id as a
                            // string. For example, configurations 7 and 9 with running {"9": state
                            // X} give 7 → None and 9 → X.
                            if (inProgress.TryGetValue(connection.Id.ToString(), out var state))
                            {
                                connection.MigrationState = state;
                            }
                        }
                    }
                }

                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Dependencies.AuditManager.AuditError(
                    AuditConstants.GetBatchConfigsForConnectionContext,
                    ex);

                return CreateErrorResponse<List<ConnectionBatchModel>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Clears cached items for connections with type 'dropbox'
        /// </summary>
        /// <param name="connectionId">Database id of the connection.</param>
        [HttpPost]
        [AuthorizeAction( AccessLevel.User )]
        [AuditAction( "Audit_Connection_Clear_Cached_Dropbox_Tokens_Action" )]
        public NotificationActionResult<bool> ClearConnectionDropboxToken( [FromBody] int connectionId )
        {
            try
            {
                // The request carries the current user context and the connection id. SendMessage
                // wraps the tools-service call and returns a result set with a Success flag and a
                // Status.
                var request = MigrationRequestHelper.BuildClearConnectionDropboxTokensRequest( _dependencies.UserContext, connectionId );
                var resultSet = _serviceCaller.SendMessage( () => _toolsService.ClearConnectionDropboxTokens( request ) );
                // The connection is loaded only after the tokens were cleared, to name it in the
                // popup. If this lookup throws, the tokens stay cleared but the client still gets
                // the generic error.
                var connection = _dependencies.PlatformConnectionRepository.GetById( connectionId );
                INotification message;
                // A failed result does not throw. It logs Status.Message as a warning and
                // publishes a user warning instead of the success popup.
                if( resultSet.Success )
                {
                    message = PublishCustomerInfoNotification(
                        NotificationMessage.Create( "Action_Success_Title" ),
                        NotificationMessage.Create( "Connection_Clear_Dropbox_Token_Success_Text", connection.Name ),
                        MetaType.None );
                }
                else
                {
                    _logger.Warn( "Error while clearing connection dropbox tokens. Error message: {0}", resultSet.Status.Message );
                    message = PublishUserWarningNotification(
                        NotificationMessage.Create( "Action_Error_Title" ),
                        NotificationMessage.Create( "Connection_Clear_Dropbox_Token_Warning_Text", connection.Name ) );
                }

                // The client receives true on both branches. Whether the clear succeeded is
                // conveyed only by the attached notification.
                return CreateSuccessResponse( true, message );
            }
            catch( ServiceCommunicationException serviceEx )
            {
                _logger.Error( serviceEx, "Error while trying to clear connection dropbox tokens." );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.ClearConnectionDropboxTokenContext,
                        serviceEx );

                return CreateErrorResponse<bool>( ServerErrorTitleKey, ServiceCommunicationErrorMessageKey );
            }
            catch( Exception ex )
            {
                _logger.Error( ex );
                Dependencies.AuditManager.AuditError(
                        AuditConstants.ClearConnectionDropboxTokenContext,
                        ex );

                return CreateErrorResponse<bool>( ServerErrorTitleKey, ServerErrorMessageKey );
            }
        }
        
        /// <summary>
        /// Picks the candidate items for the connection type, sorts them by SortOrder and groups
        /// them by PlatformGroup. GroupBy keeps source order, so items inside a group are sorted,
        /// and groups are ordered by their lowest-SortOrder item. For example, A(X,3), B(Y,1),
        /// C(X,2) sort to B, C, A and give the groups Y[B] and X[C, A].
        /// </summary>
        private IEnumerable<PlatformGroup> GetPlatformListOld( PlatformConnectionType connectionType )
        {
            var result = new List<PlatformGroup>();
            IEnumerable<PlatformItem> platformItems;
            switch( connectionType )
            {
                case PlatformConnectionType.Export:
                    platformItems = GetExportPlatformList();
                    break;

                case PlatformConnectionType.Import:
                // SiteStructureImport shares the import branch. GetImportPlatformList returns no
                // items for it, so its result is an empty group list.
                case PlatformConnectionType.SiteStructureImport:
                    platformItems = GetImportPlatformList( connectionType );
                    break;

                default:
                    // Any other connection type throws. In GetPlatformList this ends as the
                    // generic server error.
                    throw new ArgumentOutOfRangeException( nameof( connectionType ), connectionType, null );
            }

            foreach( var group in platformItems.OrderBy( e => e.SortOrder ).GroupBy( e => e.PlatformGroup ) )
            {
                var platformGroup = new PlatformGroup
                {
                    PlatformName = group.Key,
                    PlatformItems = group.ToList()
                };

                result.Add( platformGroup );
            }

            return result;
        }

        private IEnumerable<PlatformItem> GetExportPlatformList()
        {
            var result = new List<PlatformItem>();
            var platforms = Enum.GetValues( typeof( MigrationPlatformExport ) );
            // Read once before the loop, so every value in this call sees the same flag.
            var featureDummyPlatformEnabled = _featuresConfiguration.FeatureDummyPlatformEnabled;
            foreach( var item in platforms )
            {
                // The enum value 999 is listed only when FeatureDummyPlatformEnabled is set. All
                // other values pass this check unconditionally.
                if( (int)(MigrationPlatformExport)item != 999 || featureDummyPlatformEnabled )
                {
                    // Only enum values with a PlatformGroupAttribute that has a non-empty
                    // ProductGroup become items. Values without one never appear in any platform
                    // list.
                    var connectionAttribute = AttributesHelper.ReadEnumAttribute<PlatformGroupAttribute>( (MigrationPlatformExport)item );
                    if( connectionAttribute != null && !string.IsNullOrEmpty( connectionAttribute.ProductGroup ) )
                    {
                        // The icon attribute is optional. Without it, ImageUrl stays null, while
                        // the item is still listed.
                        var iconAttribute = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>( (MigrationPlatformExport)item );
                        var platformItem = new PlatformItem
                        {
                            Id = (int)item,
                            Name = connectionAttribute.Description,
                            ImageUrl = iconAttribute?.IconUrl,
                            PlatformGroup = connectionAttribute.ProductGroup,
                            PlatformRoute = connectionAttribute.PlatformRoute,
                            PlatformIds = connectionAttribute.PlatformIds,
                            SortOrder = connectionAttribute.SortOrder
                        };

                        result.Add( platformItem );
                    }
                }
            }

            return result;
        }

        private IEnumerable<PlatformItem> GetImportPlatformList( PlatformConnectionType connectionType )
        {
            var result = new List<PlatformItem>();

            //Дополнительный источник для компонента переноса разделов
            var platforms = connectionType == PlatformConnectionType.SiteStructureImport
                ? Array.Empty<MigrationPlatformImport>() // Jive Classic and Jive Cloud: no MigrationPlatformImport of the engine
                : Enum.GetValues(typeof(MigrationPlatformImport));

            // The enum values come back boxed as object, so each one is turned back into its name
            // for the attribute lookup and unboxed for the Id and icon.
            foreach( var item in platforms )
            {
                var itemName = item.ToString();

                // The attribute is read from the enum field found by the value's name, not through
                // AttributesHelper as on the export side. A field without the attribute gives
                // null, and the value is then skipped.
                var connectionAttribute =
                    (PlatformGroupAttribute)Attribute.GetCustomAttribute(
                        typeof(MigrationPlatformImport).GetField(itemName),
                        typeof(PlatformGroupAttribute));

                if( connectionAttribute != null && !string.IsNullOrEmpty( connectionAttribute.ProductGroup ) )
                {
                    // Same optional icon rule as the export list: a missing icon attribute leaves
                    // ImageUrl null.
                    var iconAttribute = AttributesHelper.ReadEnumAttribute<PlatformIconAttribute>( (MigrationPlatformImport)item );
                    var platformItem = new PlatformItem
                    {
                        Id = (int)item,
                        Name = connectionAttribute.Description,
                        ImageUrl = iconAttribute?.IconUrl,
                        PlatformGroup = connectionAttribute.ProductGroup,
                        PlatformRoute = connectionAttribute.PlatformRoute,
                        PlatformIds = connectionAttribute.PlatformIds,
                        SortOrder = connectionAttribute.SortOrder
                    };

                    result.Add( platformItem );
                }
            }

            return result;
        }
    }
}
