/// <summary>
/// Holds mutable per-import tallies behind get/set pairs: total and failed counts as int, and
/// imported, skipped, duplicate and byte counts as uint, so the byte count tops out at
/// uint.MaxValue. No method changes a value by itself or checks the counts against each other.
/// Callers set each count whole, so an increment is a read followed by a set.
/// </summary>
internal sealed class ImportCounters
{
    private int _total;
    private int _failed;
    private uint _imported;
    private uint _skipped;
    private uint _duplicates;
    private uint _bytes;
    public ImportCounters()
    {
    }
    public int GetTotal()
    {
        return _total;
    }
    public void SetTotal(int total)
    {
        _total = total;
    }
    public int GetFailed()
    {
        return _failed;
    }
    public void SetFailed(int failed)
    {
        _failed = failed;
    }
    public uint GetImported()
    {
        return _imported;
    }
    public void SetImported(uint imported)
    {
        _imported = imported;
    }
    public uint GetSkipped()
    {
        return _skipped;
    }
    public void SetSkipped(uint skipped)
    {
        _skipped = skipped;
    }
    public uint GetDuplicates()
    {
        return _duplicates;
    }
    public void SetDuplicates(uint duplicates)
    {
        _duplicates = duplicates;
    }
    public uint GetBytes()
    {
        return _bytes;
    }
    public void SetBytes(uint bytes)
    {
        _bytes = bytes;
    }
}
