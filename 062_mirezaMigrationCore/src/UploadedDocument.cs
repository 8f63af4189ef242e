/*
 * Holds the outcome of uploading a single document: its name, resulting URI and id, and flags for
 * whether it already existed or failed.
 */
namespace mireza.Migration.Core
{
    public class UploadedDocument
    {
        public string FileName { get; set; }

        public string DocumentUri { get; set; }

        public string Id { get; set; }

        public bool IsExist { get; set; }

        public bool HasException { get; set; }
    }
}
