/*
 * Configures the base connection service for PST archive sources: only the Source type is allowed,
 * with the single Pst platform id, and the PST parameters are copied into the PST settings model.
 * Every record gets a fixed domain. Because the table holds one id, the base class's default
 * ResolvePlatformId always picks Pst, and Get accepts only records stored with that id.
 */
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.Helpers;

namespace PoweredBy.Domain.Connections;

public class PstArchiveConnectionService : PlatformConnectionServiceBase<PstArchiveSettingsParams, ConnectionDetailsPstArchiveModel>
{
    public PstArchiveConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<PstArchiveConnectionService> logger,
        IConnectionNameValidator connectionNameValidator
        ) : base(connectionRepository, connectionEncryption, userInfoProvider, timeProvider,
        SupportedConnectionTypeMappings(), connectionFactory, logger, connectionNameValidator)
    {
    }

    /// <summary>
    /// A new dictionary is built for each instance and handed to the base constructor; any
    /// connection type other than Source is rejected by the base class as unsupported.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> SupportedConnectionTypeMappings()
    {
        return new Dictionary<PlatformConnectionType, int[]>
        {
            //Mailboxes
            { PlatformConnectionType.Source, [(int)MigrationPlatformExport.Pst] },
        };
    }

    protected override ConnectionDetailsPstArchiveModel ResolveConnectionSettings(
        PstArchiveSettingsParams settingsParams)
    {
        // Field names differ between the parameters and the model, so each pair is mapped
        // explicitly; values are copied unchanged, with no defaults applied.
        return new()
        {
            PstArchiveNaming = settingsParams.ArchiveLabelMethod,
            PstIncludeFolderWithMissingContainerClass = settingsParams.IncludeFoldersWithMissingContainerIds,
            PstArchiveLabel = settingsParams.ArchiveLabel,
            PstSpecialFolderNames = settingsParams.PstSpecialFolderNames,
            PstAutoGenMissingMessageIds = settingsParams.AutoGenerateMissingMessageIds,
            PstAllowDrafts = settingsParams.MigrateDrafts,
            PstExcludedItemTypes = settingsParams.ExcludedItemClasses,
            PstEncoding = settingsParams.PstEncoding,
            PstAllowDuplicateMessages = settingsParams.AllowDuplicateMessages,
        };
    }

    protected override string ResolveDomain(string name, PlatformConnectionType connectionType,
        PstArchiveSettingsParams settingsParams)
    {
        // Every PST connection gets the same literal domain, whatever the name or settings.
        return "pstzip";
    }
}
