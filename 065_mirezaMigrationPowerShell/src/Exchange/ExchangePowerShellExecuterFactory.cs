/*
 * Creates ExchangePowerShellExecuter instances per domain, all sharing the one storage location
 * manager supplied at construction, which must not be null; each built executer holds its domain's
 * executor until it is disposed.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.Core.StorageLocationManager;
using System;

namespace mireza.Migration.PowerShell.Exchange
{
    /// <summary>
    /// Class for instantiating PowerShell executers for Flamingo processings
    /// </summary>
    public class ExchangePowerShellExecuterFactory : IPowerShellExecuterFactory
    {
        private readonly IStorageLocationManager _storageLocationManager;

        public ExchangePowerShellExecuterFactory(IStorageLocationManager storageLocationManager)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        }

        public IPowerShellExecuter BuildPowerShellExecuter(string domain)
        {
            // Each call creates a new instance, so callers own and must dispose it.
            return new ExchangePowerShellExecuter(_storageLocationManager, domain);
        }
    }
}
