/// <summary>CAML templates of the list reads of <see cref="OneDriveCsomClient"/>.</summary>
internal static class caml
{
    /// <summary>{0} the internal name of a field.</summary>
    public const string Column = "<FieldRef Name='{0}' />";

    /// <summary>
    /// All items of all folders, ordered by one field ascending: {0} the ordering FieldRef, {1}
    /// the FieldRefs to read, {2} the page size.
    /// </summary>
    public const string ViewWithColumnAndOrderSingleCondition =
        "<View Scope='RecursiveAll'><Query><OrderBy>{0}</OrderBy></Query><ViewFields>{1}</ViewFields><RowLimit Paged='TRUE'>{2}</RowLimit></View>";
}
