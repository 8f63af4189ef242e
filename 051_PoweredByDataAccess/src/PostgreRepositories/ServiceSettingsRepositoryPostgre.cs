/*
 * Saves, reads and deletes per-machine service settings in PostgreSQL by calling three database
 * functions through BaseQueryRepositoryPostgre helpers. A setting is addressed by a
 * ServiceSettingType, sent as a short, together with a machine name. The settings payload travels
 * as a string.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Common.Enums;
using PoweredBy.Common.Interfaces;
using PoweredBy.Common.Models.ServiceSettings;
using mireza.Common;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class ServiceSettingsRepositoryPostgre : BaseQueryRepositoryPostgre, IServiceSettingsRepository
{
    private const string INSERT_OR_UPDATE_SERVICE_SETTINGS_FUNC = "InsertOrUpdateServiceSettings";
    private const string DELETE_SERVICE_SETTINGS_FUNC = "DeleteServiceSettings";
    private const string GET_SERVICE_SETTINGS_FUNC = "GetServiceSettings";

    public ServiceSettingsRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter) 
        : base(connectionFactory, retryExecuter)
    {
    }
    
    /// <summary>
    /// Lets a caller pass a raw connection string; a PostgreConnectionFactory is built from it for
    /// the base class.
    /// </summary>
    public ServiceSettingsRepositoryPostgre(string connectionString, IRetryExecuter retryExecuter) 
        : base(new PostgreConnectionFactory(connectionString), retryExecuter)
    {

    }

    public void InsertOrUpdate(ServiceSettingType serviceSettingType, string machineName, string settings)
    {
        // UpdatedOn is stamped with DateTime.UtcNow at call time, not taken from the caller.
        ExecuteFunction(INSERT_OR_UPDATE_SERVICE_SETTINGS_FUNC,
            new
            {
                p_ServiceSettingsType = (short) serviceSettingType,
                p_MachineName = machineName,
                p_Data = settings,
                p_UpdatedOn = DateTime.UtcNow
            });
    }

    public void Delete(ServiceSettingType? serviceSettingType, string machineName)
    {
        // A null type is sent as a typed null short. The (short?) cast gives both branches of the
        // conditional the same type.
        ExecuteFunction(DELETE_SERVICE_SETTINGS_FUNC,
            new
            {
                p_ServiceSettingsType = serviceSettingType == null ? (short?)null : (short)serviceSettingType,
                p_MachineName = machineName
            });
    }

    public ServiceSettingsEntry? Get(ServiceSettingType? serviceSettingType, string machineName)
    {
        // Get and GetAll call the same function with the same parameters. Get keeps a single
        // entry, or null.
        return ExecuteSingleFunctionInternal<ServiceSettingsEntry>(GET_SERVICE_SETTINGS_FUNC,
            new
            {
                p_ServiceSettingsType = serviceSettingType == null ? (short?)null : (short)serviceSettingType,
                p_MachineName = machineName
            });
    }

    public IList<ServiceSettingsEntry> GetAll(ServiceSettingType? serviceSettingType, string machineName)
    {
        // Returns every row the function yields as a list, using the same arguments as Get.
        return ExecuteListFunctionInternal<ServiceSettingsEntry>(GET_SERVICE_SETTINGS_FUNC,
            new
            {
                p_ServiceSettingsType = serviceSettingType == null ? (short?)null : (short)serviceSettingType,
                p_MachineName = machineName
            });
    }
}
