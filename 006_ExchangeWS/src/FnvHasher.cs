/// <summary>
/// Gives a stable 32-bit hash for deduplication, unlike string.GetHashCode, which may differ
/// between processes.
/// </summary>
sealed class FnvHasher
{
    ///<summary>
    /// Returns the FNV1a 32-bit hash of the <c>System.String</c> based on the
    /// unicode representation of each char in the String, or 0 for null.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    internal static uint ComputeFnvHash(string text)
    {
        uint hash = 0;

        if (text != null)
        {
            // FNV-1a offset basis; each char is XORed in before multiplying by the FNV prime, and
            // unchecked lets the product wrap modulo 2^32.
            hash = 2166136261;
            foreach (char c in text)
            {
                hash = unchecked((((uint)c) ^ hash) * 16777619);
            }
        }

        return hash;
    }
}
