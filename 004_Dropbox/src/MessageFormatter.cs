/// <summary>
/// Static builders for status and summary text. Each one calls string.Format with a template and
/// arguments taken from StringTable.jh. The methods share two templates: one takes three arguments
/// and the other takes four. In the four-argument form, the last argument is a table string when
/// the flag is true or the value is non-empty, and an empty string otherwise. The class holds no
/// state apart from DefaultText.
/// </summary>
internal sealed class MessageFormatter
{
    /// <summary>
    /// Set once from the table when the type is first used. Because it is a public, non-readonly
    /// static field, any caller can replace it for every user.
    /// </summary>
    public static string DefaultText = StringTable.jh(-1059243735);

    public static string FormatItemStatus()
    {
        return string.Format(StringTable.jh(-1059243717), StringTable.jh(-1059243767), StringTable.jh(-1059243533), StringTable.jh(-1059243525));
    }

    public static string FormatItemSummary()
    {
        return string.Format(StringTable.jh(-1059243717), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243603));
    }

    /// <summary>
    /// Only whether value is empty matters here. The value's text is never placed in the result.
    /// </summary>
    public static string FormatOptionalValue(string value)
    {
        return string.Format(StringTable.jh(-1059243639), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243934), !string.IsNullOrEmpty(value) ? StringTable.jh(-1059243910) : string.Empty);
    }

    public static string FormatMediaInfoFlag(bool enabled)
    {
        return string.Format(StringTable.jh(-1059243639), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243958), enabled ? StringTable.jh(-1059243910) : string.Empty);
    }

    public static string FormatSharedMembersFlag(bool enabled)
    {
        return string.Format(StringTable.jh(-1059243639), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243998), enabled ? StringTable.jh(-1059243910) : string.Empty);
    }

    public static string FormatExplicitFlag(bool enabled)
    {
        return string.Format(StringTable.jh(-1059243639), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059244032), enabled ? StringTable.jh(-1059243910) : string.Empty);
    }

    /// <summary>
    /// Shares its template and first two arguments with FormatItemSummary and the other line
    /// builders; only the last argument differs.
    /// </summary>
    public static string FormatSummaryLine()
    {
        return string.Format(StringTable.jh(-1059243717), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243808));
    }

    public static string FormatTagFlag(bool enabled)
    {
        return string.Format(StringTable.jh(-1059243639), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243783), enabled ? StringTable.jh(-1059243910) : string.Empty);
    }

    public static string FormatTimestampLine()
    {
        return string.Format(StringTable.jh(-1059243717), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243820));
    }

    public static string FormatCountLine()
    {
        return string.Format(StringTable.jh(-1059243717), StringTable.jh(-1059243572), StringTable.jh(-1059243533), StringTable.jh(-1059243860));
    }
}
