/*
 * Ranks password strength on a scale from None (0) to VeryStrong (4).
 */
namespace PoweredBy.Common.Utils
{
    public enum PasswordScore
    {
        None = 0,
        Weak = 1,
        Medium = 2,
        Strong = 3,
        VeryStrong = 4
    }
}
