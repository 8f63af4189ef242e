/*
 * Builds the gRPC request objects that the web layer sends to the migration services. Each method
 * copies the caller's user agent, IP address, customer, user and session from an IUserContext and
 * then adds the target of the call: a configuration id, a project id or a connection id.
 * Configuration-bound requests also put the configuration id, as text, into ApplicationName.
 * Domain-tool requests set ApplicationName to null and carry a project id instead. The methods
 * keep no state and read userContext without a null check, so a null context throws
 * NullReferenceException.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;

namespace PoweredBy.Web.Helpers
{
    public static class MigrationRequestHelper
    {
        /// <summary>
        /// Targets a stored platform connection by its int id rather than a configuration, so
        /// neither ConfigurationId nor ApplicationName is set. simpleTestOnly is copied to
        /// SimpleConnectionTestOnly.
        /// </summary>
        public static TestConnectionRequest BuildTestPlatformConnectionRequest(
           IUserContext userContext,
           int platformConnectionId,
           TestConnnectionType connectionType,
           bool simpleTestOnly)
        {
            return new TestConnectionRequest
            {
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                SessionId = userContext.SessionId,
                PlatformConnectionId = platformConnectionId,
                SimpleConnectionTestOnly = simpleTestOnly,
                TestType = connectionType
            };
        }

        /// <summary>
        /// Identifies the configuration twice: once as ConfigurationId and once as its text form in
        /// ApplicationName. The email-send test flag defaults to false.
        /// </summary>
        public static TestConnectionRequest BuildTestConnectionRequest(
            IUserContext userContext,
            Guid configurationId,
            TestConnnectionType connectionType,
            bool emailSendTestConnnection = false)
        {
            return new TestConnectionRequest
            {
                ConfigurationId = configurationId,
                ApplicationName = configurationId.ToString(),
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                TestType = connectionType,
                SessionId = userContext.SessionId,
                EmailSendTestConnnection = emailSendTestConnnection
            };
        }

        /// <summary>
        /// The overwrite flag is passed through unchanged. Apart from that flag, the identity
        /// fields match those of the other configuration-bound builders.
        /// </summary>
        public static ImportMigrationItemsFromSourceRequest BuildImportMigrationItemsFromSourceRequest(
            IUserContext userContext, 
            Guid configurationId, 
            bool overwrite)
        {
            return new ImportMigrationItemsFromSourceRequest
            {
                ConfigurationId = configurationId,
                ApplicationName = configurationId.ToString(),
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                Overwrite = overwrite,
                SessionId = userContext.SessionId,
            };
        }

        /// <summary>
        /// Fills the same configuration and caller fields as the connection-test builder, with no
        /// test type.
        /// </summary>
        public static BaseToolsRequest BuildBaseToolServiceRequest(IUserContext userContext, Guid configurationId)
        {
            return new BaseToolsRequest
            {
                ConfigurationId = configurationId,
                ApplicationName = configurationId.ToString(),
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                SessionId = userContext.SessionId
            };
        }

        /// <summary>
        /// The new() constraint lets this build any DomainToolsRequest subtype. The project id
        /// replaces the configuration id, and ApplicationName is set to null explicitly.
        /// </summary>
        public static T BuildDomainToolServiceRequest<T>(IUserContext userContext, Guid projectId) where T : DomainToolsRequest, new()
        {
            return new T()
            {
                ProjectId = projectId,
                ApplicationName = null,
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                SessionId = userContext.SessionId
            };
        }

        /// <summary>
        /// This base request carries the configuration only as ApplicationName text; no
        /// ConfigurationId property is set.
        /// </summary>
        public static BaseServiceRequest BuildBaseServiceRequest(IUserContext userContext, Guid configurationId)
        {
            return new BaseServiceRequest()
            {
                ApplicationName = configurationId.ToString(),
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                SessionId = userContext.SessionId
            };
        }

        /// <summary>
        /// Targets a connection by its int id and leaves ApplicationName unset.
        /// </summary>
        public static ClearConnectionDropboxTokensRequest BuildClearConnectionDropboxTokensRequest(IUserContext userContext, int connectionId)
        {
            return new ClearConnectionDropboxTokensRequest()
            {
                ConnectionId = connectionId,
                UserAgent = userContext.UserAgent,
                IpAddress = userContext.IpAddress,
                CustomerId = userContext.CustomerId,
                UserId = userContext.UserId,
                SessionId = userContext.SessionId
            };
        }
    }
}
