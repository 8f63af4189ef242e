/// <summary>
/// Single Close operation, inherited by IItemCursor so typed cursors can be released.
/// </summary>
internal interface ICloseable
{
    void Close();
}
