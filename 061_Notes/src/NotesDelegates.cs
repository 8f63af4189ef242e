/*
 * Delegate shapes for filtering Notes documents, acting on named databases, and reading a field's
 * value from a document.
 */
using Domino;

namespace mireza.Migration.Notes;

internal delegate bool DocumentFilter(NotesDatabase database, NotesDocument document, string fieldName, FieldValueGetter valueGetter);

internal delegate void DatabaseAction(NotesDatabase database, string name);

internal delegate object FieldValueGetter(NotesDocument document, string fieldName);
