/// <summary>
/// Computes a 32-bit FNV-1a hash over a string's UTF-16 chars. It returns 0 for null and the offset
/// basis 2166136261 for an empty string.
/// </summary>
internal static class HashHelper
{
    internal static uint ComputeHash(string value)
    {
        uint hash = 0;
        if (value != null)
        {
            hash = 2166136261U;
            for (var index = 0; index < value.Length; index++)
            {
                // Each char is XORed in before the multiply, which wraps modulo 2^32 in the
                // default unchecked context.
                hash = (value[index] ^ hash) * 16777619U;
            }
        }

        return hash;
    }
}
