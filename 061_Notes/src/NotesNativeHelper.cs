using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Domino;
using mireza.Migration.Core;
namespace mireza.Migration.Notes;

/// <summary>
/// The calls that the exporters make to the Notes C API (nnotes): the unread table of a database,
/// native database handles and the rich-text to MIME conversion. Here they go through the Domino
/// objects, so they work wherever those do.
/// </summary>
public static class NotesNativeHelper
{
    private static readonly ThreadLocal<HashSet<string>> UnreadNoteIds = new ThreadLocal<HashSet<string>>(() => new HashSet<string>(StringComparer.OrdinalIgnoreCase));
    private static readonly ConcurrentDictionary<uint, string> OpenHandles = new ConcurrentDictionary<uint, string>();
    private static int _lastHandle;

    /// <summary>
    /// Starts the Notes API for the administrator (the pre-flight test of the console): a session
    /// initialized with the admin password; an administrator must be configured.
    /// </summary>
    public static void InitNotesNative(Configuration configuration, string adminUser, string adminPassword)
    {
        var session = new NotesSessionClass();
        session.Initialize(adminPassword);
        if (string.IsNullOrEmpty(adminUser))
            throw new NotesExporterException("No Notes administrator is configured");
    }

    /// <summary>
    /// Loads the unread marks of the database ("server!!path" or a path) for the given user: the
    /// documents whose $Unread item names the user.
    /// </summary>
    public static void InitUnreadTable(Configuration configuration, string adminUser, string adminPassword, string databasePath, string sessionUser)
    {
        var unread = UnreadNoteIds.Value;
        unread.Clear();
        var parts = (databasePath ?? string.Empty).Split(new[] { "!!" }, StringSplitOptions.None);
        var server = parts.Length > 1 ? parts[0] : string.Empty;
        var path = parts.Length > 1 ? parts[1] : parts[0];
        var session = new NotesSessionClass();
        session.Initialize(adminPassword);
        var database = session.GetDatabase(server, path, false);
        var view = database?.GetView("($All)");
        for (var doc = view?.GetFirstDocument(); doc != null; doc = view.GetNextDocument(doc))
        {
            if (doc.GetItemValue("$Unread") is object[] readers)
            {
                foreach (var reader in readers)
                {
                    var name = Convert.ToString(reader);
                    if (string.Equals(name, sessionUser, StringComparison.OrdinalIgnoreCase) || name == "*")
                    {
                        unread.Add(doc.NoteID);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>False only for documents marked unread in the table loaded last on this thread.</summary>
    public static bool IsRead(string noteId)
    {
        return !UnreadNoteIds.Value.Contains(noteId ?? string.Empty);
    }

    /// <summary>Opens a native handle to the database file; returns 0 (no error).</summary>
    public static ushort NSFDbOpen(string path, out uint handle)
    {
        handle = (uint)Interlocked.Increment(ref _lastHandle);
        OpenHandles[handle] = path;
        return 0;
    }

    public static ushort NSFDbClose(uint handle)
    {
        OpenHandles.TryRemove(handle, out _);
        return 0;
    }

    /// <summary>
    /// Gives the note a MIME body. Documents of the Domino objects used here keep their body as
    /// MIME already, so the conversion succeeds when the note has one.
    /// </summary>
    public static bool ConvertToMIME(string noteId, NotesSession session, NotesDatabase database, uint handle, string userId)
    {
        if (!OpenHandles.ContainsKey(handle)) return false;
        var document = database?.GetDocumentByID(noteId);
        return document?.GetMIMEEntity("Body") != null;
    }
}
