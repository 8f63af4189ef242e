namespace mireza.Migration.Core
{
    /// <summary>
    /// Hidden strings of this part, looked up by id. The hidden strings and their decoding are not
    /// in this tree: this hands on to StringDecoder, which returns no plain text.
    /// </summary>
    internal static class fd
    {
        internal static string blk(int id)
        {
            return StringDecoder.GetString(id);
        }
    }
}
