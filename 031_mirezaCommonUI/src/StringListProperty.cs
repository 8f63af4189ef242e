using System.Collections.Generic;

namespace mireza.Common.UI;

/// <summary>A string list property</summary>
public class StringListProperty : IProperty<List<string>>
{
    /// <summary>
    /// Starts as an empty list so Item is never null until a caller sets it to null.
    /// </summary>
    private List<string> stringList = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="StringListProperty" /> class.
    /// </summary>
    public StringListProperty()
    {
    }

    /// <summary>
    /// Gets or sets the item.
    /// </summary>
    /// <value>The item.</value>
    public List<string> Item
    {
        get => stringList;
        set => stringList = value;
    }

    /// <summary>
    /// Virtual so subclasses can supply their own dialog title; the default reuses the list
    /// dialog's title.
    /// </summary>
    public virtual string Description => mireza.Common.UI.Common.UI.StringForm.StringForm_Title;
}
