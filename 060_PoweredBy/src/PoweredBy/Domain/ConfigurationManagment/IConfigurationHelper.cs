/*
 * Builds the Configuration a migration runs with, from start data, a BaseServiceRequest or a JSON
 * string plus ids. Every builder takes slaveSide. The multi-server variants also take an
 * application name and customer id.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using System;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public interface IConfigurationHelper
    {
        /// <summary>
        /// Only this overload takes clearSqliteCache, and it defaults to false.
        /// </summary>
        Configuration PrepareConfigurationToMigrate(StartMigrationData data, bool slaveSide, bool clearSqliteCache = false);
        Configuration PrepareConfigurationToMigrate(BaseServiceRequest request, Guid configurationId, bool slaveSide);
        Configuration PrepareConfigurationToMigrate(string jsonConfigurationData, Guid configurationId, Guid customerId, bool slaveSide);
        Configuration GetMultiServerConfiguration(string configurationData, Guid customerId, string applicationName, bool slaveSide);
        Configuration GetMultiServerConfiguration(Guid configurationId, Guid customerId, string applicationName, bool slaveSide);
        Configuration ConfigureMultiServer(Configuration configuration, string applicationName, Guid customerId);
    }
}
