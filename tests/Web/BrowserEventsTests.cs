using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services;

namespace Tests.Web
{
    /// <summary>
    /// X16: the services' events reach the portal. A service publishes through the IWebServiceClient
    /// that IGrpcClientsFactory builds; the portal's gRPC server (GrpcWebServiceFactory, port
    /// WebServicePort on 127.0.0.1) hands each event to the portal's IWebEventsToBrowser.
    /// </summary>
    public class BrowserEventsTests
    {
        /// <summary>The portal's browser side: records what reaches it.</summary>
        private sealed class RecordingBrowser : IWebEventsToBrowser
        {
            public readonly List<object> Seen = new List<object>();
            private Task Add(object e) { lock (Seen) Seen.Add(e); return Task.CompletedTask; }
            public Task OnMigrationStateChanged(OverallMigrationStateInfo e) => Add(e);
            public Task OnNewNotification(NewNotificationInfo notification) => Add(notification);
            public Task OnSlavesUpdated() => Add("slaves");
            public Task OnGenerateReportCompleted(GenerateReportCompletedInfo info) => Add(info);
            public Task OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info) => Add(info);
            public Task OnProjectRenamed(string projectName) => Add(projectName);
            public Task OnProjectDeleted() => Add("deleted");
            public Task OnLicenseApplied(bool licenseIsValid, string licenseMessage) => Add(licenseMessage);
            public Task OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info) => Add(info);
            public Task OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info) => Add(info);
            public Task OnPowerShellStopped(PowerShellEventResult request) => Add(request);
            public Task OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted) => Add(archivedProjectDeleted);
            public Task OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult) => Add(eventResult);
            public Task OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult) => Add(eventResult);
            public Task OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult) => Add(eventResult);
            public Task OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult) => Add(eventResult);
            public Task OnEnvScanReportUploadCompleted(EnvScanReportUploadCompletedEventArgs eventResult) => Add(eventResult);
        }

        [Fact]
        public async Task ServiceEventsReachThePortalsBrowserSide()
        {
            var ports = new GrpcServicePortsConfig { WebServicePort = Tests.Grpc.GrpcChannelTests.FreePort() };
            var browser = new RecordingBrowser();
            var server = new GrpcWebServiceFactory(new Lazy<IWebEventsToBrowser>(() => browser), ports).BuildGrpcWebService();
            server.Start();
            try
            {
                var client = new GrpcClientsFactory(ports: ports).BuildWebServiceClient();
                var configurationId = Guid.NewGuid();
                var userId = Guid.NewGuid();

                await client.PublishOverallStateChanged(new OverallMigrationStateInfo { ConfigurationId = configurationId, MigrationId = "migration-1", State = MigrationProcessState.Running });
                await client.PublishMigrationReadinessCompleted(new PublishCompleteMigrationReadinessScanRequest { Id = "scan-1", ConfigurationId = configurationId, UserId = userId });
                await client.PublishSecondaryMigrationServicesUpdated();

                Assert.Equal(3, browser.Seen.Count);
                var state = Assert.IsType<OverallMigrationStateInfo>(browser.Seen[0]);
                Assert.Equal(("migration-1", MigrationProcessState.Running, configurationId), (state.MigrationId, state.State, state.ConfigurationId));
                var readiness = Assert.IsType<MigrationReadinessEventResult>(browser.Seen[1]);
                Assert.Equal(("scan-1", configurationId, userId), (readiness.EventId, readiness.ConfigurationId, readiness.UserId));
                Assert.Equal("slaves", browser.Seen[2]);
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// X16: a user has the portal open in two tabs of one session (two hub connections, WebEventsHub) and
        /// closes one; a notification for the user still reaches the other tab (WebEventsToBrowser).
        /// </summary>
        [Fact]
        public void NotificationReachesTheTabLeftOpenWhenAnotherTabOfTheSessionCloses()
        {
            var user = new PoweredBy.Common.User.UserInfo("anna", new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid(), SessionId = Guid.NewGuid() });
            var web = Type.GetType("System.Web.HttpContext, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a").Assembly;
            var ticket = Activator.CreateInstance(web.GetType("System.Web.Security.FormsAuthenticationTicket"), 1, "anna", DateTime.Now, DateTime.Now.AddHours(1), false, Newtonsoft.Json.JsonConvert.SerializeObject(user));
            var principal = new System.Security.Principal.GenericPrincipal((System.Security.Principal.IIdentity)Activator.CreateInstance(web.GetType("System.Web.Security.FormsIdentity"), ticket), new string[0]);
            var tabs = new[] { "tab1-" + Guid.NewGuid(), "tab2-" + Guid.NewGuid() };
            foreach (var tab in tabs)
            {
                Microsoft.AspNet.SignalR.MessageStore.Open(tab);
                new PoweredBy.Web.SignalR.WebEventsHub { Context = new Microsoft.AspNet.SignalR.HubCallerContext(tab, principal, null, null) }.OnConnected().Wait();
            }
            new PoweredBy.Web.SignalR.WebEventsHub { Context = new Microsoft.AspNet.SignalR.HubCallerContext(tabs[0], principal, null, null) }.OnDisconnected(true).Wait();
            Microsoft.AspNet.SignalR.MessageStore.Close(tabs[0]);

            new PoweredBy.Web.SignalR.WebEventsToBrowser().OnNewNotification(new NewNotificationInfo(NotificationLevel.User, user.CustomerId, user.UserId));

            Assert.Contains("newNotification", Assert.Single(Microsoft.AspNet.SignalR.MessageStore.Drain(tabs[1])));
        }

        /// <summary>
        /// X16: a migration's state change (its id is the migrated configuration's) reaches the
        /// connection viewing that configuration, not the one of another customer's user.
        /// </summary>
        [Fact]
        public void MigrationStateReachesOnlyTheConnectionsViewingTheMigratedConfiguration()
        {
            var web = Type.GetType("System.Web.HttpContext, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a").Assembly;
            var configurations = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var tabs = configurations.Select(configuration =>
            {
                var user = new PoweredBy.Common.User.UserInfo("user-" + configuration, new UserContext { CustomerId = Guid.NewGuid(), UserId = Guid.NewGuid(), SessionId = Guid.NewGuid() });
                user.ConfigurationInfo.ConfigurationId = configuration;
                var ticket = Activator.CreateInstance(web.GetType("System.Web.Security.FormsAuthenticationTicket"), 1, user.Login, DateTime.Now, DateTime.Now.AddHours(1), false, Newtonsoft.Json.JsonConvert.SerializeObject(user));
                var principal = new System.Security.Principal.GenericPrincipal((System.Security.Principal.IIdentity)Activator.CreateInstance(web.GetType("System.Web.Security.FormsIdentity"), ticket), new string[0]);
                var tab = "tab-" + Guid.NewGuid();
                Microsoft.AspNet.SignalR.MessageStore.Open(tab);
                new PoweredBy.Web.SignalR.WebEventsHub { Context = new Microsoft.AspNet.SignalR.HubCallerContext(tab, principal, null, null) }.OnConnected().Wait();
                return tab;
            }).ToList();

            new PoweredBy.Web.SignalR.WebEventsToBrowser().OnMigrationStateChanged(new PoweredBy.Web.SignalR.MigrationStateInfo { MigrationId = configurations[0].ToString(), State = MigrationProcessState.Running });

            Assert.Contains("migrationStateChanged", Assert.Single(Microsoft.AspNet.SignalR.MessageStore.Drain(tabs[0])));
            Assert.Empty(Microsoft.AspNet.SignalR.MessageStore.Drain(tabs[1]));
        }
    }
}
