/*
 * Holds the description of one source folder as plain get/set pairs. It also has alias accessors
 * that map other call names onto the same fields, and a parser that turns a range attribute into a
 * record count. Setters do no validation. exportMode and folderKind start as Unknown, and the
 * other fields start at their defaults (null or zero). ToString joins every field except
 * entryNumber into one log line.
 */
using System.Text;

/// <summary>
/// Describes a source folder to export
/// </summary>
sealed class ExportFolder
{
    string path;
    string displayName;
    string parentPath;
    int count;
    string owner;
    /// <summary>
    /// Both enums stay Unknown until a caller sets them, so code that checks the kind sees Unknown
    /// for folders that were never classified.
    /// </summary>
    ShareScope exportMode = ShareScope.Unknown;
    MailFolderKind folderKind = MailFolderKind.Unknown;

    public string GetPath()
    {
        return path;
    }

    public void SetPath(string value)
    {
        path = value;
    }

    public string GetDisplayName()
    {
        return displayName;
    }

    public void SetDisplayName(string value)
    {
        displayName = value;
    }

    public string GetParentPath()
    {
        return parentPath;
    }

    public void SetParentPath(string value)
    {
        parentPath = value;
    }

    public int GetCount()
    {
        return count;
    }

    public void SetCount(int value)
    {
        count = value;
    }

    public ShareScope GetExportMode()
    {
        return exportMode;
    }

    public void SetExportMode(ShareScope value)
    {
        exportMode = value;
    }

    public MailFolderKind GetFolderKind()
    {
        return folderKind;
    }

    public void SetFolderKind(MailFolderKind value)
    {
        folderKind = value;
    }

    public string GetOwner()
    {
        return owner;
    }

    public void SetOwner(string value)
    {
        owner = value;
    }

    // The names below are the ones the 050 listing and exporters call; they read and write the
    // fields above (URL = path, visible path = display name, record count = count).
    int entryNumber;

    public string GetFolderUrl() => GetPath();

    /// <summary>
    /// The listing's range attribute: a count ("25") or an inclusive range ("1-25"), stored as the
    /// number of records.
    /// </summary>
    public void SetRange(string range)
    {
        // Only runs of digits are matched, so separators and signs are ignored. A null range is
        // treated as empty and matches nothing.
        var numbers = System.Text.RegularExpressions.Regex.Matches(range ?? string.Empty, @"\d+");
        // Two or more numbers form an inclusive range from the first two, so "1-25" gives 25 - 1 +
        // 1 = 25 and any later numbers are ignored. A single number is the count itself. No digits
        // leaves the count unchanged. int.Parse throws OverflowException for a digit run beyond
        // int range.
        if (numbers.Count >= 2)
            SetCount(int.Parse(numbers[1].Value) - int.Parse(numbers[0].Value) + 1);
        else if (numbers.Count == 1)
            SetCount(int.Parse(numbers[0].Value));
    }

    public int GetRecordCount() => GetCount();
    public void SetEntryNumber(int value) => entryNumber = value;
    public int GetEntryNumber() => entryNumber;
    /// <summary>
    /// These aliases hold no state: FolderType and GetSelectedWorkSpace return the folder kind, and
    /// GetVisibleURL and GetWorkBase return the display name.
    /// </summary>
    public MailFolderKind FolderType => GetFolderKind();
    public MailFolderKind GetSelectedWorkSpace() => GetFolderKind();
    public string GetVisibleURL() => GetDisplayName();
    public string GetWorkBase() => GetDisplayName();

    public override string ToString()
    {
        // Null strings append as empty text and the enums print by name, so an unset folder still
        // yields a complete line.
        StringBuilder builder = new StringBuilder("Path: ");
        builder.Append(GetPath());
        builder.Append(", Owner: ");
        builder.Append(GetOwner());
        builder.Append(", DisplayName: ");
        builder.Append(GetDisplayName());
        builder.Append(", ParentPath: ");
        builder.Append(GetParentPath());
        builder.Append(", MailFolderKind: ");
        builder.Append(GetFolderKind());
        builder.Append(", ShareScope: ");
        builder.Append(GetExportMode());
        builder.Append(", Count: ");
        builder.Append(GetCount());
        return builder.ToString();
    }
}
