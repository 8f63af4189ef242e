/*
 * Converts sticky notes and generic items from the Exchange library into InternalNote objects, and
 * turns an InternalNote back into an Exchange Note wrapped in an ItemHelper import message. Both
 * Create methods copy the body into either the HTML or the plain-text field and resolve category
 * colors through the CategoryManager cache. FromInternalNote builds the Note, stores it with
 * SetNote, and returns the wrapper, so GetNote returns null only on helpers that were built
 * directly.
 */
using System;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;

internal sealed class ItemHelper : AttachmentImportMessage
{
    /// <summary>
    /// Exchange note carried by this import message; it is null until SetNote is called.
    /// </summary>
    private Note note;

    public ItemHelper(string id, int index) : base(id, index)
    {
    }

    private static Logger logger = LogManager.GetLogger(StringTable.xp(1968688123));

    public Note GetNote()
    {
        return note;
    }

    public void SetNote(Note value)
    {
        note = value;
    }

    /// <summary>
    /// Combines the Exchange item id and the suffix through a table format string. Callers give an
    /// empty Id instead when the item has no ItemId.
    /// </summary>
    public static string BuildNoteId(ItemId itemId, string suffix)
    {
        return string.Format(StringTable.xp(1968688080), itemId.Id, suffix);
    }

    public static InternalNote CreateFromItem(Configuration configuration, Item item, string suffix, CategoryManager categoryManager)
    {
        // The body fills exactly one field: an HTML body goes to BodyHtmlText, any other type goes
        // to BodyPlainText, and a missing body leaves both empty.
        var result = new InternalNote(configuration, suffix)
        {
            Id = item.ItemId == null ? string.Empty : BuildNoteId(item.ItemId, suffix),
            Subject = item.Subject,
            LastModifiedTime = item.LastModifiedTime,
            BodyHtmlText = item.Body != null && item.Body.Type.Equals(BodyType.HTML)
                ? item.Body.Text
                : string.Empty,
            BodyPlainText = item.Body != null && !item.Body.Type.Equals(BodyType.HTML)
                ? item.Body.Text
                : string.Empty
        };
        // Categories stay unset when there is no manager or no categories. A name missing from the
        // cache gets ColorIndex -1; a cached one gets its Color cast to int.
        if (categoryManager != null && item.Categories != null)
        {
            result.Categories = item.Categories.Select(categoryName =>
            {
                if (!categoryManager.GetCategoryCache().ContainsKey(categoryName))
                    return new ColoredCategory { Name = categoryName, ColorIndex = -1 };

                return new ColoredCategory { Name = categoryName, ColorIndex = (int)categoryManager.GetCategoryCache()[categoryName].Color };
            }).ToList();
        }

        return result;
    }

    /// <summary>
    /// Same mapping as CreateFromItem, plus the note's position, size and color.
    /// </summary>
    public static InternalNote CreateFromNote(Configuration configuration, Note source, string suffix, CategoryManager categoryManager)
    {
        var result = new InternalNote(configuration, suffix)
        {
            Id = source.ItemId == null ? string.Empty : BuildNoteId(source.ItemId, suffix),
            Subject = source.Subject,
            TopPos = source.Top,
            WidthPos = source.Width,
            Height = source.Height,
            LeftPos = source.Left,
            Color = source.Color,
            LastModifiedTime = source.LastModifiedTime,
            BodyHtmlText = source.Body != null && source.Body.Type.Equals(BodyType.HTML)
                ? source.Body.Text
                : string.Empty,
            BodyPlainText = source.Body != null && !source.Body.Type.Equals(BodyType.HTML)
                ? source.Body.Text
                : string.Empty
        };
        if (categoryManager != null && source.Categories != null)
        {
            result.Categories = source.Categories.Select(categoryName =>
            {
                if (!categoryManager.GetCategoryCache().ContainsKey(categoryName))
                    return new ColoredCategory { Name = categoryName, ColorIndex = -1 };

                return new ColoredCategory { Name = categoryName, ColorIndex = (int)categoryManager.GetCategoryCache()[categoryName].Color };
            }).ToList();
        }

        return result;
    }

    public static ItemHelper FromInternalNote(InternalNote internalNote)
    {
        var exchangeNote = new Note
        {
            Subject = internalNote.Subject,
            Top = internalNote.TopPos,
            Width = internalNote.WidthPos,
            Left = internalNote.LeftPos,
            Height = internalNote.Height,
            Color = internalNote.Color
        };
        // Only category names are copied, so ColorIndex is dropped. Categories must be non-null,
        // because Select throws on null.
        exchangeNote.Categories.AddAll(internalNote.Categories.Select(category => category.Name));
        // HTML wins when both bodies are set; when both are empty, no Body is assigned.
        if (!string.IsNullOrEmpty(internalNote.BodyHtmlText))
        {
            exchangeNote.Body = new Body(internalNote.BodyHtmlText, BodyType.HTML);
        }
        else if (!string.IsNullOrEmpty(internalNote.BodyPlainText))
        {
            exchangeNote.Body = new Body(internalNote.BodyPlainText, BodyType.Text);
        }

        // Stores a value derived from the internal Id by StringUtil.GetTagOrMd5 as a named
        // extended property on the note.
        exchangeNote.ExtendedProperties.Add(new ExtendedProperty(
            new PropertyName(StringTable.xp(1968688067)),
            StringUtil.GetTagOrMd5(internalNote.Id)
        ));

        // The wrapper reuses the internal Id and always uses index 0.
        var result = new ItemHelper(internalNote.Id, 0);
        result.SetNote(exchangeNote);
        return result;
    }
}
