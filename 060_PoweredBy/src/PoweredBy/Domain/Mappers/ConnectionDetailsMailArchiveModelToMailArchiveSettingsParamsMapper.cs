/*
 * Copies a mail archive connection model into a new archive settings parameter object, one
 * property at a time, with no validation and no state kept between calls.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;
using System.Collections.Generic;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsMailArchiveModelToMailArchiveSettingsParamsMapper : IMappingService<ConnectionDetailsMailArchiveModel, MailArchiveSettingsParams>
{
    public MailArchiveSettingsParams Map(ConnectionDetailsMailArchiveModel source)
    {
        // A null SpecialFolderNames becomes a new empty list, so the result's list is never null.
        // Note that DestinationFolderType feeds ArchiveLabelMethod and AutoMessageIds feeds
        // AutoGenerateMissingMessageIds.
        MailArchiveSettingsParams destination = new MailArchiveSettingsParams
        {
            ArchiveLabel = source.ArchiveLabel,
            ArchiveLabelMethod = source.DestinationFolderType,
            AutoGenerateMissingMessageIds = source.AutoMessageIds,
            MailArchiveFormatType = source.FormatType,
            SpecialFolderNames = source.SpecialFolderNames ?? new List<mireza.Common.NameValueStringPair> { }
        };
        return destination;
    }
}
