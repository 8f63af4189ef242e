/*
 * Supplies the primary settings and the per-machine secondary settings, read through the settings
 * manager, with defaults built from the service configuration when the store has none.
 * CheckServiceSettings seeds the store: it writes the primary record and the secondary default
 * record when either is missing. GetPrimaryServiceSettings and GetSecondaryServiceSettings read on
 * demand and keep the result in instance fields, so later calls skip the store. The secondary
 * lookup falls back from the machine's own record, to the secondary default record, to built
 * defaults.
 */
using MelveVia.Grpc.Clients.Models;
using Microsoft.Extensions.Options;
using NLog;
using PoweredBy.Domain.Settings;
using PoweredBy.MigrationInterface.Grpc;
using System;
using System.Net.Http.Headers;
using mireza.Common;

namespace PoweredBy.MasterService.ServiceSettings
{
    public class ServiceSettingsResolver : IServiceSettingsResolver
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IServiceSettingsManager _serviceSettingsManager;
        private readonly IOptions<ServiceConfig> _serviceConfig;
        /// <summary>
        /// Null until the first GetPrimaryServiceSettings call; once set it is never cleared, so
        /// later store changes are not seen by this instance.
        /// </summary>
        private PrimaryServiceSettings primarySettingsCache;
        private SecondaryServiceSettings secondarySettingsCache;
        /// <summary>
        /// Machine name that secondarySettingsCache belongs to; compared by ordinal string
        /// equality.
        /// </summary>
        private string secondarySettingsCacheMachine;

        public ServiceSettingsResolver(
            IServiceSettingsManager serviceSettingsManager,
            IOptions<ServiceConfig> serviceConfig)
        {
            _serviceSettingsManager = serviceSettingsManager ?? throw new ArgumentNullException(nameof(serviceSettingsManager));
            _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));
        }

        public void CheckServiceSettings()
        {
            // Rejects the call before any store access when the configuration does not run the
            // primary service.
            if (!_serviceConfig.Value.RunPrimaryService)
            {
                throw new InvalidOperationException("ServiceSettingsResolver: CheckServiceSettings called without RunPrimaryService");
            }
            try
            {
                var primarySettings = this._serviceSettingsManager.GetPrimarySettings();
                // A stored record with null Settings counts as missing and is overwritten with
                // defaults.
                if (primarySettings == null || primarySettings.Settings == null)
                {
                    _serviceSettingsManager.InsertOrUpdatePrimarySettings(ServiceConfigDefaults.BuildPrimaryDefaults(_serviceConfig.Value));
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the secondary default check below still runs when
                // primary seeding fails.
                logger.Error(ex, "CheckServiceSettings failed to set primary settings");
            }
            try
            {
                var secondarySettings = this._serviceSettingsManager.GetSecondaryDefaultSettings();
                if (secondarySettings == null || secondarySettings.Settings == null)
                {
                    _serviceSettingsManager.InsertOrUpdateSecondaryDefaultSettings(ServiceConfigDefaults.BuildSecondaryDefaults(_serviceConfig.Value));
                }
            }
            catch (Exception ex)
            {
                // As with the primary record, the exception is swallowed, and callers cannot tell
                // whether seeding succeeded.
                logger.Error(ex, "CheckServiceSettings failed to set secondary default settings");
            }
        }

        public PrimaryServiceSettings GetPrimaryServiceSettings()
        {
            // Defaults are cached too, so if the store had no record at the first call, a record
            // inserted later is not picked up.
            if (this.primarySettingsCache == null)
            {
                var primarySettings = this._serviceSettingsManager.GetPrimarySettings();
                if (primarySettings == null || primarySettings.Settings == null)
                {
                    logger.Warn("GetPrimaryServiceSettings PrimarySettings in DB not found, using defaults");
                    this.primarySettingsCache = ServiceConfigDefaults.BuildPrimaryDefaults(_serviceConfig.Value);
                }
                else
                {
                    this.primarySettingsCache = primarySettings.Settings;
                }
            }
            return this.primarySettingsCache;
        }

        public SecondaryServiceSettings GetSecondaryServiceSettings(string machineName)
        {
            // An empty name is rejected before the cache is consulted, so it never matches an
            // empty cached machine name.
            ThrowIf.Argument.IsEmpty(machineName, "Machine name is empty");
            // The cache holds the settings of the last machine name resolved; a different
            // machineName resolves its own settings again.
            if (this.secondarySettingsCache == null || this.secondarySettingsCacheMachine != machineName)
            {
                this.secondarySettingsCacheMachine = machineName;
                var secondarySettings = this._serviceSettingsManager.GetSecondarySettings(machineName);
                if (secondarySettings == null || secondarySettings.Settings == null)
                {
                    // Example: machine "A" has no own record but a default record exists, so the
                    // default settings are returned and cached under "A"; a following call for "A"
                    // returns them without touching the store.
                    var secondaryDefaltSettings = this._serviceSettingsManager.GetSecondaryDefaultSettings();
                    if (secondaryDefaltSettings == null || secondaryDefaltSettings.Settings == null)
                    {
                        logger.Warn("GetSecondaryServiceSettings not SecondarySettings or SecondaryDefaultSettings in DB not found, using defaults");
                        this.secondarySettingsCache = ServiceConfigDefaults.BuildSecondaryDefaults(_serviceConfig.Value);
                    }
                    else
                    {
                        this.secondarySettingsCache = secondaryDefaltSettings.Settings;
                        logger.Info("GetSecondaryServiceSettings SecondarySettings not found, using default");
                    }
                }
                else
                {
                    this.secondarySettingsCache = secondarySettings.Settings;
                    logger.Info("GetSecondaryServiceSettings use SecondarySettings from DB");
                }
            }
            // Returns the same object on repeated calls for one machine, so callers that change it
            // change the cached settings.
            return this.secondarySettingsCache;
        }
    }
}
