/*
 * Converts between Exchange items or notes and the internal note model, and wraps an Exchange note
 * for import. ToInternalNote and ToInternalNoteFromNote copy the subject, modification time, body
 * and, when a category manager is given, the categories with their colors; the second method also
 * copies position, size and color. FromInternalNote goes the other way: it builds a new Exchange
 * note from an internal note and stores it in a NoteItem, which hands it back through GetNote.
 */
using System;
using System.Linq;
using System.Reflection;
using NLog;
using Independentsoft.Exchange;
using mireza.Common;
using mireza.Migration.Core;

internal sealed class NoteItem : AttachmentImportMessage
{
    private Independentsoft.Exchange.Note note;

    public NoteItem(string s, int i) : base(s, i)
    {
    }

    /// <summary>
    /// The logger is created but never used in the code of this class.
    /// </summary>
    private static Logger lgr = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);


    public Independentsoft.Exchange.Note GetNote()
    {
        return this.note;
    }

    public void SetNote(Independentsoft.Exchange.Note message)
    {
        this.note = message;
    }

    /// <summary>
    /// Example: item id "abc" with "u1" gives "abc_u1".
    /// </summary>
    public static string BuildNoteId(ItemId v, string s)
    {
        return String.Format("{0}_{1}", v.Id, s);
    }

    public static InternalNote ToInternalNote(Configuration root, Independentsoft.Exchange.Item item, string s, CategoryManager categoryManager)
    {
        // The body text ends up in exactly one of the two fields: an HTML body fills BodyHtmlText,
        // any other body fills BodyPlainText, and a missing body leaves both empty. An item
        // without an item id gets an empty Id.
        var msgImp = new InternalNote(root, s)
            {
                Id = item.ItemId == null ? "" : NoteItem.BuildNoteId(item.ItemId, s),
                Subject = item.Subject,
                LastModifiedTime = item.LastModifiedTime,
                BodyHtmlText = (item.Body != null && item.Body.Type.Equals(BodyType.Html)) ? item.Body.Text : string.Empty,
                BodyPlainText = (item.Body == null || item.Body.Type.Equals(BodyType.Html)) ? string.Empty : item.Body.Text
            };
        if (categoryManager != null && item.Categories != null)
        {
            msgImp.Categories = item.Categories
                                    .Select(v =>
                                            {
                                                // Categories the manager does not know get
                                                // ColorIndex -1; known ones take the manager's color
                                                // cast to int.
                                                if (!categoryManager.GetCategories().ContainsKey(v))
                                                {
                                                    return new ColoredCategory() { Name = v, ColorIndex = -1 };
                                                }
                                                return new ColoredCategory()
                                                           {
                                                               Name = v,
                                                               ColorIndex = (int)
                                                                   categoryManager.GetCategories()[v].Color
                                                           };
                                            })
                                    .ToList();
        }
        return msgImp;
    }

    public static InternalNote ToInternalNoteFromNote(Configuration root, Independentsoft.Exchange.Note note, string s, CategoryManager categoryManager)
    {
        // Copies the same fields as ToInternalNote, plus the note's position, size and color.
        var msgImp = new InternalNote(root, s)
                   {
                       Id = note.ItemId == null ? "" : NoteItem.BuildNoteId(note.ItemId, s),
                       Subject = note.Subject,
                       TopPos = note.Top,
                       WidthPos = note.Width,
                       Height = note.Height,
                       LeftPos = note.Left,
                       Color = (global::mireza.Migration.Core.InternalNote.NoteColor)note.Color,
                       LastModifiedTime = note.LastModifiedTime,
                       BodyHtmlText = (note.Body != null && note.Body.Type.Equals(BodyType.Html)) ? note.Body.Text : string.Empty,
                       BodyPlainText = (note.Body == null || note.Body.Type.Equals(BodyType.Html)) ? string.Empty : note.Body.Text
                   };
        if (categoryManager != null && note.Categories != null)
        {
            msgImp.Categories = note.Categories
                           .Select(v =>
                           {
                               if (!categoryManager.GetCategories().ContainsKey(v))
                               {
                                   return new ColoredCategory() { Name = v, ColorIndex = -1 };
                               }
                               return new ColoredCategory()
                               {
                                   Name = v,
                                   ColorIndex = (int)
                                       categoryManager.GetCategories()[v]
                                       .Color
                               };
                           })
                           .ToList();
        }
        return msgImp;
    }

    public static NoteItem FromInternalNote(InternalNote msg)
    {

        var note = new Independentsoft.Exchange.Note()
                       {
                           Subject = msg.Subject,
                           Top = msg.TopPos,
                           Width = msg.WidthPos,
                           Left = msg.LeftPos,
                           Height = msg.Height,
                           Color = (int)msg.Color
                       };

        note.Categories.AddAll(msg.Categories.Select(v => v.Name));


        // An HTML body takes precedence over plain text; if both are empty, the note gets no body.
        if (!string.IsNullOrEmpty(msg.BodyHtmlText))
        {
            note.Body = new Independentsoft.Exchange.Body(msg.BodyHtmlText, BodyType.Html);
        }
        else if (!string.IsNullOrEmpty(msg.BodyPlainText))
        {
            note.Body = new Independentsoft.Exchange.Body(msg.BodyPlainText, BodyType.Text);
        }

        // The metadata id's tag or hash is stored in a named extended property on the note.
        note.ExtendedProperties.Add(new ExtendedProperty(new PropertyName("MAP_XWB_OTHERS_MESSAGE_ID"), msg.GetMetadataId().GetTagOrMd5()));



        // The note field is set directly in the initializer, and 0 is passed as the second
        // constructor argument.
        return new NoteItem(msg.Id, 0) {note = note};
    }
}
