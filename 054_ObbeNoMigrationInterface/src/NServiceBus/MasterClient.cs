/*
 * Turns each migration call into a bus message. Commands that expect no reply are sent with Send,
 * while state and server queries await a typed reply through SendAsync. Every instance shares one
 * lazily created static bus. It is built on first use from the configured endpoint, unless a bus
 * was injected through the constructor before that first use. Readiness-scan start and stop go
 * through the injected events publisher instead of the bus. Query calls and the item-level
 * commands wrap the send in logging and rethrow failures, while the remaining commands send
 * directly.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NServiceBus;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.Events;
using PoweredBy.MigrationInterface.Models;
using PoweredBy.MigrationInterface.NServiceBus.MigrationReadiness;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class MasterClient : IMigrationService
    {
        /// <summary>
        /// Shared by every instance. Each method reads Value, so the first call creates the bus and
        /// later calls reuse it. A Lazy built from a factory alone is thread-safe by default, so
        /// concurrent first calls still yield a single bus.
        /// </summary>
        private static readonly Lazy<IBus> Bus;
        /// <summary>
        /// Static, so the two-argument constructor replaces it for all instances. It only affects
        /// Bus if it is assigned before Bus.Value is first read. After that read, the lazy value is
        /// fixed and later assignments are ignored by every method here.
        /// </summary>
        private static IBus _bus;
        /// <summary>
        /// Set only by the two-argument constructor. With the parameterless constructor it stays
        /// null.
        /// </summary>
        private readonly IEventsPublisher _eventsPublisher;
        /// <summary>
        /// Read once in the static constructor. Only Endpoint is used, and only when the lazy
        /// factory has to build a bus itself.
        /// </summary>
        private static readonly ServiceBusConfiguration Configuration;
        private static readonly Logger Logger = LogManager.GetLogger("");

        /// <summary>
        /// Runs once before the type is first used. It only defines the factory, so no bus is
        /// created until some method reads Bus.Value.
        /// </summary>
        static MasterClient()
        {
            Configuration = ServiceBusConfiguration.GetConfiguration();
            Bus = new Lazy<IBus>(() =>
            {
                // Reuse already-created bus instance if it exists.
                if (_bus != null)
                {
                    return _bus;
                }
                // Reached only when no bus was injected before first use. Lazy caches the new bus,
                // but it is never written to _bus.
                var busFactory = new BusFactory(Configuration.Endpoint);
                return busFactory.CreateBus();
            });
        }

        /// <summary>
        /// Leaves both _bus and _eventsPublisher as they are, so calls rely on the lazily built bus
        /// and the readiness-scan methods have no publisher.
        /// </summary>
        public MasterClient()
        {
        }

        public MasterClient(IBus bus, IEventsPublisher eventsPublisher)
        {
            // The null check happens before assignment, so passing null throws and keeps any
            // earlier static bus.
            _bus = bus ?? throw new ArgumentNullException(nameof(bus));
            _eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        }
        /// <summary>
        /// The first generic argument, bool, is the awaited result. It is followed by the request
        /// and response message types.
        /// </summary>
        public async Task<bool> Start(StartMigrationRequest request)
        {
            try
            {
                Logger.Info($"MasterClient.Start");
                return await Bus.Value.SendAsync<bool, StartMigrationRequest, StartMigrationResponse>(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with a bare throw, so the caller gets the
                // original exception and stack trace. No retry happens inside this method.
                Logger.Warn(ex, $"MasterClient.Start. Error, retrying...");
                throw;
            }
            finally
            {
                // Runs after both success and failure, so every attempt ends with this log line.
                Logger.Info("MasterClient.Start: finally.");
            }
        }

        /// <summary>
        /// Wraps the item in a restart request and hands it to the bus. Nothing comes back to the
        /// caller.
        /// </summary>
        public void RestartMigrateItem(ItemToMigrate item)
        {
            try
            {
                Logger.Info($"MasterClient.RestartMigrateItem");
                Bus.Value.Send(new MasterRestartMigrationItemRequest() { Item = item });
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.RestartMigrateItem. Error, retrying...");
                throw;
            }
        }
        /// <summary>
        /// The whole batch travels as one message rather than one message per item.
        /// </summary>
        public void BulkRestartMigrationItems(BulkRestartMigrationItems items)
        {
            try
            {
                Logger.Info($"MasterClient.BulkRestartMigrationItems");
                Bus.Value.Send(new MasterBulkRestartMigrationItemsRequest() { Items = items });
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.BulkRestartMigrationItems. Error, retrying...");
                throw;
            }
        }
        public void StopMigrateItem(ItemToMigrate item)
        {
            try
            {
                Logger.Info($"MasterClient.StopMigrateItem");
                Bus.Value.Send(new MasterStopMigrationItemRequest() { Item = item });
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.StopMigrateItemt. Error, retrying...");
                throw;
            }
        }

        /// <summary>
        /// The migration id travels in the ApplicationName field, the same field the state queries
        /// use to identify a migration.
        /// </summary>
        public void Stop(string migrationId)
        {
            try
            {
                Logger.Info($"MasterClient.Stop: {migrationId}");
                Bus.Value.Send(new StopMigrationCommand() { ApplicationName = migrationId });
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.Stop. Stopped. Error, retrying...");
                throw;
            }
        }

        /// <summary>
        /// Sends an empty request and returns whatever list the reply type resolves to.
        /// </summary>
        public async Task<List<ActiveSecondaryServiceData>> GetConnectedServersAsync()
        {
            try
            {
                Logger.Debug($"MasterClient.GetConnectedServers: ");
                return await Bus.Value.SendAsync<List<ActiveSecondaryServiceData>, ConnectedServersRequest, ConnectedServersResponse>(new ConnectedServersRequest()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.GetConnectedServers: Stopped. Error");
                throw;
            }
            finally
            {
                Logger.Info("MasterClient.GetConnectedServers: finally.");
            }
        }

        /// <summary>
        /// The reply is a dictionary from a string key to a process state.
        /// </summary>
        public async Task<Dictionary<string, MigrationProcessState>> GetRunningOverallMigrations()
        {
            try
            {
                Logger.Debug("MasterClient.GetRunningOverallMigrations: Stopped");
                return await Bus.Value.SendAsync<Dictionary<string, MigrationProcessState>, RunningOverallMigrationsRequest, RunningOverallMigrationsResponse>(
                    new RunningOverallMigrationsRequest()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.GetRunningOverallMigrations: Stopped. Error");
                throw;
            }
            finally
            {
                Logger.Debug("MasterClient.GetRunningOverallMigrations: finally.");
            }
        }

        /// <summary>
        /// Has no logging or catch, so exceptions from Send reach the caller directly.
        /// isRequestForDesktop defaults to false.
        /// </summary>
        public void CreateDatabase(Guid configurationId, Guid customerId, bool isRequestForDesktop = default(bool))
        {
            Bus.Value.Send(new MasterCreateDatabaseRequest()
            {
                ConfigurationId = configurationId,
                CustomerId = customerId,
                IsRequestForDesktop = isRequestForDesktop
            });
        }

        public async Task<MigrationProcessState> GetMigrationProcessStateAsync(string applicationName)
        {
            try
            {
                Logger.Info($"MasterClient.GetMigrationProcessState: {applicationName}");
                return await Bus.Value.SendAsync<MigrationProcessState, MigrationStateRequest, MigrationStateResponse>(
                    new MigrationStateRequest() { ApplicationName = applicationName }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.GetMigrationProcessState: {applicationName}. Error");
                throw;
            }
            finally
            {
                Logger.Info($"MasterClient.GetMigrationProcessState: {applicationName}. finally.");
            }
        }

        public async Task<MigrationStateInfo> GetMigrationProcessStateInfoAsync(string applicationName)
        {
            try
            {
                Logger.Info($"MasterClient.GetMigrationProcessStateInfoAsync: {applicationName}");
                return await Bus.Value.SendAsync<MigrationStateInfo, MigrationProcessStateInfoRequest, MigrationProcessStateInfoResponse>(
                    new MigrationProcessStateInfoRequest { ApplicationName = applicationName }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"MasterClient.GetMigrationProcessStateInfoAsync: {applicationName}. Error");
                throw;
            }
            finally
            {
                Logger.Info($"MasterClient.GetMigrationProcessStateInfoAsync: {applicationName}. finally.");
            }
        }

        /// <summary>
        /// The json string is forwarded as given, together with the ids and admin email.
        /// </summary>
        public void OAuth2Save(Guid customerId, Guid configurationId, string adminEmail, string json)
        {
            Bus.Value.Send(new MasterSaveOAuth2Box() { Json = json, ConfigurationId = configurationId, CustomerId = customerId, AdminEmail = adminEmail });
        }

        /// <summary>
        /// The token identifier and json are forwarded as given inside the message.
        /// </summary>
        public void SaveMicrosoftGraphTokens(Guid customerId, Guid configurationId, string tokenIdentifier, string json)
        {
            Bus.Value.Send(new MasterSaveMicrosoftGraph() { ConfigurationId = configurationId, CustomerId = customerId, TokenIdentifier = tokenIdentifier, Json = json });
        }

        public void SaveMicrosoftGraphDeviceFlowData(Guid customerId, Guid configurationId, string json)
        {
            Bus.Value.Send(new MasterSaveMicrosoftGraphDeviceFlowData() { ConfigurationId = configurationId, CustomerId = customerId, Json = json });
        }

        public void ScheduleMigration(Guid configurationId)
        {
            Bus.Value.Send(new ScheduleMigrationRequest() { ConfigurationId = configurationId });
        }

        /// <summary>
        /// Both the schedule type and the configuration id go into the cancel request.
        /// </summary>
        public void CancelScheduleMigration(ScheduleType scheduleType, Guid configurationId)
        {
            Bus.Value.Send(new CancelScheduleMigrationRequest() { ConfigurationId = configurationId, ScheduleType = scheduleType });
        }

        public void GenerateReportProcessingMigration(Guid configurationId, string migrationItemId)
        {
            Bus.Value.Send(new GenerateReportProcessingMigrationRequest() { ConfigurationId = configurationId, MigrationItemId = migrationItemId });
        }

        /// <summary>
        /// Sends the caller-built command object itself, not a new wrapper message.
        /// </summary>
        public void ExportMigrationHistoryFromRedisToSqlite(ExportMigrationHistoryCommand command)
        {
            Bus.Value.Send(command);
        }

        /// <summary>
        /// Unlike the other queries, the entry is logged at Trace level and failures at Error
        /// level.
        /// </summary>
        public async Task<ExportMigrationHistoryFromRedisToSqliteState> CheckExportMigrationHistoryStateAsync()
        {
            try
            {
                Logger.Trace("SendAsync -> CheckExportMigrationHistoryStateAsync");
                return await Bus.Value.SendAsync<ExportMigrationHistoryFromRedisToSqliteState, CheckExportMigrationHistoryStateMessage, CheckExportMigrationHistoryStateResponse>(
                    new CheckExportMigrationHistoryStateMessage());
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"MasterClient.CheckExportMigrationHistoryState error");
                throw;
            }
            finally
            {
                Logger.Info("MasterClient.CheckExportMigrationHistoryState: finally.");
            }
        }

        /// <summary>
        /// Has no finally block, so a successful reply produces no closing log line.
        /// </summary>
        public async Task<MigrationStateInfoExtended> GetMigrationProcessStateInfoExtendedAsync(string applicationName)
        {
            try
            {
                Logger.Debug($"{nameof(MasterClient)}.Sending MigrationStateInfoExtendedRequest: {applicationName}");
                return await Bus.Value.SendAsync<MigrationStateInfoExtended, MigrationStateInfoExtendedRequest, MigrationStateInfoExtendedResponse>(
                        new MigrationStateInfoExtendedRequest() { ApplicationName = applicationName }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    ex, $"StatusPage.GetMigrationProcessStateInfoExtended error");
                throw;
            }
        }

        /// <summary>
        /// The caller's request object is sent unchanged.
        /// </summary>
        public void StartReporting(EnvironmentScanRequest request)
        {
            Bus.Value.Send(request);
        }

        public void StopReporting(Guid configurationId)
        {
            Bus.Value.Send(new StopEnvironmentScanRequest()
            {
                ConfigurationId = configurationId
            });
        }

        /// <summary>
        /// The only blocking request/reply call here: the thread waits until Send returns. It
        /// passes the fixed value 600000 as an extra argument to that overload.
        /// </summary>
        public EnvironmentMigrationScanStatusModel GetEnvironmentScanState()
        {
            try
            {
                return Bus.Value.Send<EnvironmentMigrationScanStatusModel, GetEnvironmentScanStatusRequest,
                    EnvironmentScanStatusResponse>(new GetEnvironmentScanStatusRequest(), 600000);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"StatusPage.GetCategories error");
                throw;
            }
            finally
            {
                Logger.Info("StatusPage.GetCategories: finally.");
            }
        }

        /// <summary>
        /// Goes through the events publisher, not the bus. It needs an instance built with the
        /// two-argument constructor, because _eventsPublisher is otherwise null.
        /// </summary>
        public void StartMigrationReadinessScan(StartMigrationReadinessScan options)
        {
            _eventsPublisher.PublishStartMigrationReadinessScan(options);
        }

        public void StopMigrationReadinessScan(StopMigrationReadinessScan options)
        {
            _eventsPublisher.PublishStopMigrationReadinessScan(options);
        }

        /// <summary>
        /// Sends the options object itself as the message.
        /// </summary>
        public void StartOfficeCoExistenceProcess(StartOfficeCoExistence options)
        {
            Bus.Value.Send(options);
        }

        public void StopOfficeCoExistenceProcess(StopOfficeCoExistence options)
        {
            Bus.Value.Send(options);
        }
    }
}
