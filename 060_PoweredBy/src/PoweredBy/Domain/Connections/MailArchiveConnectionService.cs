/*
 * Maps mail archive source settings onto a ConnectionDetailsMailArchiveModel for
 * PlatformConnectionServiceBase. It registers a single source id. The constructor passes its
 * dependencies to the base unchanged. ResolveDomain gives a fixed placeholder because these
 * settings hold no domain.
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

public class MailArchiveConnectionService : PlatformConnectionServiceBase<MailArchiveSettingsParams, ConnectionDetailsMailArchiveModel>
{
    public MailArchiveConnectionService(IPlatformConnectionRepository connectionRepository, 
        IConnectionEncryption connectionEncryption, 
        IUserInfoProvider userInfoProvider, 
        TimeProvider timeProvider, 
        IConnectionFactory connectionFactory, 
        ILogger<MailArchiveConnectionService> logger, 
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
    /// Renames as it copies: AutoGenerateMissingMessageIds becomes AutoMessageIds,
    /// ArchiveLabelMethod becomes DestinationFolderType, and MailArchiveFormatType becomes
    /// FormatType. No values are defaulted or checked.
    /// </summary>
    protected override ConnectionDetailsMailArchiveModel ResolveConnectionSettings(MailArchiveSettingsParams settingsParams)
    {
        return new ConnectionDetailsMailArchiveModel
        {
            SpecialFolderNames = settingsParams.SpecialFolderNames,
            AutoMessageIds = settingsParams.AutoGenerateMissingMessageIds,
            DestinationFolderType = settingsParams.ArchiveLabelMethod,
            ArchiveLabel = settingsParams.ArchiveLabel,
            FormatType = settingsParams.MailArchiveFormatType,
        };
    }

    /// <summary>
    /// Returns the literal "Unknown Domain" regardless of name, direction or settings.
    /// </summary>
    protected override string ResolveDomain(string name, PlatformConnectionType connectionType, MailArchiveSettingsParams settingsParams)
    {
        return "Unknown Domain";
    }

    /// <summary>
    /// Only Source is supported, with id 23. Each call returns a new dictionary.
    /// </summary>
    private static IReadOnlyDictionary<PlatformConnectionType, int[]> CreateSupportedConnectionTypeMappings() =>
        new Dictionary<PlatformConnectionType, int[]>
        {
            { PlatformConnectionType.Source, new[] { 23 } },
        };
}
