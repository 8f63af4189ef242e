/*
 * Pushes logging context into NLogContext and caches the configuration name and migration start
 * date in static fields shared by every caller in the process. The repository form of Set fills
 * the cache from the repositories when no name or start date is cached, or when forced. The plain
 * form only reuses or replaces the cached name. Reset empties both, so the next repository Set
 * queries again.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.Utils;

public static class NLogContextHelper
{
    private static string? _configurationName;
    private static DateTime? _migrationStartDateTime;

    public static void Set(
        IConfigurationRepository configurationRepository,
        IMigrationProcessInternalRepository migrationProcessInternalRepository,
        Guid customerId,
        string? applicationName,
        string? configurationName = null,
        bool forceRefresh = false,
        string? exportUserName = null)
    {
        ThrowIf.Argument.IsNull(configurationRepository, nameof(configurationRepository));
        ThrowIf.Argument.IsNull(migrationProcessInternalRepository, nameof(migrationProcessInternalRepository));

        if (!string.IsNullOrEmpty(configurationName))
        {
            if (!string.Equals(configurationName, _configurationName))
            {
                _configurationName = configurationName;
            }
        }

        // The repositories are queried only with an application name, and only when no name or no
        // start date is cached or forceRefresh is set. The stored name then replaces a name the
        // caller has just passed.
        if ((string.IsNullOrEmpty(_configurationName)
             || !_migrationStartDateTime.HasValue
             || forceRefresh)
            && !string.IsNullOrEmpty(applicationName))
        {
            // The application name must be a Guid string, since Guid.Parse throws FormatException
            // otherwise; the same string keys the process lookup below.
            var configurationById = configurationRepository.GetById(Guid.Parse(applicationName));
            if (configurationById is not null)
            {
                _configurationName = configurationById.Name;

                var migrationProcessInternalEntity = migrationProcessInternalRepository.Get(applicationName);
                if (migrationProcessInternalEntity is not null)
                {
                    // A process without a start date keeps the previously cached date instead of
                    // clearing it.
                    _migrationStartDateTime = migrationProcessInternalEntity.MigrationStartDate.HasValue
                        ? migrationProcessInternalEntity.MigrationStartDate
                        : _migrationStartDateTime;
                }
            }
        }

        NLogContext.Set(customerId, applicationName, _configurationName, _migrationStartDateTime,
            Uri.UriSchemeHttps, exportUserName);
    }

    /// <summary>
    /// The configuration name becomes empty, so the next Set call queries the repository again.
    /// </summary>
    /// <summary>
    /// As the form with repositories, for callers that have none at hand (the portal's requests):
    /// the configuration name given is kept, and the cached name and start date are used.
    /// </summary>
    public static void Set(
        Guid customerId,
        string? applicationName,
        string? configurationName = null,
        bool forceRefresh = false,
        string? exportUserName = null)
    {
        // forceRefresh with no name clears the cached name; the start date is never changed here.
        if (!string.IsNullOrEmpty(configurationName) || forceRefresh)
        {
            _configurationName = configurationName;
        }

        NLogContext.Set(customerId, applicationName, _configurationName, _migrationStartDateTime,
            Uri.UriSchemeHttps, exportUserName);
    }

    public static void Reset()
    {
        _configurationName = string.Empty;
        _migrationStartDateTime = null;

        NLogContext.Reset();
    }
}
