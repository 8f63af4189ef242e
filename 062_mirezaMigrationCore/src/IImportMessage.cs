/*
 * Declares the two values an imported message exposes: a string Guid and a size held as a long.
 */
namespace mireza.Migration.Core
{
    public interface IImportMessage
    {
        string Guid { get; set; }
        long MessageSize { get; set; }
    }
}
