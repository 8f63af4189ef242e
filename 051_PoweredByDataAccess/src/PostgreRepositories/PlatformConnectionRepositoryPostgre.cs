/*
 * Maps platform connection entries to named PostgreSQL functions through the base repository's
 * helpers. GetById adds a connected-project count from a second database call. The two insert
 * methods write the id returned by the insert function back onto the entity. Other methods query
 * by customer or connection id, or delete by customer id, each through one named function.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using Npgsql;

namespace PoweredBy.DataAccess.PostgreRepositories
{
    /// <summary>
    /// Repository for managing <see cref="PlatformConnectionEntry"/> instances.
    /// Provides CRUD operations and queries against the underlying 
    /// PostgreSQL stored procedures and functions.
    /// </summary>
    public class PlatformConnectionRepositoryPostgre : RepositoryPostgre<PlatformConnectionEntry,int>, IPlatformConnectionRepository
    {
        private const string SP_GET_PLATFORMCONNECTIONSWITHPROJECTCOUNT_BY_CUSTOMERID = "GetPlatformConnectionsWithProjectCountByCustomerId";
        private const string SP_GET_NUMBEROFCONNECTEDPROJECTS_BY_CONNECTIONID = "GetNumberOfConnectedProjectsByConnectionId";
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformConnectionRepositoryPostgre"/> class.
        /// </summary>
        /// <param name="connectionFactory">Connection factory used to create database connections.</param>
        public PlatformConnectionRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
                : base(connectionFactory, retryExecuter, "GetPlatformConnections", "GetPlatformConnections", "InsertPlatformConnection", "DeletePlatformConnection", "UpdatePlatformConnection") { }

        /// <summary>
        /// Makes two round trips: first the entry, then its project count. When no entry comes
        /// back, the count is not queried.
        /// </summary>
        public override PlatformConnectionEntry? GetById(int id)
        {
            var entry = base.GetById(id);
            if (entry != null)
            {
                entry.NumberOfConnectedProjects = GetNumberOfConnectedProjectsByConnectionId(id);
            }
            return entry;
        }

        public override void Insert(PlatformConnectionEntry entity)
        {
            // The insert function returns the new id as a scalar. It is stored on the entity so
            // callers can use it right after the call.
            entity.Id = ExecuteScalarFunctionInternal<int>(_insertSp,
            new
            {
                entity.CustomerId,
                entity.Platform,
                entity.Domain,
                entity.Name,
                entity.ConnectionType,
                entity.Settings,
                entity.TestStatus,
                entity.MigratedFromVersion,
                entity.Tags,
                entity.CreatedOn
            });
        }

        /// <summary>
        /// Uses the same parameters as Insert plus ForceUniqueName = true, which the insert
        /// function receives as an extra argument. The entity's Id is set in the same way.
        /// </summary>
        public void InsertWithUniqueName(PlatformConnectionEntry entity)
        {
            entity.Id = ExecuteScalarFunctionInternal<int>(_insertSp,
            new
            {
                entity.CustomerId,
                entity.Platform,
                entity.Domain,
                entity.Name,
                entity.ConnectionType,
                entity.Settings,
                entity.TestStatus,
                entity.MigratedFromVersion,
                entity.Tags,
                entity.CreatedOn,
                ForceUniqueName = true
            });
        }

        /// <summary>
        /// Unlike Insert, nothing is read back. Every field, CreatedOn included, goes to the update
        /// function, so the entity must carry the values to keep.
        /// </summary>
        public override void Update(PlatformConnectionEntry entity)
        {
            ExecuteFunction(_updateSp,
            new
            {
                entity.Id,
                entity.CustomerId,
                entity.Platform,
                entity.Domain,
                entity.Name,
                entity.ConnectionType,
                entity.Settings,
                entity.TestStatus,
                entity.MigratedFromVersion,
                entity.Tags,
                entity.CreatedOn
            });
        }

        public IEnumerable<PlatformConnectionEntry> GetByCustomerId(Guid customerId)
        {
            // Uses the base GetList with the entry type of this repository, so rows map straight
            // to PlatformConnectionEntry.
            return GetList("GetPlatformConnectionsByCustomerId", new { CustomerId = customerId });
        }

        public int GetNumberOfConnectedProjectsByConnectionId(int connectionId)
        {
            return ExecuteScalarFunctionInternal<int>(SP_GET_NUMBEROFCONNECTEDPROJECTS_BY_CONNECTIONID, new { ConnectionId = connectionId });
        }

        /// <summary>
        /// A null connectionType is still sent, as a null ConnectionType parameter, rather than
        /// being left out.
        /// </summary>
        public IEnumerable<PlatformConnectionWithProjectCountEntry> GetSummaryWithProjectCountByCustomerId(Guid customerId, PlatformProjectConnectionType? connectionType = null)
        {
            return GetList<PlatformConnectionWithProjectCountEntry>(SP_GET_PLATFORMCONNECTIONSWITHPROJECTCOUNT_BY_CUSTOMERID,
                new { CustomerId = customerId, ConnectionType = connectionType });
        }

        public void DeleteByCustomerId(Guid customerId)
        {
            // Acts on the customer id alone, through its own function rather than the base delete
            // by id.
            ExecuteFunction("DeletePlatformConnectionsByCustomerId", new { CustomerId = customerId });
        }


    }
}
