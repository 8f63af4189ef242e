using mireza.Common;
using mireza.Migration.Core;
using Domino;
namespace mireza.Migration.Notes;

/// <summary>
/// Completes appointments built from Notes calendar documents: attachments and the recurrence
/// (scheduling) data. The reading itself is done by AppointmentImporterBase.
/// </summary>
internal class AppointmentEnricher : AppointmentImporterBase
{
    /// <summary>
    /// Adds the document's file attachments when the configuration migrates appointment
    /// attachments.
    /// </summary>
    public static void AddAttachments(Configuration configuration, NotesDocument doc, InternalRepeatingItem item, string userId)
    {
        ImportEmbeddedAttachments(configuration, doc, item, userId);
    }

    /// <summary>
    /// Applies the document's repeat rule to the item; returns false when the rule cannot be
    /// applied.
    /// </summary>
    public static bool AddItemSchedulingObject(IRepeatingItem item, NotesDocument doc, TimeZoneDetail timeZone, string userId, bool removeRecurrence)
    {
        return ApplyRecurrence(item, doc, timeZone, userId, removeRecurrence);
    }
}
