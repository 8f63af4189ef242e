/*
 * Static front to one shared SecurePasswordGenerator with its default rules; Generate passes the
 * length straight through.
 */
namespace mireza.Common
{
    public class PasswordGenerator
    {
        public const int DefaultPasswordLength = 10;

        private static readonly SecurePasswordGenerator _generator = new SecurePasswordGenerator();

        public static string Generate(int len)
        {
            return _generator.Generate(len);
        }
    }
}
