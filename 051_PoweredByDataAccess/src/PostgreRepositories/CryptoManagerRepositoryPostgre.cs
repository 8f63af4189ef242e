/*
 * Reads and rewrites the stored configuration, configuration file, platform connection and
 * platform connection file records through named database functions. The four read methods call
 * GetList with an empty parameter object, so each function runs with no arguments and returns its
 * whole set. The four update methods open no connection of their own. Each builds the call text
 * with QueryToExecuteFunction and runs it on the caller's connection inside the caller's
 * transaction, so a caller can read the records and then write several of them back as one unit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using mireza.Common;
using Dapper;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class CryptoManagerRepositoryPostgre : BaseQueryRepositoryPostgre, ICryptoManagerRepository
{
    #region Constants

    private const string GET_CONFIGURATIONS_FOR_CRYPTO = "GetConfigurationsForCrypto";
    private const string GET_CONFIGURATION_FILES_FOR_CRYPTO = "GetConfigurationFilesForCrypto";
    private const string GET_PLATFORM_CONNECTIONS_FOR_CRYPTO = "GetPlatformConnectionsForCrypto";
    private const string GET_PLATFORM_CONNECTION_FILES_FOR_CRYPTO = "GetPlatformConnectionFilesForCrypto";
    private const string UPDATE_CONFIGURATION_FOR_CRYPTO = "UpdateConfigurationForCrypto";
    private const string UPDATE_CONFIGURATION_FILE_FOR_CRYPTO = "UpdateConfigurationFileForCrypto";
    private const string UPDATE_PLATFORM_CONNECTION_FOR_CRYPTO = "UpdatePlatformConnectionForCrypto";
    private const string UPDATE_PLATFORM_CONNECTION_FILE_FOR_CRYPTO = "UpdatePlatformConnectionFileForCrypto";

    #endregion

    public CryptoManagerRepositoryPostgre(
        IConnectionFactory connectionFactory,
        IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    public IEnumerable<ConfigurationEntry> GetConfigurations()
    {
        // The empty anonymous object binds no arguments, but GetList still receives a non-null
        // parameter object.
        return GetList<ConfigurationEntry>(GET_CONFIGURATIONS_FOR_CRYPTO, new
        {
            
        });
    }

    public IEnumerable<ConfigurationFile> GetConfigurationFiles()
    {
        return GetList<ConfigurationFile>(GET_CONFIGURATION_FILES_FOR_CRYPTO, new
        {

        });
    }

    public IEnumerable<PlatformConnectionEntry> GetPlatformConnections()
    {
        return GetList<PlatformConnectionEntry>(GET_PLATFORM_CONNECTIONS_FOR_CRYPTO, new
        {

        });
    }

    public IEnumerable<PlatformConnectionFile> GetPlatformConnectionFiles()
    {
        return GetList<PlatformConnectionFile>(GET_PLATFORM_CONNECTION_FILES_FOR_CRYPTO, new
        {

        });
    }

    #region ICryptoManagerRepository

    /// <summary>
    /// Configuration records are keyed by Guid, while the other three record kinds use int ids.
    /// ModifiedOn is set to the UTC time of each call, so rows written one after another in the
    /// same pass get slightly different timestamps.
    /// </summary>
    public void UpdateConfigurationData(Guid id, string configuration, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            Id = id,
            Configuration = configuration,
            ModifiedOn = DateTime.UtcNow
        };

        // The same anonymous object builds the query text and is bound by Execute, so its property
        // names must match the function's argument names.
        var query = QueryToExecuteFunction(UPDATE_CONFIGURATION_FOR_CRYPTO, parameters);

        // Runs on the supplied transaction and commits nothing here, so the caller's commit or
        // rollback decides whether this update persists.
        connection.Execute(query, parameters, transaction);
    }

    public void UpdateConfigurationFileData(int id, byte[] data, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            Id = id,
            Data = data,
            ModifiedOn = DateTime.UtcNow
        };

        var query = QueryToExecuteFunction(UPDATE_CONFIGURATION_FILE_FOR_CRYPTO, parameters);

        connection.Execute(query, parameters, transaction);
    }

    /// <summary>
    /// Unlike the configuration updates, platform connection updates send no ModifiedOn value.
    /// </summary>
    public void UpdatePlatformConnectionSettings(int id, string settings, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            Id = id,
            Settings = settings
        };

        var query = QueryToExecuteFunction(UPDATE_PLATFORM_CONNECTION_FOR_CRYPTO, parameters);

        connection.Execute(query, parameters, transaction);
    }

    public void UpdatePlatformConnectionFileData(int id, byte[] data, IDbConnection connection, IDbTransaction transaction)
    {
        var parameters = new
        {
            Id = id,
            Data = data
        };

        var query = QueryToExecuteFunction(UPDATE_PLATFORM_CONNECTION_FILE_FOR_CRYPTO, parameters);

        connection.Execute(query, parameters, transaction);
    }
    #endregion
}
