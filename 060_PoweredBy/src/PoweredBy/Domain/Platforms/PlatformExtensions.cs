using mireza.Migration.Core;

namespace PoweredBy.Domain.Platforms;

/// <summary>
/// Extension forms of the engine's platform checks (PlatformHelper, PlatformVersionHelper), for
/// callers that ask the platform value itself.
/// </summary>
public static class PlatformExtensions
{
    public static bool IsGoogleImport(this MigrationPlatformImport platform) => PlatformHelper.IsGoogleImport(platform);

    public static bool IsGoogleExport(this MigrationPlatformExport platform) => PlatformHelper.IsGoogleExport(platform);

    public static bool IsExchangeWSExportPlatform(this MigrationPlatformExport platform) => PlatformVersionHelper.IsExchangeWSExportPlatform(platform);

    public static bool IsImapBasedExportPlatform(this MigrationPlatformExport platform) => PlatformVersionHelper.IsImapBasedExportPlatform(platform);

    public static bool IsImportPlatformO365AndExchange2007Plus(this MigrationPlatformImport platform) => PlatformVersionHelper.IsImportPlatformO365AndExchange2007Plus(platform);
}
