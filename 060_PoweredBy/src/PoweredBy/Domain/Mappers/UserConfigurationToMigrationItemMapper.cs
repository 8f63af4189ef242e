/*
 * Builds a MigrationItem from a stored UserConfiguration, copying names, flags, paths and object
 * references one to one, with only the identifier reworked.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.Mappers;

public class UserConfigurationToMigrationItemMapper : IMappingService<UserConfiguration, MigrationItem>
{
    public MigrationItem Map(UserConfiguration source)
    {
        // IdField keeps NodeId only when it parses as a Guid, and then in the lowercase hyphenated
        // form Guid.ToString gives, so "{6F9619FF-8B86-D011-B42D-00CF4FC964FF}" becomes
        // "6f9619ff-8b86-d011-b42d-00cf4fc964ff". A null, empty or non-Guid NodeId gets a fresh
        // random Guid, so mapping the same configuration twice then yields two different ids.
        return new MigrationItem
        {
            IdField = Guid.TryParse(source.NodeId, out Guid entityId) ? entityId.ToString() : Guid.NewGuid().ToString(),
            Name = source.GivenName,
            Description = source.FamilyName,
            ExportName = source.ExportName,
            ImportName = source.ImportName,
            Password = source.Password,
            Migrate = source.ProcessUser,
            Priority = source.IsPriority,
            Mail = source.ProcessMail,
            Contacts = source.ProcessContacts,
            Tasks = source.ProcessTasks,
            Calendar = source.ProcessCalendar,
            Sites = source.ProcessSites,
            Drive = source.ProcessDocuments,
            Notes = source.ProcessNotes,
            Channels = source.ProcessChannels,
            LinksParser = source.ProcessLinksParser,
            ExportType = source.ExportObjectType,
            ImportType = source.ObjectType,
            DocumentsPath = source.DocumentsPath,
            DocumentsDestinationPath = source.DocumentsDestinationPath,
            ArchivePath = source.ArchivePath,
            ObjectRef = source.ObjectRef,
            ImportObjectRef = source.ImportObjectRef
        };
    }
}
