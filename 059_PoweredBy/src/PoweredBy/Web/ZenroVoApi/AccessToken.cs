/*
 * Issues and checks signed JWT access tokens, and bundles the services the API layer needs into
 * one object. AccessTokenUtil signs tokens with HMAC-SHA256 over one of two fixed ASCII keys. Its
 * ValidateToken checks issuer, audience and signature, and checks lifetime through its own
 * validator. ApiDependencies takes repositories and services through its constructor, builds three
 * gRPC clients from the factory once, and exposes everything through read-only members. Its two
 * cache-clearing methods work through private accessors for the cache and configuration providers.
 */
using System;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Web.Http;
using NLog;
using PoweredBy.Web.RFC7807;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.ZenroVoApi
{
    /// <summary>
    /// Stateless helpers. GenerateToken and ValidateToken must agree on issuer, audience and key
    /// for a token to round-trip.
    /// </summary>
    public static class AccessTokenUtil
    {
        /// <summary>
        /// A new key object is built on each call from the same fixed text, so the key depends only
        /// on the flag.
        /// </summary>
        public static SymmetricSecurityKey GetSymmetricSecurityKey(bool useCommandKey = false)
        {
            // True selects the command key and false the API key. ASCII encoding turns each
            // character into one byte of key material.
            return new SymmetricSecurityKey(Encoding.ASCII.GetBytes(useCommandKey ? "<command-token-signing-key>" : "<api-token-signing-key>"));
        }

        /// <summary>
        /// Builds a token that carries every claim of the identity and is valid from now for ten
        /// hours, and returns it in compact serialized form.
        /// </summary>
        public static string GenerateToken(ClaimsIdentity identity)
        {
            // A null identity fails here, before its claims are read.
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // The time is read once so that the not-before and expiry values are exactly 36000
            // seconds apart.
            var currentDate = DateTime.UtcNow;
            // These two strings must match ValidIssuer and ValidAudience in ValidateToken, or
            // every token issued here is rejected.
            const string issuer = "ZenroVo Apis";
            const string audience = "ZenroVo Users";
            // GetSymmetricSecurityKey is called with its default, so tokens made here are always
            // signed with the API key. They validate only when ValidateToken is called with
            // useCommandKey false. 36000 seconds is ten hours, so a token created at noon UTC
            // expires at 22:00 UTC.
            var securityToken = new JwtSecurityToken(issuer, audience, identity.Claims,
                currentDate, currentDate.AddSeconds(36000), new SigningCredentials(GetSymmetricSecurityKey(),
                    SecurityAlgorithms.HmacSha256));

            // Writes the header, payload and signature as the usual three dot-separated Base64Url
            // parts.
            return new JwtSecurityTokenHandler().WriteToken(securityToken);
        }

        /// <summary>
        /// Returns the principal built from the token's claims when every check passes. Any failed
        /// check surfaces as an exception thrown by the handler.
        /// </summary>
        public static ClaimsPrincipal ValidateToken(string token, bool useCommandKey)
        {
            var securityHandler = new JwtSecurityTokenHandler();
            // The key chosen by useCommandKey must be the one the token was signed with, or
            // signature validation fails. RequireExpirationTime rejects tokens that have no
            // expiry.
            var param = new TokenValidationParameters()
            {
                ValidAudience = "ZenroVo Users",
                ValidIssuer = "ZenroVo Apis",
                IssuerSigningKey = GetSymmetricSecurityKey(useCommandKey),
                RequireExpirationTime = true,
                ValidateLifetime = true,
                LifetimeValidator = LifetimeValidator
            };

            // The validated token itself is discarded, and only the principal is returned.
            return securityHandler.ValidateToken(token, param, out _);
        }

        /// <summary>
        /// Replaces the handler's built-in lifetime check and applies no clock tolerance of its
        /// own. When it returns false the handler throws SecurityTokenInvalidLifetimeException,
        /// which AuthenticatorAccessToken reports as an expired token.
        /// </summary>
        private static bool LifetimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
        {
            var isValid = false;
            // A token that lacks either bound is rejected, even if the other bound would pass.
            if (notBefore.HasValue && expires.HasValue)
            {
                var currentTime = DateTime.UtcNow;
                // Both comparisons are strict, so the token is invalid at the exact not-before or
                // expiry instant. For a token generated at noon, a check at 21:59 passes and one
                // at 22:00 fails.
                if (notBefore < currentTime)
                {
                    if (currentTime < expires)
                    {
                        isValid = true;
                    }
                }
            }

            // Any path that does not reach the innermost branch leaves the result false.
            return isValid;
        }
    }

    /// <summary>
    /// The api dependencies.
    /// </summary>
    public class ApiDependencies : IApiDependencies
    {
        /// <summary>
        /// The _configuration repository.
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRep;

        /// <summary>
        /// The grpc service for migrate
        /// </summary>
        private readonly MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient migrationService;

        /// <summary>
        /// The _archive stats repository.
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository archiveStatsRep;

        /// <summary>
        /// The _settings resolver.
        /// </summary>
        private readonly IConfigurationSettingsResolver settingsResolver;

        /// <summary>
        /// The project repository.
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IProjectRepository projectRep;

        /// <summary>
        /// The _configuration file repository.
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IConfigurationFileRepository configurationFileRep;

        /// <summary>
        /// The connection factory
        /// </summary>
        private readonly DataAccess.IConnectionFactory connectionFactory;

        /// <summary>
        /// The license manager.
        /// </summary>
        private readonly Domain.License.ILicenseManager licenseManager;
        /// <summary>
        /// The schedule repository.
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository schedulingRepository;

        /// <summary>
        /// The _tools service client
        /// </summary>
        private readonly MelveVia.Grpc.Common.Interfaces.IToolsService toolsService;

        /// <summary>
        /// The _test connection client
        /// </summary>
        private readonly MelveVia.Grpc.Common.Interfaces.ITestConnectionService testConnectionService;

        /// <summary>
        /// The _statistic migration repository
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IStatisticMigrationRepository statisticRepository;

        /// <summary>
        /// The _configuration preprocessor
        /// </summary>
        private readonly Domain.ConfigurationManagment.IConfigurationPreprocessor configurationPreprocessor;

        /// <summary>
        /// The _migration result repository
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IMigrationResultRepository migrationResultRepository;

        /// <summary>
        /// The _migration item repository
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IMigrationItemRepository migrationItemRepository;

        /// <summary>
        /// The _localization provider
        /// </summary>
        private readonly Localization.ILocalizationProvider localizationProvider;

        /// <summary>
        /// The _migration stats
        /// </summary>
        private readonly IMigrationStatistics migrationStats;

        /// <summary>
        /// The _configuration provider
        /// </summary>
        private readonly Domain.Interfaces.IConfigurationProvider configurationProvider;

        /// <summary>
        /// The _cache provider
        /// </summary>
        private readonly mireza.Common.ICacheProvider cacheProvider;

        /// <summary>
        /// The _mapper
        /// </summary>
        private readonly AutoMapper.IMapper mapper;

        /// <summary>
        /// The _service caller
        /// </summary>
        private readonly Utils.IServiceCaller serviceCaller;

        /// <summary>
        /// The _project connection repository
        /// </summary>
        private readonly DataAccess.Repositories.Interfaces.IProjectConnectionRepository projectConnectionRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiDependencies"/> class.
        /// </summary>
        /// <param name="configurationRep">
        /// The configuration repository.
        /// </param>
        /// <param name="archiveStatsRep">
        /// The archive statistics.
        /// </param>
        /// <param name="settingsResolver">
        /// The settings Resolver.
        /// </param>
        /// <param name="projectRep">
        /// The project repository.
        /// </param>
        /// <param name="configurationFileRep">
        /// The configuration file repository.
        /// </param>
        /// <param name="connectionFactory">The connection factory.</param>
        /// <param name="licenseManager">The license Manager.</param>
        /// <param name="shedulingRepository">The schedule repository.</param>
        /// <param name="grpcClientsFactory">The grpc clients factory.</param>
        /// <param name="cacheProvider">The cache provider</param>
        /// <param name="serviceCaller">The service caller</param>
        /// <param name="projectConnectionRepository">The project connection repository</param>
        /// <exception cref="ArgumentNullException">
        /// null params
        /// </exception>
        public ApiDependencies(DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRep,
            DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository archiveStatsRep, IConfigurationSettingsResolver settingsResolver,
            DataAccess.Repositories.Interfaces.IProjectRepository projectRep,
            DataAccess.Repositories.Interfaces.IConfigurationFileRepository configurationFileRep, DataAccess.IConnectionFactory connectionFactory, Domain.License.ILicenseManager licenseManager, DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository shedulingRepository, MelveVia.Grpc.Clients.Interfaces.IGrpcClientsFactory grpcClientsFactory, DataAccess.Repositories.Interfaces.IStatisticMigrationRepository statisticRepository, Domain.ConfigurationManagment.IConfigurationPreprocessor configurationPreprocessor,
            DataAccess.Repositories.Interfaces.IMigrationResultRepository migrationResultRepository, DataAccess.Repositories.Interfaces.IMigrationItemRepository migrationItemRepository, Localization.ILocalizationProvider localizationProvider, IMigrationStatistics migrationStatistics, Domain.Interfaces.IConfigurationProvider configurationProvider, mireza.Common.ICacheProvider cacheProvider, AutoMapper.IMapper mapper, Utils.IServiceCaller serviceCaller, DataAccess.Repositories.Interfaces.IProjectConnectionRepository projectConnectionRepository)
        {
            // Each required argument is checked in this order, and the first null throws
            // ArgumentNullException naming it, so no instance exists with a missing dependency.
            this.configurationRep = configurationRep ?? throw new ArgumentNullException(nameof(configurationRep));
            this.archiveStatsRep = archiveStatsRep ?? throw new ArgumentNullException(nameof(archiveStatsRep));
            this.settingsResolver = settingsResolver ?? throw new ArgumentNullException(nameof(settingsResolver));
            this.projectRep = projectRep ?? throw new ArgumentNullException(nameof(projectRep));
            this.configurationFileRep = configurationFileRep ?? throw new ArgumentNullException(nameof(configurationFileRep));
            this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            this.licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            // The parameter shedulingRepository is stored in the field schedulingRepository.
            this.schedulingRepository = shedulingRepository ?? throw new ArgumentNullException(nameof(shedulingRepository));
            this.statisticRepository = statisticRepository ?? throw new ArgumentNullException(nameof(statisticRepository));
            this.configurationPreprocessor = configurationPreprocessor ?? throw new ArgumentNullException(nameof(configurationPreprocessor));
            this.migrationResultRepository = migrationResultRepository ?? throw new ArgumentNullException(nameof(migrationResultRepository));
            this.migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            this.localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            this.migrationStats = migrationStatistics ?? throw new ArgumentNullException(nameof(migrationStatistics));
            this.configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            this.cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            // The factory is used only here and is not stored. It must be non-null before the
            // three clients are built from it.
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }
            // The test-connection, tools and migration clients are each built once here and shared
            // by every caller of this instance.
            this.testConnectionService = grpcClientsFactory.BuildTestConnectionClientService();
            this.toolsService = grpcClientsFactory.BuildToolsClientService();
            this.migrationService = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
            // serviceCaller and projectConnectionRepository are checked after the clients are
            // built, so a null in either throws only after the factory has already been called.
            this.serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            this.projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
        }

        /// <summary>
        /// Gets the config repository
        /// </summary>
        public DataAccess.Repositories.Interfaces.IConfigurationRepository ConfigurationRepository => this.configurationRep;

        /// <summary>
        /// Gets the migration service
        /// </summary>
        public MelveVia.Grpc.Clients.Interfaces.IPrimaryMigrationServiceClient MigrationService => this.migrationService;

        /// <summary>
        /// Gets the archive stats repository.
        /// </summary>
        public DataAccess.Repositories.Interfaces.IArchiveStatisticMigrationRepository ArchiveMigrationRepository => this.archiveStatsRep;

        /// <summary>
        /// Gets the settings resolver.
        /// </summary>
        public IConfigurationSettingsResolver SettingsResolver => this.settingsResolver;

        /// <summary>
        /// Gets the project repository.
        /// </summary>
        public DataAccess.Repositories.Interfaces.IProjectRepository ProjectRepository => this.projectRep;

        /// <summary>
        /// Gets the configuration file repository.
        /// </summary>
        public DataAccess.Repositories.Interfaces.IConfigurationFileRepository ConfigurationFileRepository => this.configurationFileRep;

        /// <summary>
        /// Gets the connection factory
        /// </summary>
        public DataAccess.IConnectionFactory ConnectionFactory => this.connectionFactory;

        /// <summary>
        /// Gets the license manager.
        /// </summary>
        public Domain.License.ILicenseManager LicenseManager => this.licenseManager;
        /// <summary>
        /// Gets the scheduling repository.
        /// </summary>
        public DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository SchedulingRepository => this.schedulingRepository;

        /// <summary>
        /// Gets the tools service
        /// </summary>
        public MelveVia.Grpc.Common.Interfaces.IToolsService ToolsService => this.toolsService;

        /// <summary>
        /// Gets the test connection service
        /// </summary>
        public MelveVia.Grpc.Common.Interfaces.ITestConnectionService TestConnectionService => this.testConnectionService;

        /// <summary>
        /// Gets the statistic repository
        /// </summary>
        public DataAccess.Repositories.Interfaces.IStatisticMigrationRepository StatisticRepository => this.statisticRepository;

        /// <summary>
        /// Gets the configuration preprocessor
        /// </summary>
        public Domain.ConfigurationManagment.IConfigurationPreprocessor ConfigurationPreprocessor => this.configurationPreprocessor;

        /// <summary>
        /// Gets the migration result repository
        /// </summary>
        public DataAccess.Repositories.Interfaces.IMigrationResultRepository MigrationResultRepository => this.migrationResultRepository;

        /// <summary> 
        /// Gets the migration item repository
        /// </summary>
        public DataAccess.Repositories.Interfaces.IMigrationItemRepository MigrationItemRepository => this.migrationItemRepository;

        /// <summary>
        /// Gets the Localization provider
        /// </summary>
        public Localization.ILocalizationProvider LocalizationProvider => this.localizationProvider;

        /// <summary>
        /// Gets the Migration stats
        /// </summary>
        public IMigrationStatistics MigrationStatistics => this.migrationStats;

        /// <summary>
        /// Gets the configuration provider
        /// </summary>
        private Domain.Interfaces.IConfigurationProvider ConfigurationProvider()
        {
            // Private accessor used by ClearConfigurationCache. Unlike most dependencies, the
            // configuration provider has no public property.
            return this.configurationProvider;
        }

        /// <summary>
        /// Gets the cache provider
        /// </summary>
        private mireza.Common.ICacheProvider CacheProvider()
        {
            // Private accessor used by ClearMigrationItemsCache, so the cache provider is not
            // exposed publicly.
            return this.cacheProvider;
        }

        /// <summary>
        /// Gets the mapper
        /// </summary>
        public AutoMapper.IMapper Mapper => this.mapper;

        /// <summary>
        /// Gets the service caller
        /// </summary>
        public Utils.IServiceCaller ServiceCaller => this.serviceCaller;

        /// <summary>
        /// Gets the project connection repository
        /// </summary>
        public DataAccess.Repositories.Interfaces.IProjectConnectionRepository ProjectConnectionRepository => this.projectConnectionRepository;

        /// <summary>
        /// Clears the migration items cache for a given configuration
        /// </summary>
        public void ClearMigrationItemsCache(Guid id)
        {
            // The id is written in the default Guid form, lowercase with hyphens, for example
            // configuration_3f2504e0-4f89-11d3-9a0c-0305e82c3301_MigrationItemsCache. An entry is
            // removed only if it was stored under exactly this text.
            var key = $"configuration_{id}_MigrationItemsCache";
            CacheProvider().Remove(key);
        }

        /// <summary>
        /// Clears the configuration cache for a given configuration
        /// </summary>
        public void ClearConfigurationCache(Guid id)
        {
            // Removing the cached configuration is left to the configuration provider's
            // DeleteConfigurationCache.
            this.ConfigurationProvider().DeleteConfigurationCache(id);
        }
    }
}
