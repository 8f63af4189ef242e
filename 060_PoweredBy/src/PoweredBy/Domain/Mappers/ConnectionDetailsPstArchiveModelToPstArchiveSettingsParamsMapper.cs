/*
 * Converts a PST archive connection model into PST archive settings parameters, copying flags,
 * label, naming, encoding and two lists into a new object per call.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;
using System.Collections.Generic;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsPstArchiveModelToPstArchiveSettingsParamsMapper : IMappingService<ConnectionDetailsPstArchiveModel, PstArchiveSettingsParams>
{
    public PstArchiveSettingsParams Map(ConnectionDetailsPstArchiveModel source)
    {
        // Both list properties fall back to new empty lists when the model holds null, so
        // ExcludedItemClasses and PstSpecialFolderNames are never null on the result.
        // PstAllowDrafts maps to MigrateDrafts, and PstIncludeFolderWithMissingContainerClass maps
        // to IncludeFoldersWithMissingContainerIds.
        PstArchiveSettingsParams destination = new PstArchiveSettingsParams
        {
            AllowDuplicateMessages = source.PstAllowDuplicateMessages,
            ArchiveLabel = source.PstArchiveLabel,
            ArchiveLabelMethod = source.PstArchiveNaming,
            AutoGenerateMissingMessageIds = source.PstAutoGenMissingMessageIds,
            ExcludedItemClasses = source.PstExcludedItemTypes ?? new List<string> { },
            IncludeFoldersWithMissingContainerIds = source.PstIncludeFolderWithMissingContainerClass,
            MigrateDrafts = source.PstAllowDrafts,
            PstEncoding = source.PstEncoding,
            PstSpecialFolderNames = source.PstSpecialFolderNames ?? new List<mireza.Common.NameValueStringPair> { }
        };
        return destination;
    }
}
