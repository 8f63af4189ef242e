using System;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mireza.Migration.Core
{
    public partial class ServerLicenseVerifier
    {
        /// <summary>
        /// Result codes of the licence service's data endpoint ("result" of its JSON reply).
        /// </summary>
        private static class StatisticsResult
        {
            public const string Success = "Success";
            public const string Generic = "Generic";
            public const string InvalidKey = "InvalidKey";
            public const string MaximumDomainUsersReached = "MaximumDomainUsersReached";
            public const string InvalidMigrationProvider = "InvalidMigrationProvider";
            public const string MigrationNotAllowed = "MigrationNotAllowed";
            public const string MigrationMaxUsersReached = "MigrationMaxUsersReached";
            public const string InvalidUserMigrationTypes = "InvalidUserMigrationTypes";
            public const string BadVersion = "BadVersion";
            public const string AlreadyLicensed = "AlreadyLicensed";
            public const string UserAlreadyMigrated = "UserAlreadyMigrated";
        }

        /// <summary>
        /// The licence checks: asks the licence service for the licence data of a key (kept in the
        /// cache for ten minutes), derives the licence state for a domain and platform pair, and
        /// reports each user whose migration uses a licence seat. Every answer of the service goes
        /// through ValidateLicense, so a refused key or user throws LicenseException.
        /// </summary>
        private sealed class Mandrill
        {
            public static readonly Mandrill Instance = new Mandrill();

            private static readonly TimeSpan CacheTime = TimeSpan.FromMinutes(10);

            /// <summary>Licence data of the last accepted reply; read under syncVerifier.</summary>
            private DomainLicenseData lastData;

            private static string CacheKey(string key) => "ServerLicenseVerifier.LicenseData." + key;

            public DomainLicenseData GetLicenseData(ServerLicenseVerifier verifier, string key)
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    throw new LicenseException(Constants.InvalidLicense);
                }

                var cached = verifier.cacheProvider.Get<DomainLicenseData>(CacheKey(key));
                if (cached != null)
                {
                    return cached;
                }

                lock (syncVerifier)
                {
                    lastData = null;
                    verifier.ExecuteRequest(new DataRequest { Event = "data", Key = key, Version = VersionHelper.GetAppVersionString() });
                    var data = lastData ?? throw new LicenseException(Constants.InvalidLicense);
                    verifier.cacheProvider.Add(CacheKey(key), data, DateTime.UtcNow.Add(CacheTime));
                    return data;
                }
            }

            public LicenseState GetLicenseState(ServerLicenseVerifier verifier, string key, string domain, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
            {
                var data = GetLicenseData(verifier, key);

                if (!string.IsNullOrEmpty(data.Domain) && !string.IsNullOrEmpty(domain)
                    && !string.Equals(data.Domain, domain, StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseState.InvalidDomain;
                }

                PlatformDataConstants.ExportPlatformMap.TryGetValue(exportPlatform, out var source);
                PlatformDataConstants.ImportPlatformMap.TryGetValue(importPlatform, out var destination);
                var platform = data.Platforms?.FirstOrDefault(p =>
                    string.Equals(p.Source, source, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(p.Destination, destination, StringComparison.OrdinalIgnoreCase));
                if (platform == null)
                {
                    return LicenseState.InvalidPlatform;
                }

                if (platform.ExpiryTicks > 0 && platform.ExpiryTicks < DateTime.UtcNow.Ticks)
                {
                    return LicenseState.Expired;
                }

                switch (platform.LicenseType)
                {
                    case LicenseType.None:
                        return LicenseState.InvalidPlatform;
                    case LicenseType.StandardTrial:
                    case LicenseType.FlamingoTrial:
                        return LicenseState.Demo;
                    default:
                        return LicenseState.Valid;
                }
            }

            public void CheckLicenseStateAndThrow(ServerLicenseVerifier verifier, Configuration configuration, string key)
            {
                var state = GetLicenseState(verifier, key, configuration.ImportDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport);
                switch (state)
                {
                    case LicenseState.Valid:
                    case LicenseState.Demo:
                        return;
                    case LicenseState.Expired:
                        throw new LicenseException("Your license has expired for this migration.");
                    case LicenseState.InvalidDomain:
                        throw new LicenseException($"Your license is not valid for the domain '{configuration.ImportDomain}'.");
                    case LicenseState.InvalidPlatform:
                        throw new LicenseException("Your license does not allow migrations between these platforms.");
                    case LicenseState.InvalidVersion:
                        throw new LicenseException("This version is no longer supported. Please update to the latest version!");
                    default:
                        throw new LicenseException(Constants.InvalidLicense);
                }
            }

            public void UserMigrationStarting(ServerLicenseVerifier verifier, Configuration configuration, string userId, string stableId, UserType exportType, UserType importType, bool isDesktop)
            {
                if (!ShouldConsumeLicenseForUserMigration(exportType, importType))
                {
                    return;
                }

                PlatformDataConstants.ExportPlatformMap.TryGetValue(configuration.MigrationPlatform, out var source);
                PlatformDataConstants.ImportPlatformMap.TryGetValue(configuration.MigrationPlatformImport, out var destination);
                lock (syncVerifier)
                {
                    verifier.ExecuteRequest(new DataRequest
                    {
                        Event = "user",
                        Key = configuration.LicenseKey,
                        Domain = configuration.ImportDomain,
                        Version = VersionHelper.GetAppVersionString(),
                        Source = source,
                        Destination = destination,
                        UserId = userId,
                        StableId = stableId,
                        ExportType = exportType.ToString(),
                        ImportType = importType.ToString(),
                        IsDesktop = isDesktop
                    });
                }
            }

            /// <summary>
            /// Reads the reply {"result": code, "message": text, "data": licence data}; a result
            /// other than an accepted one throws LicenseException.
            /// </summary>
            public void CheckResponse(ServerLicenseVerifier verifier, string responseString)
            {
                var reply = JObject.Parse(responseString);
                var result = (string)(reply["result"] ?? reply["Result"]);
                var message = (string)(reply["message"] ?? reply["Message"]);
                verifier.ValidateLicense(result, message);

                var data = reply["data"] ?? reply["Data"];
                if (data != null && data.Type == JTokenType.Object)
                {
                    lastData = data.ToObject<DomainLicenseData>(JsonSerializer.CreateDefault());
                }
            }
        }
    }
}
