/*
 * Maps file-system source settings (FileSystemSettingsParams) onto a
 * ConnectionDetailsFileSystemModel for PlatformConnectionServiceBase. The constructor registers a
 * single source platform id with the base. ResolveConnectionSettings copies the document options
 * across under different property names. ResolveDomain reports a fixed placeholder because a file
 * system connection carries no domain.
 */
using Microsoft.Extensions.Logging;
using mireza.Migration.Core;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;

namespace PoweredBy.Domain.Connections;

public class FileSystemConnectionService : PlatformConnectionServiceBase<FileSystemSettingsParams, ConnectionDetailsFileSystemModel>
{
    public FileSystemConnectionService(
        IPlatformConnectionRepository connectionRepository,
        IConnectionEncryption connectionEncryption,
        IUserInfoProvider userInfoProvider,
        TimeProvider timeProvider,
        IConnectionFactory connectionFactory,
        ILogger<FileSystemConnectionService> logger,
        IConnectionNameValidator connectionNameValidator)
        : base(
            connectionRepository,
            connectionEncryption,
            userInfoProvider,
            timeProvider,
            CreateSupportedConnectionTypeMappings(),
            connectionFactory,
            logger,
            connectionNameValidator)
    {
    }

    /// <summary>
    /// Renames as it copies: ResolveEmailAddresses becomes DocumentsResolveAdEmailAddresses,
    /// MigrateTopLevelFolder becomes DocumentsTopLevelFolder, and ExcludedAccountPermissions
    /// becomes DocumentsExcludedADAccounts. Values are copied unchanged, with no null defaults
    /// applied.
    /// </summary>
    protected override ConnectionDetailsFileSystemModel ResolveConnectionSettings(FileSystemSettingsParams settingsParams)
    {
        return new ConnectionDetailsFileSystemModel
        {
            DocumentsResolveAdEmailAddresses = settingsParams.ResolveEmailAddresses,
            DocumentsTopLevelFolder = settingsParams.MigrateTopLevelFolder,
            DocumentSharingType = settingsParams.FileSystemDocumentSharing,
            DocumentsExcludedADAccounts = settingsParams.ExcludedAccountPermissions,
            DocumentsSetMigratingUserAsOwner = settingsParams.SetMigratingUserAsOwner
        };
    }

    /// <summary>
    /// Returns the literal "Unknown Domain" whatever the name, direction or settings.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, FileSystemSettingsParams settingsParams)
    {
        return "Unknown Domain";
    }

    /// <summary>
    /// Only Source is listed, with id 20. No destination or two-way entry exists for this platform.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 20 } }
        };
}
