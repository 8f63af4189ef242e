/*
 * Copies file system connection options into settings parameters. The only change to a value is
 * for the excluded accounts.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsFileSystemModelToFileSystemSettingsParamsMapper: IMappingService<ConnectionDetailsFileSystemModel,  FileSystemSettingsParams>
{
    public FileSystemSettingsParams Map(ConnectionDetailsFileSystemModel source)
    {
        // A null excluded-account list becomes an empty collection, so consumers can enumerate it
        // without a null check. The other options copy across under new names, for example
        // DocumentsTopLevelFolder feeds MigrateTopLevelFolder.
        return new FileSystemSettingsParams
        {
            ExcludedAccountPermissions = source.DocumentsExcludedADAccounts ?? [],
            FileSystemDocumentSharing = source.DocumentSharingType,
            MigrateTopLevelFolder = source.DocumentsTopLevelFolder,
            ResolveEmailAddresses = source.DocumentsResolveAdEmailAddresses,
            SetMigratingUserAsOwner = source.DocumentsSetMigratingUserAsOwner
        };
    }
}
