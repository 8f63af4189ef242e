namespace mireza.Common.UI;

/// <summary>A string property</summary>
public class StringProperty : IProperty<string>
{
    /// <summary>
    /// Null until set; nothing here supplies a default.
    /// </summary>
    private string? stringValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="StringProperty" /> class.
    /// </summary>
    public StringProperty()
    {
    }

    /// <summary>
    /// Gets or sets the item.
    /// </summary>
    /// <value>The item.</value>
    public string? Item
    {
        get => stringValue;
        set => stringValue = value;
    }

    /// <summary>
    /// Virtual so subclasses can give a more specific description.
    /// </summary>
    public virtual string Description => mireza.Common.UI.Common.UI.StringProperty_Description;
}
