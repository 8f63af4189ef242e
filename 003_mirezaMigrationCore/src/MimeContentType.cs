/*
 * Body content format: plain text (0) or HTML (1).
 */
namespace mireza.Migration.Core
{
    public enum MimeContentType
    {
        Text,
        Html,
    }
}
