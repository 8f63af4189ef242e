/*
 * Builds a per-user configuration from a migration item, copying identity, processing switches,
 * names, paths and object references into a new UserConfiguration.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.Mappers;

public class MigrationItemToUserConfigurationMapper : IMappingService<MigrationItem, UserConfiguration>
{
    public UserConfiguration Map(MigrationItem source)
    {
        // Several pairings do not follow the names: Name feeds GivenName, Description feeds
        // FamilyName, Migrate feeds ProcessUser, Drive feeds ProcessDocuments, ExportType feeds
        // ExportObjectType and ImportType feeds ObjectType. Password and the paths are copied as
        // they are, with no checks.
        UserConfiguration destination = new UserConfiguration()
        {
            NodeId = source.IdField,
            GivenName = source.Name,
            FamilyName = source.Description,
            ProcessUser = source.Migrate,
            IsPriority = source.Priority,
            ProcessMail = source.Mail,
            ProcessContacts = source.Contacts,
            ProcessTasks = source.Tasks,
            ProcessCalendar = source.Calendar,
            ProcessSites = source.Sites,
            ProcessDocuments = source.Drive,
            ProcessNotes = source.Notes,
            ProcessChannels = source.Channels,
            ProcessLinksParser = source.LinksParser,
            ExportObjectType = source.ExportType,
            ObjectType = source.ImportType,
            ExportName = source.ExportName,
            ImportName = source.ImportName,
            Password = source.Password,
            DocumentsPath = source.DocumentsPath,
            DocumentsDestinationPath = source.DocumentsDestinationPath,
            ArchivePath = source.ArchivePath,
            ObjectRef = source.ObjectRef,
            ImportObjectRef = source.ImportObjectRef

        };
        return destination;
    }
}
