namespace mireza.Migration.Notes;
/// <summary>
/// Fast implementation of FNV-1a hash algorithm.<see href="http://en.wikipedia.org/wiki/Fowler_Noll_Vo_hash">http://en.wikipedia.org/wiki/Fowler_Noll_Vo_hash</see>
/// </summary>
internal sealed class FnvHasher {
    /// <summary>
    /// Does the hash.
    /// </summary>
    /// <param name="text">The text.</param>
    internal static uint ComputeHash(string text) {
        uint prime = 16777619;
        uint offsetBasis = 2166136261;
        uint hash = 0;
        if (text != null) {
            hash = offsetBasis;
            for (int i = 0; i < text.Length; i++) {
                // XORs whole UTF-16 code units rather than bytes, so results differ from byte-wise
                // FNV-1a for non-ASCII text.
                hash = (text[i] ^ hash) * prime;
            }
        }
        return hash;
    }
}
