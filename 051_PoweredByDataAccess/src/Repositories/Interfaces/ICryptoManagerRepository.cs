/*
 * Reads all configurations, configuration files, platform connections and connection files, then
 * writes back the data or settings of one record at a time.
 */
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface ICryptoManagerRepository
{
    IEnumerable<ConfigurationEntry> GetConfigurations();
    IEnumerable<ConfigurationFile> GetConfigurationFiles();
    IEnumerable<PlatformConnectionEntry> GetPlatformConnections();
    IEnumerable<PlatformConnectionFile> GetPlatformConnectionFiles();
    /// <summary>
    /// Each update takes the caller's connection and transaction, so a pass over many records can
    /// be committed or rolled back as one unit.
    /// </summary>
    void UpdateConfigurationData(Guid id, string configuration, IDbConnection connection, IDbTransaction transaction);
    void UpdateConfigurationFileData(int id, byte[] data, IDbConnection connection, IDbTransaction transaction);
    void UpdatePlatformConnectionSettings(int id, string settings, IDbConnection connection, IDbTransaction transaction);
    void UpdatePlatformConnectionFileData(int id, byte[] data, IDbConnection connection, IDbTransaction transaction);
}
