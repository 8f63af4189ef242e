using System.Linq;

namespace PoweredBy.Common.Utils
{
    /// <summary>
    /// The password rule for web users: at least 12 characters with a lowercase letter, an uppercase
    /// letter, a digit and a special character (anything else).
    /// </summary>
    public static class PasswordChecker
    {
        public const int MIN_LENGTH = 12;

        public static bool ValidatePassword(string password)
        {
            return !string.IsNullOrEmpty(password)
                && password.Length >= MIN_LENGTH
                && password.Any(char.IsLower)
                && password.Any(char.IsUpper)
                && password.Any(char.IsDigit)
                && password.Any(c => !char.IsLetterOrDigit(c));
        }
    }
}
