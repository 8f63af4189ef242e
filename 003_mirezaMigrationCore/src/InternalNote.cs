/*
 * Holds one note's subject, HTML and plain bodies, display colors, position and size, parent
 * folder, categories, last-modified time and attachment flag, as a value item bound to a user. The
 * class has no logic of its own: callers fill the properties, and saving or reloading goes through
 * the inherited InternalValueBase methods.
 */
using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
  public class InternalNote : InternalValueBase, IBasicInternalItem
  {

    public enum NoteColor
    {
      Blue,
      Green,
      Pink,
      Yellow,
      White,
      None
    }
    /// <summary>
    /// Stays DateTime.MinValue until LastModifiedTime is set.
    /// </summary>
    DateTime _lastModified;
    private NoteColor _color, _iconColor;
    private int _height, _left, _top, _width;
    private string _htmlBody = string.Empty;
    private string _plainBody = string.Empty;
    private string _subject = string.Empty;
    /// <summary>
    /// Unlike the other strings here, starts null rather than empty.
    /// </summary>
    private string _extraInfo;
    private string _parentFolder = string.Empty;
    /// <summary>
    /// Starts as an empty list, but the Categories setter can replace it with null.
    /// </summary>
    private List<ColoredCategory> _categories = new List<ColoredCategory>();
    private bool _isAttachment;

    /// <summary>
    /// Unlike the nickname and POP settings classes, this constructor does not assign _id.
    /// </summary>
    public InternalNote(Configuration configuration, string userId)
      : base(configuration, userId)
    {
    }
    public NoteColor Color { get { return _color; } set { _color = value; } }
    public int Height { get { return _height; } set { _height = value; } }

    public NoteColor IconColor { get { return _iconColor; } set { _iconColor = value; } }

    public int LeftPos { get { return _left; } set { _left = value; } }

    public int TopPos { get { return _top; } set { _top = value; } }
    public int WidthPos { get { return _width; } set { _width = value; } }

    [LongText(true)]
    public string BodyHtmlText { get { return _htmlBody; } set { _htmlBody = value; } }

    [LongText(true)]
    public string BodyPlainText { get { return _plainBody; } set { _plainBody = value; } }

    public string Subject { get { return _subject; } set { _subject = value; } }

    public string ParentFolder { get { return _parentFolder; } set { _parentFolder = value; } }

    public List<ColoredCategory> Categories { get { return _categories; } set { _categories = value; } }

    [NotPersistable]
    public string ExtraInfo { get { return _extraInfo; } set { _extraInfo = value; } }

    public DateTime LastModifiedTime { get { return _lastModified; } set { _lastModified = value; } }

    public bool IsAttachment { get { return _isAttachment; } set { _isAttachment = value; } }
  }
}
