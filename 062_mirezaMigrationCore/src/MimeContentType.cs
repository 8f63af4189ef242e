/*
 * Lists the two body content kinds; Text is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum MimeContentType
    {
        Text,
        Html
    }
}
